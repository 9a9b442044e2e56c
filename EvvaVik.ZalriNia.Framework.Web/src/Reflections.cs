/*
 * Reaches internal and non-public members of the System.Web assemblies through typed static
 * wrappers; each nested class looks its members up by name once, in a static constructor or static
 * field initializer, and keeps them as delegates or reflection handles. Most accessors test their
 * cached handle first, so a member that the loaded framework lacks yields null, false or 0, or no
 * action, and the IsValid properties let callers test this up front. HttpPostedFile depends on
 * HttpInputStream, which depends on HttpRawUploadedContent, so a byte array can be wrapped as raw
 * content, then as an input stream, then as a posted file. Control and WebControl edit private
 * flag fields through SimpleBitVector32, while Page, ScriptManager, PageRequestManager and
 * InternalScriptManager lead from a page to its script manager, its async postback controls and
 * its focus call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web
{
    internal static class Reflections
    {
        internal static class SameSiteMode
        {
            /// <summary>
            /// Passing false to GetType makes a missing enum give null rather than an exception;
            /// HttpCookie and FormsAuthentication below both stop at this null before looking for
            /// any SameSite property.
            /// </summary>
            internal static readonly Type RealType = typeof(System.Web.HttpCookie).Assembly.GetType("System.Web.SameSiteMode", false);

            /// <summary>
            /// Enum.ToObject also accepts integers that match no named member and boxes them as the
            /// enum, so the caller picks the number; the result is null when the enum type is
            /// absent.
            /// </summary>
            internal static object GetValue(int value)
            {
                if (RealType == null) return null;
                return Enum.ToObject(RealType, value);
            }

            /// <summary>
            /// Copies the Array from Enum.GetValues into a plain object[] one element at a time, so
            /// callers get boxed enum values without having to name the enum type; null means the
            /// enum is absent.
            /// </summary>
            internal static object[] GetValues()
            {
                if (RealType == null) return null;
                var values = Enum.GetValues(RealType);
                var list = new object[values.Length];
                for (int i = 0, c = values.Length; i < c; ++i)
                {
                    list[i] = values.GetValue(i);
                }
                return list;
            }
        }

        internal static class HttpCookie
        {
            /// <summary>
            /// Built once when the class is first used; a null delegate means the setter could not
            /// be found and stays null for the life of the process.
            /// </summary>
            private static readonly Action<System.Web.HttpCookie, object> SameSiteSetDelegate = InitializeSameSiteSetDelegate();

            /// <summary>
            /// Returns false and leaves the cookie untouched when the setter is missing; otherwise
            /// it runs the setter and returns true. The value must be a boxed SameSiteMode, such as
            /// one from SameSiteMode.GetValue, or MethodInfo.Invoke throws.
            /// </summary>
            internal static bool SetSameSite(System.Web.HttpCookie cookie, object value)
            {
                if (SameSiteSetDelegate == null) return false;
                SameSiteSetDelegate(cookie, value);
                return true;
            }

            private static Action<System.Web.HttpCookie, object> InitializeSameSiteSetDelegate()
            {
                if (SameSiteMode.RealType == null) return null;
                // This overload matches only an indexer-free public instance property whose type
                // is exactly the resolved enum, so a SameSite property of another type is not
                // picked up.
                var sameSitePropertyInfo = typeof(System.Web.HttpCookie).GetProperty("SameSite", BindingFlags.Instance | BindingFlags.Public, null, SameSiteMode.RealType, Type.EmptyTypes, null);
                if (sameSitePropertyInfo == null) return null;
                // GetSetMethod with no argument returns only a public setter, so a property whose
                // setter is not public leaves the delegate null.
                var setSameSiteMethodInfo = sameSitePropertyInfo.GetSetMethod();
                if (setSameSiteMethodInfo == null) return null;
                return (cookie, value) => setSameSiteMethodInfo.Invoke(cookie, new object[] { value });
            }
        }

        internal static class HttpRawUploadedContent
        {
            private static readonly Type RealTypeInstance;
            private static readonly Func<int, int, object> CreateInstanceDelegate;
            private static readonly Action<object, byte[]> SetDataDelegate;
            private static readonly Action<object, int> SetLengthDelegate;
            private static readonly Action<object> DoneAddingBytesDelegate;

            /// <summary>
            /// Each lookup returns early when its member is missing, leaving every later delegate
            /// null; a delegate is therefore only set when all the ones before it were found, which
            /// is why IsValid tests only the last one.
            /// </summary>
            static HttpRawUploadedContent()
            {
                var realType = typeof(System.Web.HttpPostedFile).Assembly.GetType("System.Web.HttpRawUploadedContent", false);
                if (realType == null) return;
                // Stored as soon as the type is found, so RealType can be non-null even while
                // IsValid is false; HttpInputStream uses it in its own constructor lookup.
                RealTypeInstance = realType;
                var constructorInfo = realType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int), typeof(int) }, null);
                if (constructorInfo == null) return;
                // The two int arguments map to the non-public (int, int) constructor;
                // CreateInstance passes the data length first and 0 second.
                CreateInstanceDelegate = (fileThreshold, expectedLength) =>
                {
                    return constructorInfo.Invoke(new object[] { fileThreshold, expectedLength });
                };
                var dataFieldInfo = realType.GetField("_data", BindingFlags.Instance | BindingFlags.NonPublic);
                if (dataFieldInfo == null) return;
                SetDataDelegate = (obj, data) =>
                {
                    dataFieldInfo.SetValue(obj, data);
                };
                var lengthFieldInfo = realType.GetField("_length", BindingFlags.Instance | BindingFlags.NonPublic);
                if (lengthFieldInfo == null) return;
                SetLengthDelegate = (obj, length) =>
                {
                    lengthFieldInfo.SetValue(obj, length);
                };
                var doneAddingBytesMethodInfo = realType.GetMethod("DoneAddingBytes", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (doneAddingBytesMethodInfo == null) return;
                DoneAddingBytesDelegate = (obj) =>
                {
                    doneAddingBytesMethodInfo.Invoke(obj, null);
                };
            }

            /// <summary>
            /// True only when the whole chain in the static constructor succeeded, because
            /// DoneAddingBytesDelegate is assigned last.
            /// </summary>
            internal static bool IsValid
            {
                get { return DoneAddingBytesDelegate != null; }
            }

            internal static Type RealType
            {
                get { return RealTypeInstance; }
            }

            /// <summary>
            /// Builds a filled content object in four steps: construct, overwrite the private _data
            /// and _length fields with the caller's array and its length, then run DoneAddingBytes.
            /// For a 1024-byte array that is constructor(1024, 0), _data set to the array, _length
            /// set to 1024. A null array throws at data.Length.
            /// </summary>
            internal static object CreateInstance(byte[] data)
            {
                // Only the constructor delegate is tested here; the three calls after it use their
                // delegates as they are, so IsValid should be checked before calling.
                if (CreateInstanceDelegate == null) return null;
                var obj = CreateInstanceDelegate(data.Length, 0);
                SetDataDelegate(obj, data);
                SetLengthDelegate(obj, data.Length);
                DoneAddingBytesDelegate(obj);
                return obj;
            }
        }

        internal static class HttpInputStream
        {
            private static readonly Type RealTypeInstance;
            private static readonly Func<object, int, int, object> CreateInstanceDelegate;
            private static readonly Func<object, byte[]> GetAsByteArrayDelegate;

            static HttpInputStream()
            {
                // Testing HttpRawUploadedContent.IsValid first also runs that class's static
                // constructor, so its RealType is set before it is used in the constructor
                // signature below.
                if (!HttpRawUploadedContent.IsValid) return;
                var realType = typeof(System.Web.HttpPostedFile).Assembly.GetType("System.Web.HttpInputStream", false);
                if (realType == null) return;
                RealTypeInstance = realType;
                // Matches the non-public constructor taking (raw content, offset, length); the
                // first parameter type must be exactly HttpRawUploadedContent.RealType.
                var constructorInfo = realType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { HttpRawUploadedContent.RealType, typeof(int), typeof(int) }, null);
                if (constructorInfo == null) return;
                CreateInstanceDelegate = (data, offset, length) => constructorInfo.Invoke(new object[] { data, offset, length });
                var getAsByteArrayMethodInfo = realType.GetMethod("GetAsByteArray", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (getAsByteArrayMethodInfo == null) return;
                GetAsByteArrayDelegate = (obj) => (byte[])getAsByteArrayMethodInfo.Invoke(obj, null);
            }

            internal static bool IsValid
            {
                // Both delegates are needed because they are set in separate steps and the second
                // lookup can fail after the first succeeded.
                get { return CreateInstanceDelegate != null && GetAsByteArrayDelegate != null; }
            }

            internal static Type RealType
            {
                get { return RealTypeInstance; }
            }

            /// <summary>
            /// The data argument is expected to be an object from
            /// HttpRawUploadedContent.CreateInstance; offset and length pick the range, so 0 and
            /// the full byte count expose the whole buffer.
            /// </summary>
            internal static object CreateInstance(object data, int offset, int length)
            {
                if (CreateInstanceDelegate == null) return null;
                return CreateInstanceDelegate(data, offset, length);
            }

            /// <summary>
            /// Returns null both when the method is missing and whenever the underlying call itself
            /// returns null.
            /// </summary>
            internal static byte[] GetAsByteArray(object obj)
            {
                if (GetAsByteArrayDelegate == null) return null;
                return GetAsByteArrayDelegate(obj);
            }
        }

        internal static class HttpPostedFile
        {
            private static readonly Func<string, string, object, System.Web.HttpPostedFile> CreateInstanceDelegate;

            static HttpPostedFile()
            {
                // Requires HttpInputStream.IsValid, which guarantees that HttpInputStream.RealType
                // is non-null for the constructor signature on the next line.
                if (!HttpInputStream.IsValid) return;
                var constructorInfo = typeof(System.Web.HttpPostedFile).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(string), HttpInputStream.RealType }, null);
                if (constructorInfo == null) return;
                CreateInstanceDelegate = (filename, contentType, stream) =>
                {
                    return (System.Web.HttpPostedFile)constructorInfo.Invoke(new object[] { filename, contentType, stream });
                };
            }

            internal static bool IsValid
            {
                get { return CreateInstanceDelegate != null; }
            }

            /// <summary>
            /// The stream argument should come from HttpInputStream.CreateInstance. Full chain for
            /// a byte array b: raw = HttpRawUploadedContent.CreateInstance(b), stream =
            /// HttpInputStream.CreateInstance(raw, 0, b.Length), then CreateInstance(name,
            /// contentType, stream).
            /// </summary>
            internal static System.Web.HttpPostedFile CreateInstance(string filename, string contentType, object stream)
            {
                if (CreateInstanceDelegate == null) return null;
                return CreateInstanceDelegate(filename, contentType, stream);
            }
        }

        internal static class FormsAuthentication
        {
            private static readonly Func<object> CookieSameSiteGetDelegate = InitializeCookieSameSiteGetDelegate();

            /// <summary>
            /// Returns the configured forms cookie SameSite value as a boxed enum, or null when the
            /// enum or the property is absent.
            /// </summary>
            internal static object GetCookieSameSite()
            {
                if (CookieSameSiteGetDelegate == null) return null;
                return CookieSameSiteGetDelegate();
            }

            private static Func<object> InitializeCookieSameSiteGetDelegate()
            {
                if (SameSiteMode.RealType == null) return null;
                // Looks up the public static CookieSameSite property and requires its type to be
                // exactly the resolved enum.
                var cookieSameSitePropertyInfo = typeof(System.Web.Security.FormsAuthentication).GetProperty("CookieSameSite", BindingFlags.Static | BindingFlags.Public, null, SameSiteMode.RealType, Type.EmptyTypes, null);
                if (cookieSameSitePropertyInfo == null) return null;
                var getSameSiteMethodInfo = cookieSameSitePropertyInfo.GetGetMethod();
                if (getSameSiteMethodInfo == null) return null;
                // The null target is used because the getter is static.
                return () => getSameSiteMethodInfo.Invoke(null, null);
            }
        }

        internal static class Control
        {
            private static readonly FieldInfo FlagsFieldInfo = InitializeFlagsFieldInfo();
            private static readonly int IsWebControlDisabledConstantValue = InitializeIsWebControlDisabledConstantValue();
            private static readonly MethodInfo FindControlFromPageIfNecessaryMethodInfo = typeof(System.Web.UI.Control).GetMethod("FindControlFromPageIfNecessary", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);

            /// <summary>
            /// Zero also stands for a missing constant, so a control is counted valid only when the
            /// flags field exists and the constant read back is non-zero.
            /// </summary>
            internal static bool IsValid
            {
                get { return FlagsFieldInfo != null && IsWebControlDisabledConstantValue != 0; }
            }

            /// <summary>
            /// Looks the id up from the control and then from the page. Returns null when the
            /// method is missing.
            /// </summary>
            internal static System.Web.UI.Control FindControlFromPageIfNecessary(System.Web.UI.Control control, string id)
            {
                // Runs the framework method on the given control with the given id; the result is
                // cast to Control, so null passes through unchanged.
                if (FindControlFromPageIfNecessaryMethodInfo == null) return null;
                return (System.Web.UI.Control)FindControlFromPageIfNecessaryMethodInfo.Invoke(control, new object[] { id });
            }

            /// <summary>
            /// The constant read from the static isWebControlDisabled field, or 0 when that field
            /// is absent; it is meant as the bit argument to GetFlag, SetFlag and ClearFlag.
            /// </summary>
            internal static int IsWebControlDisabledValue
            {
                get { return IsWebControlDisabledConstantValue; }
            }

            /// <summary>
            /// Reads the flags field as an object and tests the requested bit through
            /// SimpleBitVector32.Get; returns false when the field is missing, and also when the
            /// bit vector's indexer was not found.
            /// </summary>
            internal static bool GetFlag(System.Web.UI.Control control, int bit)
            {
                if (FlagsFieldInfo == null) return false;
                var obj = FlagsFieldInfo.GetValue(control);
                return SimpleBitVector32.Get(obj, bit);
            }

            internal static void SetFlag(System.Web.UI.Control control, int bit)
            {
                if (FlagsFieldInfo == null) return;
                // GetValue returns the field's current value as an object, and
                // SimpleBitVector32.Set changes that object.
                var obj = FlagsFieldInfo.GetValue(control);
                SimpleBitVector32.Set(obj, bit);
                // Writing the changed object back is what makes the change reach the control; if
                // the field holds a value type, GetValue returned a boxed copy and the change
                // would otherwise be lost.
                FlagsFieldInfo.SetValue(control, obj);
            }

            internal static void ClearFlag(System.Web.UI.Control control, int bit)
            {
                if (FlagsFieldInfo == null) return;
                // Same read, change and write-back sequence as SetFlag, but it clears the bit
                // instead of setting it.
                var obj = FlagsFieldInfo.GetValue(control);
                SimpleBitVector32.Clear(obj, bit);
                FlagsFieldInfo.SetValue(control, obj);
            }

            private static FieldInfo InitializeFlagsFieldInfo()
            {
                return typeof(System.Web.UI.Control).GetField("flags", BindingFlags.NonPublic | BindingFlags.Instance);
            }

            private static int InitializeIsWebControlDisabledConstantValue()
            {
                var isWebControlDisabledFieldInfo = typeof(System.Web.UI.Control).GetField("isWebControlDisabled", BindingFlags.NonPublic | BindingFlags.Static);
                if (isWebControlDisabledFieldInfo == null) return 0;
                // The static field is read with a null target and unboxed to int, so it must hold
                // an int or the cast throws InvalidCastException.
                return (int)isWebControlDisabledFieldInfo.GetValue(null);
            }
        }

        internal static class WebControl
        {
            private static readonly FieldInfo WebControlFlagsFieldInfo = InitializeWebControlFlagsFieldInfo();
            private static readonly int DisabledDirtyConstantValue = InitializeDisabledDirtyConstantValue();

            internal static bool IsValid
            {
                // As with Control, a 0 constant is treated as missing, so both the field and a
                // non-zero value are required.
                get { return WebControlFlagsFieldInfo != null && DisabledDirtyConstantValue != 0; }
            }

            internal static int DisabledDirtyValue
            {
                get { return DisabledDirtyConstantValue; }
            }

            /// <summary>
            /// Uses the same read, change and write-back sequence as Control.SetFlag, applied to
            /// _webControlFlags; this class offers no way to read or clear these bits.
            /// </summary>
            internal static void SetWebControlFlags(System.Web.UI.WebControls.WebControl control, int bit)
            {
                if (WebControlFlagsFieldInfo == null) return;
                var obj = WebControlFlagsFieldInfo.GetValue(control);
                SimpleBitVector32.Set(obj, bit);
                WebControlFlagsFieldInfo.SetValue(control, obj);
            }

            private static FieldInfo InitializeWebControlFlagsFieldInfo()
            {
                return typeof(System.Web.UI.WebControls.WebControl).GetField("_webControlFlags", BindingFlags.Instance | BindingFlags.NonPublic);
            }

            private static int InitializeDisabledDirtyConstantValue()
            {
                var isDisabledDirtyFieldInfo = typeof(System.Web.UI.WebControls.WebControl).GetField("disabledDirty", BindingFlags.Static | BindingFlags.NonPublic);
                if (isDisabledDirtyFieldInfo == null) return 0;
                // Reads the static disabledDirty field with a null target; 0 is returned when the
                // field is absent.
                return (int)isDisabledDirtyFieldInfo.GetValue(null);
            }
        }

        internal static class SimpleBitVector32
        {
            private static readonly Func<object> CreateInstanceDelegate;
            private static readonly Func<object, int, bool> GetDelegate;
            private static readonly Action<object, int> SetDelegate;
            private static readonly Action<object, int> ClearDelegate;

            static SimpleBitVector32()
            {
                // Unlike the chained constructors above, each member lookup after the type is
                // independent, so some delegates may exist while others stay null.
                var realType = typeof(System.Web.UI.Control).Assembly.GetType("System.Web.Util.SimpleBitVector32", false);
                if (realType == null) return;
                // Activator.CreateInstance with no arguments yields a default instance for a value
                // type, or uses a parameterless constructor otherwise.
                CreateInstanceDelegate = () => Activator.CreateInstance(realType);
                // Item is the reflection name of an indexer; this matches the one taking an int
                // and returning bool.
                var itemPropertyInfo = realType.GetProperty("Item", BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(bool), new[] { typeof(int) }, null);
                if (itemPropertyInfo != null)
                {
                    GetDelegate = (obj, bit) => (bool)itemPropertyInfo.GetValue(obj, new object[] { bit });
                }
                var setMethodInfo = realType.GetMethod("Set", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
                if (setMethodInfo != null)
                {
                    SetDelegate = (obj, bit) => setMethodInfo.Invoke(obj, new object[] { bit });
                }
                var clearMethodInfo = realType.GetMethod("Clear", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int) }, null);
                if (clearMethodInfo != null)
                {
                    ClearDelegate = (obj, bit) => clearMethodInfo.Invoke(obj, new object[] { bit });
                }
            }

            internal static bool IsValid
            {
                // All four delegates must be present, since each was looked up separately.
                get { return CreateInstanceDelegate != null && GetDelegate != null && SetDelegate != null && ClearDelegate != null; }
            }

            internal static object CreateInstance()
            {
                if (CreateInstanceDelegate == null) return null;
                return CreateInstanceDelegate();
            }

            /// <summary>
            /// A missing delegate returns false, which cannot be told apart from a clear bit;
            /// IsValid separates the two.
            /// </summary>
            internal static bool Get(object obj, int bit)
            {
                if (GetDelegate == null) return false;
                return GetDelegate(obj, bit);
            }

            /// <summary>
            /// Does nothing when the Set method was not found, so the caller's later write-back
            /// stores an unchanged value.
            /// </summary>
            internal static void Set(object obj, int bit)
            {
                if (SetDelegate == null) return;
                SetDelegate(obj, bit);
            }

            internal static void Clear(object obj, int bit)
            {
                if (ClearDelegate == null) return;
                ClearDelegate(obj, bit);
            }
        }

        internal static class ScriptManager
        {
            private static readonly Func<System.Web.UI.ScriptManager, object> GetPageRequestManagerDelegate;

            static ScriptManager()
            {
                // Reads the private _pageRequestManager instance field; its value is passed back
                // as object, to be given to PageRequestManager.GetAsyncPostBackControls.
                var pageRequestManagerFieldInfo = typeof(System.Web.UI.ScriptManager).GetField("_pageRequestManager", BindingFlags.Instance | BindingFlags.NonPublic);
                if (pageRequestManagerFieldInfo != null)
                {
                    GetPageRequestManagerDelegate = (scriptManager) => pageRequestManagerFieldInfo.GetValue(scriptManager);
                }
            }

            internal static bool IsValid
            {
                get { return GetPageRequestManagerDelegate != null; }
            }

            internal static object GetPageRequestManager(System.Web.UI.ScriptManager scriptManager)
            {
                if (GetPageRequestManagerDelegate == null) return null;
                return GetPageRequestManagerDelegate(scriptManager);
            }
        }

        internal static class PageRequestManager
        {
            private static readonly Func<object, List<System.Web.UI.Control>> GetAsyncPostBackControlsDelegate;

            static PageRequestManager()
            {
                // The manager type is resolved by name from the ScriptManager assembly, and a
                // false argument makes a missing type give null.
                var realType = typeof(System.Web.UI.ScriptManager).Assembly.GetType("System.Web.UI.PageRequestManager", false);
                if (realType == null) return;
                var asyncPostBackControlsFieldInfo = realType.GetField("_asyncPostBackControls", BindingFlags.Instance | BindingFlags.NonPublic);
                // Checking the exact field type ensures that the cast inside the delegate cannot
                // fail on a field of another type.
                if (asyncPostBackControlsFieldInfo != null && asyncPostBackControlsFieldInfo.FieldType == typeof(List<System.Web.UI.Control>))
                {
                    GetAsyncPostBackControlsDelegate = (obj) => (List<System.Web.UI.Control>)asyncPostBackControlsFieldInfo.GetValue(obj);
                }
            }

            internal static bool IsValid
            {
                get { return GetAsyncPostBackControlsDelegate != null; }
            }

            /// <summary>
            /// Returns the list object stored in the manager's field rather than a new list, so
            /// adding to or removing from it changes the manager's own set of async postback
            /// controls.
            /// </summary>
            internal static List<System.Web.UI.Control> GetAsyncPostBackControls(object pageRequestManager)
            {
                if (GetAsyncPostBackControlsDelegate == null) return null;
                return GetAsyncPostBackControlsDelegate(pageRequestManager);
            }
        }

        internal static class Style
        {
            private static readonly Action<System.Web.UI.WebControls.Style, string> SetRegisteredCssClassDelegate;

            static Style()
            {
                // Matches only the non-public instance overload that takes a single string
                // argument.
                var setRegisteredCssClass = typeof(System.Web.UI.WebControls.Style).GetMethod("SetRegisteredCssClass", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                if (setRegisteredCssClass != null)
                {
                    SetRegisteredCssClassDelegate = (style, cssClass) => setRegisteredCssClass.Invoke(style, new object[] { cssClass });
                }
            }

            internal static bool IsValid
            {
                get { return SetRegisteredCssClassDelegate != null; }
            }

            /// <summary>
            /// Calls the non-public method with the given class name; does nothing when the method
            /// is missing.
            /// </summary>
            internal static void SetRegisteredCssClass(System.Web.UI.WebControls.Style style, string cssClass)
            {
                if (SetRegisteredCssClassDelegate == null) return;
                SetRegisteredCssClassDelegate(style, cssClass);
            }
        }
        
        internal static class ListControl
        {
            private static readonly Action<System.Web.UI.Control, System.Web.UI.Control, int> SetControlToRepeatIdDelegate;

            static ListControl()
            {
                // Looks for the non-public static method taking (Control, Control, int).
                var setControlToRepeatIdMethod = typeof(System.Web.UI.WebControls.ListControl).GetMethod(
                    "SetControlToRepeatID", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(System.Web.UI.Control), typeof(System.Web.UI.Control), typeof(int) }, null);
                if (setControlToRepeatIdMethod != null)
                {
                    // Binding the static method to a typed delegate lets each call go straight to
                    // it, without the argument array and MethodInfo.Invoke that the other wrappers
                    // use.
                    SetControlToRepeatIdDelegate = (Action<System.Web.UI.Control, System.Web.UI.Control, int>)Delegate.CreateDelegate(typeof(Action<System.Web.UI.Control, System.Web.UI.Control, int>), setControlToRepeatIdMethod);
                }
            }

            internal static bool IsValid
            {
                get { return SetControlToRepeatIdDelegate != null; }
            }

            /// <summary>
            /// Passes owner, control to repeat and index through unchanged; does nothing when the
            /// method is missing.
            /// </summary>
            internal static void SetControlToRepeatId(System.Web.UI.Control owner, System.Web.UI.Control controlToRepeat, int index)
            {
                if (SetControlToRepeatIdDelegate == null) return;
                SetControlToRepeatIdDelegate(owner, controlToRepeat, index);
            }
        }

        internal static class RadioButtonList
        {
            private static readonly Func<System.Web.UI.WebControls.RadioButtonList, RadioButton> GetControlToRepeatDelegate;

            static RadioButtonList()
            {
                var controlToRepeatPropertyInfo = typeof(System.Web.UI.WebControls.RadioButtonList).GetProperty("ControlToRepeat", BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(RadioButton), Type.EmptyTypes, null);
                // CanRead makes sure a getter exists before the delegate is built, so a property
                // with only a setter leaves the delegate null.
                if (controlToRepeatPropertyInfo != null && controlToRepeatPropertyInfo.CanRead)
                {
                    GetControlToRepeatDelegate = (radioButtonList) => (RadioButton)controlToRepeatPropertyInfo.GetValue(radioButtonList);
                }
            }

            internal static bool IsValid
            {
                get { return GetControlToRepeatDelegate != null; }
            }

            /// <summary>
            /// Returns null both when the property is missing and whenever the property itself
            /// returns null.
            /// </summary>
            internal static RadioButton GetControlToRepeat(System.Web.UI.WebControls.RadioButtonList radioButtonList)
            {
                if (GetControlToRepeatDelegate == null) return null;
                return GetControlToRepeatDelegate(radioButtonList);
            }
        }

        /// <summary>
        /// Reads the page's private focus state and script manager. Each getter returns false,
        /// null or nothing when its member is missing.
        /// </summary>
        internal static class Page
        {
            /// <summary>
            /// Each lookup asks for an exact return type, so a same-named property of another type
            /// is not matched and its field stays null.
            /// </summary>
            private static readonly PropertyInfo ClientSupportsJavaScriptPropertyInfo = GetProperty("ClientSupportsJavaScript", typeof(bool));
            private static readonly PropertyInfo ClientSupportsFocusPropertyInfo = GetProperty("ClientSupportsFocus", typeof(bool));
            private static readonly PropertyInfo FocusedControlIDPropertyInfo = GetProperty("FocusedControlID", typeof(string));
            private static readonly PropertyInfo FocusedControlPropertyInfo = GetProperty("FocusedControl", typeof(System.Web.UI.Control));
            private static readonly PropertyInfo ValidatorInvalidControlPropertyInfo = GetProperty("ValidatorInvalidControl", typeof(string));
            private static readonly PropertyInfo LastFocusedControlPropertyInfo = GetProperty("LastFocusedControl", typeof(string));
            /// <summary>
            /// Looked up by name only, with no type filter, because the property's type is not
            /// public.
            /// </summary>
            private static readonly PropertyInfo ScriptManagerPropertyInfo = typeof(System.Web.UI.Page).GetProperty("ScriptManager", BindingFlags.Instance | BindingFlags.NonPublic);

            internal static bool GetClientSupportsJavaScript(System.Web.UI.Page page)
            {
                // A missing property makes GetValue return null, the ?? turns that into a boxed
                // false, and the cast then yields false; a present property gives its boxed bool
                // unchanged.
                return (bool)(GetValue(ClientSupportsJavaScriptPropertyInfo, page) ?? false);
            }

            internal static bool GetClientSupportsFocus(System.Web.UI.Page page)
            {
                return (bool)(GetValue(ClientSupportsFocusPropertyInfo, page) ?? false);
            }

            internal static string GetFocusedControlID(System.Web.UI.Page page)
            {
                // Casting null to string is allowed, so a missing property simply yields null.
                return (string)GetValue(FocusedControlIDPropertyInfo, page);
            }

            internal static System.Web.UI.Control GetFocusedControl(System.Web.UI.Page page)
            {
                return (System.Web.UI.Control)GetValue(FocusedControlPropertyInfo, page);
            }

            internal static string GetValidatorInvalidControl(System.Web.UI.Page page)
            {
                return (string)GetValue(ValidatorInvalidControlPropertyInfo, page);
            }

            internal static string GetLastFocusedControl(System.Web.UI.Page page)
            {
                return (string)GetValue(LastFocusedControlPropertyInfo, page);
            }

            /// <summary>
            /// The result is typed object because the script manager interface is internal.
            /// </summary>
            internal static object GetScriptManager(System.Web.UI.Page page)
            {
                return GetValue(ScriptManagerPropertyInfo, page);
            }

            private static PropertyInfo GetProperty(string name, Type type)
            {
                // An empty parameter type list restricts the match to non-indexed properties.
                return typeof(System.Web.UI.Page).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic, null, type, Type.EmptyTypes, null);
            }

            /// <summary>
            /// Shared by all the getters above: a null PropertyInfo gives null, so the typed
            /// getters decide what a missing property means.
            /// </summary>
            private static object GetValue(PropertyInfo propertyInfo, System.Web.UI.Page page)
            {
                if (propertyInfo == null) return null;
                return propertyInfo.GetValue(page, null);
            }
        }

        /// <summary>
        /// Calls the internal script manager interface that the page's ScriptManager property
        /// returns. Does nothing when the interface or its method is missing.
        /// </summary>
        internal static class InternalScriptManager
        {
            /// <summary>
            /// Resolved once when the class is first used; null when the interface or the method
            /// cannot be found.
            /// </summary>
            private static readonly MethodInfo SetFocusInternalMethodInfo = InitializeSetFocusInternalMethodInfo();

            /// <summary>
            /// The scriptManager argument is expected to be the object from Page.GetScriptManager;
            /// invoking an interface MethodInfo dispatches to that object's implementation of it.
            /// </summary>
            internal static void SetFocusInternal(object scriptManager, string clientId)
            {
                if (SetFocusInternalMethodInfo == null) return;
                SetFocusInternalMethodInfo.Invoke(scriptManager, new object[] { clientId });
            }

            private static MethodInfo InitializeSetFocusInternalMethodInfo()
            {
                var realType = typeof(System.Web.UI.Page).Assembly.GetType("System.Web.UI.IScriptManager", false);
                if (realType == null) return null;
                // Both Public and NonPublic are passed so that the method is found whichever of
                // the two it is declared as.
                return realType.GetMethod("SetFocusInternal", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            }
        }
    }
}

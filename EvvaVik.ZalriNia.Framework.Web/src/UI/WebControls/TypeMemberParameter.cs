using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>
    /// Represents a parameter that is bound to the values in a supplied type.
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_TypeMemberParameter")]
    [DefaultProperty("MemberName")]
    public class TypeMemberParameter : Parameter {
        private const string TypeNameKey    = "TypeName";
        private const string MemberNameKey  = "MemberName";

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeMemberParameter"/> class.
        /// </summary>
        public TypeMemberParameter() {
            ControlInitializer.ApplyProperties(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeMemberParameter"/> class, using the supplied parameter 
        /// name and assigned the supplied type name and member name to that parameter.
        /// </summary>
        /// <param name="name">The name of the <see cref="TypeMemberParameter"/> object being created.</param>
        /// <param name="typeName">The type name to assign to the <see cref="TypeMemberParameter"/> object.</param>
        /// <param name="memberName">The member name to assign to the <see cref="TypeMemberParameter"/> object.</param>
        public TypeMemberParameter(string name, string typeName, string memberName) : base(name) {
            ControlInitializer.ApplyProperties(this);

            TypeName = typeName;
            MemberName = memberName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeMemberParameter"/> class, using the name and 
        /// <see cref="TypeCode"/> values that are provided and assigned the supplied type name and member name to that parameter.
        /// </summary>
        /// <param name="name">The name of the <see cref="TypeMemberParameter"/> object being created.</param>
        /// <param name="type">A <see cref="TypeCode"/> value.</param>
        /// <param name="typeName">The type name to assign to the <see cref="TypeMemberParameter"/> object.</param>
        /// <param name="memberName">The member name to assign to the <see cref="TypeMemberParameter"/> object.</param>
        public TypeMemberParameter(string name, TypeCode type, string typeName, string memberName) : base(name, type) {
            ControlInitializer.ApplyProperties(this);

            TypeName = typeName;
            MemberName = memberName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeMemberParameter"/> class using the specified <see cref="TypeMemberParameter"/> 
        /// existing object as a template.
        /// </summary>
        /// <param name="original">
        /// The existing <see cref="TypeMemberParameter"/> object to use as a prototype for the new <see cref="TypeMemberParameter"/> instance.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="original"/> parameter is <lang cref="null"/>.</exception>
        public TypeMemberParameter(TypeMemberParameter original) : base(original) {
            if (original == null) {
                throw new ArgumentNullException("original");
            }
            ControlInitializer.ApplyProperties(this);

            TypeName = original.TypeName;
            MemberName = original.MemberName;
        }

        /// <summary>
        /// Gets or sets the name of the type that is used to use the Update, Insert, and Delete methods.
        /// </summary>
        /// <value>The name of the type that is used to use the Update, Insert, and Delete methods.</value>
        [Bindable(true)]
        [Themeable(false)]
        [WebCategory("Appearance")]
        [DefaultValue("")]
        [WebDescription("Description_TypeName")]
        public string TypeName {
            // Evaluate reads the raw ViewState instead, so an unset name gives null there rather
            // than empty.
            get { return (string) (ViewState[TypeNameKey] ?? string.Empty); }
            set {
                // Setting the same value changes nothing, so OnParameterChanged is not raised.
                if (TypeName == value) {
                    return;
                }

                ViewState[TypeNameKey] = value;
                OnParameterChanged();
            }
        }

        /// <summary>
        /// Gets or sets the member name of the type used to return found data for the parameter.
        /// </summary>
        /// <value>The object member name of the type used to return found data for the parameter.</value>
        [Bindable(true)]
        [Themeable(false)]
        [WebCategory("Appearance")]
        [DefaultValue("")]
        [WebDescription("Description_MemberName")]
        public string MemberName {
            get { return (string) (ViewState[MemberNameKey] ?? string.Empty); }
            set {
                if (MemberName == value) {
                    return;
                }

                ViewState[MemberNameKey] = value;
                OnParameterChanged();
            }
        }

        /// <summary>
        /// Creates a new copy of the parameter.
        /// </summary>
        /// <returns>A copy of <see cref="TypeMemberParameter"/> object.</returns>
        protected override Parameter Clone() {
            return new TypeMemberParameter(this);
        }

        /// <summary>
        /// Retrieves the current value of the parameter.
        /// </summary>
        /// <param name="context">The HTTP context for the current request.</param>
        /// <param name="control"> The control that the parameter belongs to.</param>
        /// <returns>The value of the static member based on the <see cref="TypeName"/> and <see cref="MemberName"/> properties.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override object Evaluate(HttpContext context, Control control) {
            // Without a request there is nothing to evaluate against, so the parameter's value is
            // null.
            if (context == null || context.Request == null) {
                return null;
            }

            // Resolve type name.
            string typeName = ViewState[TypeNameKey] as string;
            if (typeName == null) {
                return null;
            }
            // Passing false makes an unknown type name give null rather than throwing.
            Type targetType = TypeFinder.GetType(typeName, false);
            if (targetType == null) {
                return null;
            }

            // Resolve member name.
            string memberName = ViewState[MemberNameKey] as string;
            if (memberName == null) {
                return null;
            }

            // Only static members are read, so no instance of the type is needed.
            return MemberBinder.GetStaticValue(targetType, memberName);
        }
    }
}

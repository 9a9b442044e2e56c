/*
 * An ObjectDataSource that adds two behaviours to the base control. After its children are
 * data-bound, it calls BoundParameter.DataBind on the select, insert, update, delete and filter
 * parameter collections. When AutoDetectDataObjectTypeName is on and DataObjectTypeName is empty,
 * it works out that name at Init. It loads TypeName, picks the select method whose parameter names
 * exactly match the select, sort and paging parameter names, and uses the generic collection
 * element type of that method's return type. Detection runs once in OnInit, so the settings it
 * reads must be in place by then.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Drawing;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [Designer("System.Web.UI.Design.WebControls.ObjectDataSourceDesigner, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [ControlInitializerTarget]
    [WebDescription("Description_ObjectDataSource")]
    [DefaultEvent("Selecting")]
    [ParseChildren(true)]
    [PersistChildren(false)]
    [ToolboxBitmap(typeof(System.Web.UI.WebControls.ObjectDataSource))]
    [DefaultProperty("TypeName")]
    public class ObjectDataSource : System.Web.UI.WebControls.ObjectDataSource
    {
        #region Constants (1)

        private const string AutoDetectDataObjectTypeNameKey = "AutoDetectDataObjectTypeName";

        #endregion Constants

        #region Constructors (1)

        public ObjectDataSource() :
            base()
        {
            ControlInitializer.ApplyProperties(this);
        }

        #endregion Constructors

        #region Properties (1)

        [DefaultValue(false)]
        [Themeable(false)]
        [WebCategory("Behavior")]
        [WebDescription("Description_ObjectDataSource_AutoDetectDataObjectTypeName")]
        public virtual bool AutoDetectDataObjectTypeName
        {
            get
            {
                // If nothing has been stored yet, the getter returns false, so detection is off by
                // default.
                return (bool)(ViewState[AutoDetectDataObjectTypeNameKey] ?? false);
            }
            set
            {
                ViewState[AutoDetectDataObjectTypeNameKey] = value;
            }
        }

        #endregion Properties

        #region Overrides (2)

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Detection runs only here, so changes made later to TypeName, SelectMethod or the
            // parameters are not picked up.
            if(AutoDetectDataObjectTypeName)
            {
                PrepareDataObjectTypeName();
            }
        }

        protected override void DataBindChildren()
        {
            // The parameter collections are bound after the base has bound the children, with the
            // page passed in as context.
            base.DataBindChildren();

            BoundParameter.DataBind(Page,
                SelectParameters,
                InsertParameters,
                UpdateParameters,
                DeleteParameters,
                FilterParameters);
        }

        #endregion Overrides

        #region Methods (5)

        private static HashSet<string> GetParameterNames(ParameterCollection parameters)
        {
            // The set ignores case, so two parameters whose names differ only by case count once.
            // The set can then be smaller than the collection.
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach(Parameter parameter in parameters)
            {
                result.Add(parameter.Name);
            }
            return result;
        }

        private static MethodInfo FindMethod(Type type, string methodName, HashSet<string> parameterNames, DataObjectMethodType methodType)
        {
            // Public instance and static methods are searched, including static methods inherited
            // from base types.
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);

            var mark = -1;
            MethodInfo result = null;
            var disputed = false;
            var count = parameterNames.Count;
            foreach(var mi in methods)
            {
                if (!String.Equals(methodName, mi.Name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (mi.IsGenericMethodDefinition)
                {
                    continue;
                }

                var parameters = mi.GetParameters();
                // A candidate must take exactly as many parameters as there are distinct names.
                // Each of its parameter names must also be in the set, compared
                // case-insensitively.
                if(parameters.Length != count)
                {
                    continue;
                }

                var nomatch = false;
                foreach(var p in parameters)
                {
                    if (!parameterNames.Contains(p.Name))
                    {
                        nomatch = true;
                        break;
                    }
                }
                if (nomatch)
                {
                    continue;
                }

                // The method signature is match.
                var m = 0;
                // Scoring: 0 means no attribute for this operation, 1 means a DataObjectMethod
                // attribute of the requested type, and 2 means that attribute with IsDefault. The
                // first candidate always wins against the initial mark of -1. A tie with the best
                // score so far marks the result as disputed, and a higher score clears that. For
                // example, two unattributed overloads score 0 and 0 and give null, but if either
                // is marked as the default Select method, it wins whatever its order.
                var attribute = Attribute.GetCustomAttribute(mi, typeof(DataObjectMethodAttribute), true) as DataObjectMethodAttribute;
                if(attribute != null && attribute.MethodType == methodType)
                {
                    m = attribute.IsDefault ? 2 : 1;
                }
                if(m == mark)
                {
                    disputed = true;
                }
                else if(m > mark)
                {
                    mark = m;
                    disputed = false;
                    result = mi;
                }
            }

            // An unresolved tie returns null, so DataObjectTypeName is left unset rather than
            // guessed.
            if(disputed)
            {
                // Too many disputed methods.
                return null;
            }

            return result;
        }

        private static void AddIfNotEmpty(HashSet<string> hashSet, string value)
        {
            // Null or empty names are skipped, so an unset sort or paging parameter name does not
            // count towards the required parameter count.
            if(!String.IsNullOrEmpty(value))
            {
                hashSet.Add(value);
            }
        }

        private void PrepareDataObjectTypeName()
        {
            // A DataObjectTypeName that is already set is never overwritten.
            if(!String.IsNullOrEmpty(DataObjectTypeName))
            {
                return;
            }

            var typeName = TypeName;
            if(String.IsNullOrEmpty(typeName))
            {
                return;
            }

            var selectMethod = SelectMethod;
            if(String.IsNullOrEmpty(selectMethod))
            {
                return;
            }

            // The lookup ignores case and does not throw: an unresolvable name returns null, and
            // detection stops quietly.
            var type = BuildManager.GetType(typeName, false, true);
            if(type == null)
            {
                return;
            }

            var method = FindMethod(type, selectMethod, CollectSelectParameterNames(), DataObjectMethodType.Select);
            if(method == null)
            {
                return;
            }

            // If the select method's return type gives no element type, DataObjectTypeName is left
            // unset.
            var dataObjectType = TypeFinder.FindGenericCollectionMemberType(method.ReturnType, false);
            if(dataObjectType == null)
            {
                return;
            }

            // The assembly-qualified name is stored, so it can be resolved later without knowing
            // which assembly defines the type.
            DataObjectTypeName = dataObjectType.AssemblyQualifiedName;
        }

        private HashSet<string> CollectSelectParameterNames()
        {
            var result = GetParameterNames(SelectParameters);
            // The sort parameter name is added whenever it is set. The paging names are added only
            // when EnablePaging is on, since only then are they part of the select method's
            // signature.
            AddIfNotEmpty(result, SortParameterName);
            if (EnablePaging)
            {
                AddIfNotEmpty(result, MaximumRowsParameterName);
                AddIfNotEmpty(result, StartRowIndexParameterName);
            }
            return result;
        }

        #endregion Methods
    }
}

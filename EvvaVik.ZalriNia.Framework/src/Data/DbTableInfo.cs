namespace EvvaVik.ZalriNia.Framework.Data {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using EvvaVik.ZalriNia.Framework.Collection;
    using EvvaVik.ZalriNia.Framework.Properties;
    using EvvaVik.ZalriNia.Framework.Reflection;

    /// <summary>
    /// Represents the table information for the marked type of the data bean.
    /// </summary>
    [DebuggerDisplay("\\{Name = {name} Type = {type.FullName}\\}")]
    public class DbTableInfo {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Type type;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;
        
        private readonly DbTableAttribute tableAttribute;
        
        private readonly MemberValueAccessor schemaAccessor;
        private readonly IList<DbFieldInfo> fieldInfos;
        private readonly IList<DbFieldInfo> primaryFieldInfos;
        private readonly DbFieldInfo identityFieldInfo;
        private readonly IDictionary<string, IList<IDbFieldBinder>> fieldBinders;

        /// <summary>
        /// Builds the mapping for one data bean type. The type needs a DbTableAttribute, at most
        /// one string DbSchema member, at least one DbField member and at most one identity field;
        /// breaking any of these throws an ArgumentException.
        /// </summary>
        internal DbTableInfo(Type type) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            this.type = type;

            DbTableAttribute tableAttribute;

            tableAttribute = (DbTableAttribute)Attribute.GetCustomAttribute(type, typeof(DbTableAttribute));
            if (tableAttribute == null) {
                throw new ArgumentException(Utility.Format(Resources.Argument_DbTableInfo_DbTableAttributeNotFound, type.FullName), "type");
            }
            // An empty table name falls back to the type name decamelized with underscores, as
            // done by Naming.Decamelize.
            name = GetPhysicalName(tableAttribute.TableName, type.Name);
            this.tableAttribute = tableAttribute;

            MemberInfo[] members;

            members = MemberFinder.FindAllByAttribute(type, typeof(DbSchemaAttribute), MemberTypes.Field | MemberTypes.Property);
            if (members.Length > 1) {
                throw new ArgumentException(Utility.Format(Resources.Argument_DbTableInfo_TooManyDbSchemaAttribute, type.FullName), "type");
            }
            if (members.Length == 1) {
                schemaAccessor = MemberValueAccessor.GetInstance(members[0]);
                // GetSchema casts the member value to string, so any other member type is rejected
                // up front.
                if (schemaAccessor.Type != typeof(string)) {
                    throw new ArgumentException(Utility.Format(Resources.Argument_DbTableInfo_DbSchemaAttributeInvalidType, type.FullName), "type");
                }
            }

            members = MemberFinder.FindAllByAttribute(type, typeof(DbFieldAttribute), MemberTypes.Field | MemberTypes.Property);
            if (members.Length == 0) {
                throw new ArgumentException(Utility.Format(Resources.Argument_DbTableInfo_DbFieldAttributeNotFound, type.FullName), "type");
            }

            List<DbFieldInfo> fieldInfos;
            List<DbFieldInfo> primaryFieldInfos;
            IDictionary<string, DbFieldInfo> cache;
            IDictionary<string, IList<IDbFieldBinder>> fieldBinders;
            DbFieldInfo fieldInfo;

            fieldInfos = new List<DbFieldInfo>();
            primaryFieldInfos = new List<DbFieldInfo>();
            cache = new Dictionary<string, DbFieldInfo>();
            // Binders keep declaration order and match names without regard to case, so lookups by
            // column name ignore case.
            fieldBinders = new OrderedDictionary<string, IList<IDbFieldBinder>>(StringComparer.OrdinalIgnoreCase);

            foreach (MemberInfo member in members) {
                fieldInfo = new DbFieldInfo(member, tableAttribute.Strict);

                // Fields mapped to resources are not checked for duplicate names and are always
                // added.
                if (!fieldInfo.IsAssociatedToResource) {
                    if (cache.ContainsKey(fieldInfo.Name)) {
                        // The same name twice in one declaring type is an error. A match from a
                        // different declaring type replaces the cached entry and is skipped, so
                        // only the first occurrence goes into the field lists and binders.
                        if (cache[fieldInfo.Name].MemberInfo.DeclaringType == fieldInfo.MemberInfo.DeclaringType) {
                            throw new ArgumentException(Utility.Format(Resources.Argument_DbTableInfo_FieldNameDuplicated, type.FullName, fieldInfo.Name), "type");
                        }
                        cache[fieldInfo.Name] = fieldInfo;
                        continue;
                    }
                    else {
                        cache.Add(fieldInfo.Name, fieldInfo);
                    }
                }

                fieldInfos.Add(fieldInfo);

                AddFieldBinder(fieldBinders, fieldInfo);

                // Only one identity field is allowed; a second one throws.
                if (fieldInfo.IsIdentity) {
                    if (identityFieldInfo != null) {
                        throw new ArgumentException(Utility.Format(Resources.Argument_DbTableInfo_DbFieldIdentityMulti, type.FullName), "type");
                    }
                    identityFieldInfo = fieldInfo;
                }

                if (fieldInfo.IsPrimaryField) {
                    primaryFieldInfos.Add(fieldInfo);
                }
            }

            this.fieldInfos = fieldInfos.AsReadOnly();
            this.primaryFieldInfos = primaryFieldInfos.AsReadOnly();
            this.fieldBinders = new ReadOnlyDictionary<string, IList<IDbFieldBinder>>(fieldBinders);
        }

        /// <summary>
        /// Gets the type of the data bean.
        /// </summary>
        /// <value>
        /// The type of the data bean.
        /// </value>
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
        public virtual Type Type {
            get { return type; }
        }

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        /// <value>
        /// The name of the table.
        /// </value>
        public virtual string Name {
            get { return name; }
        }

        /// <summary>
        /// Gets the name of the sequence for the identity field.
        /// </summary>
        /// <value>
        /// The name of the sequence for the identity field.
        /// </value>
        public string SequenceName {
            get { return tableAttribute.SequenceName; }
        }

        /// <summary>
        /// <c>true</c> if the table has SELECT permission.
        /// </summary>
        public virtual bool CanSelect {
            get { return tableAttribute.CanSelect; }
        }

        /// <summary>
        /// <c>true</c> if the table has INSERT permission.
        /// </summary>
        public virtual bool CanInsert {
            get { return tableAttribute.CanInsert; }
        }

        /// <summary>
        /// <c>true</c> if the table has UPDATE permission.
        /// </summary>
        public virtual bool CanUpdate {
            get { return tableAttribute.CanUpdate; }
        }

        /// <summary>
        /// <c>true</c> if the table has DELETE permission.
        /// </summary>
        public virtual bool CanDelete {
            get { return tableAttribute.CanDelete; }
        }

        /// <summary>
        /// Gets all of the information for the field.
        /// </summary>
        /// <value>
        /// A read-only list of <see cref="DbFieldInfo" />.
        /// </value>
        public IList<DbFieldInfo> FieldInfos {
            get { return fieldInfos; }
        }

        /// <summary>
        /// Gets all of the information for the primary field.
        /// </summary>
        /// <value>
        /// A read-only list of <see cref="DbFieldInfo" />.
        /// </value>
        public virtual IList<DbFieldInfo> PrimaryFieldInfos {
            get { return primaryFieldInfos; }
        }

        /// <summary>
        /// Gets the information for the identity field (such as AUTO_INCREMENT and IDENTITY).
        /// </summary>
        /// <value>
        /// An instance of <see cref="DbFieldInfo" />; <c>null</c> if could not found.
        /// </value>
        public virtual DbFieldInfo IdentityFieldInfo {
            get { return identityFieldInfo; }
        }

        /// <summary>
        /// <c>true</c> if the field value can select by <c>SELECT ... [SEQUENCE_NAME].CURRVAL</c>;
        /// otherwise, <c>false</c>.
        /// </summary>
        public bool CanSelectIdentityValue {
            // True only when a non-empty sequence name is configured. The attribute never stores
            // null, so an empty string is the only "no sequence" value.
            get { return !String.IsNullOrEmpty(tableAttribute.SequenceName); }
        }

        /// <summary>
        /// Gets all <see cref="IDbFieldBinder" /> object.
        /// </summary>
        /// <value>
        /// The dictionary of the <see cref="IDbFieldBinder" /> values.
        /// </value>
        internal IDictionary<string, IList<IDbFieldBinder>> FieldBinders {
            get { return fieldBinders; }
        }

        /// <summary>
        /// Gets the schema name of the bean.
        /// </summary>
        /// <param name="bean">
        /// The bean.
        /// </param>
        /// <returns>
        /// The schema name of the bean.
        /// </returns>
        public virtual string GetSchema(object bean) {
            // Returns null when the type has no DbSchema member.
            if (schemaAccessor == null) {
                return null;
            }
            return (string)schemaAccessor.GetValue(bean);
        }

        private static string GetPhysicalName(string physicalName, string memberName) {
            if (String.IsNullOrEmpty(physicalName)) {
                return Naming.Decamelize(memberName, "_", true);
            }
            return physicalName;
        }

        /// <summary>
        /// Nested table fields are flattened. Each nested binder is keyed by the outer field name
        /// plus the nested key: outer "ADDR" and nested "CITY" give "ADDRCITY". A clash with an
        /// existing key throws from Add.
        /// </summary>
        private static void AddFieldBinder(IDictionary<string, IList<IDbFieldBinder>> binders, DbFieldInfo field) {
            IList<IDbFieldBinder> fields;
            // A repeated name adds another binder under the same key instead of replacing the
            // earlier one.
            if (binders.TryGetValue(field.Name, out fields)) {
                fields.Add(field);
                return;
            }

            if (field.TableInfo == null) {
                binders.Add(field.Name, new List<IDbFieldBinder> { field } );
                return;
            }

            string name = field.Name;
            foreach (KeyValuePair<string, IList<IDbFieldBinder>> nestedBinders in field.TableInfo.FieldBinders) {
                List<IDbFieldBinder> nestedList = new List<IDbFieldBinder>();
                foreach (IDbFieldBinder nestedBinder in nestedBinders.Value) {
                    nestedList.Add(new NestedDbFieldBinder(field, nestedBinder));
                }
                binders.Add(name + nestedBinders.Key, nestedList);
            }
        }
    }
}

/*
 * Configuration element that accepts attributes it does not declare. Each unknown attribute
 * becomes a string ConfigurationProperty and is also listed in AdditionalParameters, an editable
 * name/value view. Properties copies the declared properties once and records their names in
 * fixedProperties, which is how fixed and extra properties are told apart.
 * UpdatePropertyCollection folds edits made through the view back into the property collection,
 * and it runs before the configuration system compares, resets or unmerges elements. Lazy state is
 * built under syncLock with double-checked volatile fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Configuration {
    /// <summary>
    /// Anonymouse Parameter Generic Configuration Element, Exposed Properties.
    /// </summary>
    public class AnonymouseParameterGenericConfigurationElement<T> : GenericConfigurationElement<T> {
        /// <summary>
        /// Names of declared or explicitly added properties. Every other name in properties is an
        /// extra parameter.
        /// </summary>
        private readonly IDictionary<String, ConfigurationProperty> fixedProperties = new Dictionary<String, ConfigurationProperty>();
        private readonly Object syncLock = new Object();
        /// <summary>
        /// Built once by the Properties getter. UpdatePropertyCollection replaces it when the extra
        /// parameters change.
        /// </summary>
        private volatile ConfigurationPropertyCollection properties;
        /// <summary>
        /// Null until first read. UpdatePropertyCollection sets it back to null after applying it,
        /// so the next read rebuilds it from current values.
        /// </summary>
        private volatile NameValueCollection additionalParameters;

        public AnonymouseParameterGenericConfigurationElement() { }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public NameValueCollection AdditionalParameters {
            get {
                if (this.additionalParameters == null) {
                    lock (this.syncLock) {
                        if (this.additionalParameters == null) {
                            var value = new NameValueCollection(StringComparer.Ordinal);

                            // Reading Properties here also fills fixedProperties, so the test
                            // below sees every declared name. Example: a declared value plus
                            // unknown attributes a and b gives a view holding only a and b.
                            foreach (ConfigurationProperty config in this.Properties) {
                                if (!this.fixedProperties.ContainsKey(config.Name)) {
                                    value.Add(config.Name, (String)this[config]);
                                }
                            }

                            this.additionalParameters = value;
                        }
                    }
                }

                return this.additionalParameters;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected override ConfigurationPropertyCollection Properties {
            get {
                if (this.properties == null) {
                    lock (this.syncLock) {
                        if (this.properties == null) {
                            // A fresh collection keeps properties added on this instance out of
                            // whatever collection base.Properties returns.
                            var value = new ConfigurationPropertyCollection();
                            var basePropertyCollection = base.Properties;

                            if (basePropertyCollection != null) {
                                foreach (ConfigurationProperty property in basePropertyCollection) {
                                    value.Add(property);
                                    this.fixedProperties[property.Name] = property;
                                }
                            }

                            this.properties = value;
                        }
                    }
                }

                return this.properties;
            }
        }

        /// <summary>
        /// A property added before Init (by a constructor that sets it) is not added again.
        /// </summary>
        protected void AddFixedProperty(ConfigurationProperty property) {
            // Going through Properties forces the lazy copy first, so the new property lands in
            // this instance's collection. Recording it as fixed keeps it out of
            // AdditionalParameters.
            lock (this.syncLock) {
                if (this.fixedProperties.ContainsKey(property.Name)) {
                    return;
                }

                this.Properties.Add(property);
                this.fixedProperties[property.Name] = property;
                this.RegisterPropertyInformation(property);
            }
        }

        /// <summary>
        /// Returns true only when the property collection was replaced. If the view was never
        /// built, no edits can exist and nothing is done.
        /// </summary>
        protected Boolean UpdatePropertyCollection() {
            Boolean modified;

            if (this.additionalParameters == null) {
                return false;
            }

            lock (this.syncLock) {
                if (this.additionalParameters == null) {
                    return false;
                }

                // First pass marks extra properties whose name no longer has a value in the view;
                // fixed properties are never marked. Example: with extras a and b, deleting b from
                // the view marks b for removal.
                IList<String> removedPropertyNames = null;

                foreach (ConfigurationProperty property in this.properties) {
                    if (!this.fixedProperties.ContainsKey(property.Name) && (this.additionalParameters[property.Name] == null)) {
                        if (removedPropertyNames == null) {
                            removedPropertyNames = new List<String>();
                        }

                        removedPropertyNames.Add(property.Name);
                    }
                }

                ConfigurationPropertyCollection modifiedAdditionalParameters = null;

                if (removedPropertyNames != null) {
                    // Changes go into a copy, so the live collection is swapped only once, at the
                    // end.
                    modifiedAdditionalParameters = this.CloneProperties();

                    foreach (var propertyName in removedPropertyNames) {
                        modifiedAdditionalParameters.Remove(propertyName);
                    }
                }

                // Second pass writes each view entry that has no current value or whose value
                // differs, adding a string property when the name is new. Example: changing a from
                // 1 to 2 makes a copy and sets a to 2.
                foreach (String propertyName in this.additionalParameters) {
                    var propertyValue = this.additionalParameters[propertyName];
                    var currentPropertyValue = GetPropertyValueDirect(modifiedAdditionalParameters ?? this.properties, propertyName);
                    if ((currentPropertyValue == null) || (propertyValue != currentPropertyValue)) {
                        if (modifiedAdditionalParameters == null) {
                            modifiedAdditionalParameters = this.CloneProperties();
                        }

                        SetPropertyValueDirect(modifiedAdditionalParameters, propertyName, propertyValue);
                    }
                }

                // The view is dropped whether or not anything changed, so it is rebuilt from the
                // updated properties on its next read.
                this.additionalParameters = null;

                if (modifiedAdditionalParameters == null) {
                    modified = false;
                }
                else {
                    this.properties = modifiedAdditionalParameters;
                    modified = true;
                }
            }

            return modified;
        }

        /// <summary>
        /// Pending view edits count as a modification. When they were applied, true is returned
        /// without asking the base.
        /// </summary>
        protected override bool IsModified() {
            return this.UpdatePropertyCollection() || base.IsModified();
        }

        protected override void Reset(ConfigurationElement parentElement) {
            var parentAsAnonymouseParameterGenericConfigurationElement = parentElement as AnonymouseParameterGenericConfigurationElement<T>;
            if (parentAsAnonymouseParameterGenericConfigurationElement != null) {
                parentAsAnonymouseParameterGenericConfigurationElement.UpdatePropertyCollection();
            }

            base.Reset(parentElement);
        }

        /// <summary>
        /// Parent and source are brought up to date before the base computes their difference. This
        /// element's own view is folded in afterwards.
        /// </summary>
        protected override void Unmerge(ConfigurationElement sourceElement, ConfigurationElement parentElement, ConfigurationSaveMode saveMode) {
            var parentAsAnonymouseParameterGenericConfigurationElement = parentElement as AnonymouseParameterGenericConfigurationElement<T>;
            if (parentAsAnonymouseParameterGenericConfigurationElement != null) {
                parentAsAnonymouseParameterGenericConfigurationElement.UpdatePropertyCollection();
            }

            var sourceAsAnonymouseParameterGenericConfigurationElement = sourceElement as AnonymouseParameterGenericConfigurationElement<T>;
            if (sourceAsAnonymouseParameterGenericConfigurationElement != null) {
                sourceAsAnonymouseParameterGenericConfigurationElement.UpdatePropertyCollection();
            }

            base.Unmerge(sourceElement, parentElement, saveMode);

            this.UpdatePropertyCollection();
        }

        /// <summary>
        /// Called for each undeclared attribute. The value becomes both the new property's default
        /// and its current value, and it is mirrored into the view. Returning true marks the
        /// attribute as handled, so no error is raised.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedAttribute(String name, String value) {
            var property = new ConfigurationProperty(name, typeof(String), value);
            this.Properties.Add(property);
            this.RegisterPropertyInformation(property);
            this[property] = value;
            this.AdditionalParameters[name] = value;
            return true;
        }

        /// <summary>
        /// Mono's internal PropertyInformationCollection.Add, looked up once; null on the .NET
        /// Framework.
        /// </summary>
        private static readonly MethodInfo PropertyInformationAdd = typeof(PropertyInformationCollection).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(PropertyInformation) }, null);

        /// <summary>
        /// Mono's ConfigurationElement reads and writes every value through the property
        /// information that ElementInformation took from Properties when first read, so a property
        /// added later must be entered there too. The .NET Framework keeps values apart from that
        /// information and has no such entry point, so nothing is done there.
        /// </summary>
        private void RegisterPropertyInformation(ConfigurationProperty property) {
            if (PropertyInformationAdd == null) {
                return;
            }

            PropertyInformationCollection propertyInformations = this.ElementInformation.Properties;
            // A name already known to the element information is skipped, so it is never entered
            // twice.
            if (propertyInformations[property.Name] != null) {
                return;
            }

            PropertyInformationAdd.Invoke(propertyInformations, new[] {
                Activator.CreateInstance(typeof(PropertyInformation), BindingFlags.Instance | BindingFlags.NonPublic, null, new Object[] { this, property }, null)
            });
        }

        private ConfigurationPropertyCollection CloneProperties() {
            var clone = new ConfigurationPropertyCollection();
            foreach (ConfigurationProperty property in this.properties) {
                clone.Add(property);
            }

            return clone;
        }

        /// <summary>
        /// Returns null when the name is absent from the given collection, which
        /// UpdatePropertyCollection treats as a value to write.
        /// </summary>
        private String GetPropertyValueDirect(ConfigurationPropertyCollection propertyCollection, String name) {
            ConfigurationProperty property;
            if ((property = propertyCollection[name]) == null) {
                return null;
            }

            return (String)this[property];
        }

        /// <summary>
        /// An unknown name gets a new string property with no default, registered the same way as
        /// one from an unrecognized attribute, before the value is stored.
        /// </summary>
        private void SetPropertyValueDirect(ConfigurationPropertyCollection propertyCollection, String name, String value) {
            ConfigurationProperty property;
            if ((property = propertyCollection[name]) == null) {
                property = new ConfigurationProperty(name, typeof(String), null);
                propertyCollection.Add(property);
                this.RegisterPropertyInformation(property);
            }

            this[property] = value;
        }
    }
}

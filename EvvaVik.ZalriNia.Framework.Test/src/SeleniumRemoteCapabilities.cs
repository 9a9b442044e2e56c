using System;
using System.Collections.Generic;
using System.Globalization;
using EvvaVik.ZalriNia.Framework.Test.Properties;
using OpenQA.Selenium;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// A package of implementation <seealso cref="OpenQA.Selenium.ICapabilities"/>
    /// as a element of <seealso cref="OpenQA.Selenium.Remote.DesiredCapabilities"/>
    /// for assuming use at client side.
    /// </summary>
    internal class SeleniumRemoteCapabilities : ICapabilities
    {
        /// <summary>
        /// Gets a value associated with the specified capability name.
        /// </summary>
        /// <returns>
        /// The value associated with the capability name.
        /// </returns>
        /// <param name="capabilityName">
        /// The capability name for which to get the value.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// Represents the specified capability name is not exists in the
        /// <paramref name="capabilityName"/>.
        /// </exception>
        public object this[string capabilityName] {
            get {
                if (!capabilities.ContainsKey(capabilityName)) {
                    throw new ArgumentException(string.Format(
                            CultureInfo.InvariantCulture,
                            Resources.Argument_SeleniumRemoteCapabilities_NoCapabilityName,
                            capabilityName
                    ), "capabilityName");
                }

                return capabilities[capabilityName];
            }
        }

        /// <summary>
        /// Gets a value indicating whether a particular capability name
        /// has been set.
        /// </summary>
        /// <param name="capability">
        /// A string representing the name of the capability to evaluate.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="capability"/> is set;
        /// otherwise, <see langword="false"/>.
        /// </returns>
        public bool HasCapability(string capability)
        {
            return capabilities.ContainsKey(capability);
        }

        /// <summary>
        /// Gets the value of a capability.
        /// </summary>
        /// <param name="capability">
        /// The capability name for which to get the value.
        /// </param>
        /// <returns>
        /// An <see cref="System.Object"/> representing the capability's value,
        /// or <see langword="null"/> if the capability does not exist.
        /// </returns>
        public object GetCapability(string capability)
        {
            object result = null;
            if (capabilities.ContainsKey(capability)) {
                result = capabilities[capability];
                var platformName = result as string;
                // The platform comes back as a Platform object even if a raw string was stored
                // through the constructor.
                if (capability == CapabilityType.Platform && platformName != null) {
                    result = ConvertPlatformFromString(platformName);
                }
            }

            return result;
        }

        private readonly Dictionary<string, object> capabilities;

        /// <summary>
        /// Initializes a new instance of the
        /// <seealso cref="SeleniumRemoteCapabilities"/> class.
        /// </summary>
        /// <param name="capabilities">
        /// The initial capabilities to set.
        /// </param>
        internal SeleniumRemoteCapabilities(Dictionary<string, object> capabilities)
        {
            // The given dictionary is kept, not copied. Create passes one that ignores case, while
            // the constructor keeps whatever comparer the caller's dictionary uses.
            this.capabilities = capabilities ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Crates a new instance of
        /// <seealso cref="SeleniumRemoteCapabilities"/> class and
        /// its elements.
        /// </summary>
        /// <param name="enumerable">
        /// The initial capabilities with key and value pair.
        /// </param>
        /// <returns>
        /// A newly instance of
        /// <seealso cref="SeleniumRemoteCapabilities"/> class that containing KVPs.
        /// </returns>
        internal static SeleniumRemoteCapabilities Create(IEnumerable<KeyValuePair<string, string>> enumerable)
        {
            var results = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> e in enumerable) {
                // A later duplicate key, including one differing only in case, overwrites the
                // earlier value.
                results[e.Key] = NormalizeCapabilityValueFrom(e.Key, e.Value);
            }
            return new SeleniumRemoteCapabilities(results);
        }

        /// <summary>
        /// Convert the string to an appropriate type.
        /// </summary>
        /// <param name="capability">The capability name.</param>
        /// <param name="value">The capability value (or null).</param>
        /// <returns>A the value converted to an appropriate type.</returns>
        internal static object NormalizeCapabilityValueFrom(string capability, string value)
        {
            if (value == null) {
                return null;
            }

            // The platform key is compared ordinally, so only the exact CapabilityType.Platform
            // spelling is turned into a Platform.
            if (capability == CapabilityType.Platform) {
                return ConvertPlatformFromString(value);
            }

            // An empty string stays a string, so it never reaches the bool or int parsing.
            if (string.IsNullOrEmpty(value)) {
                return value;
            }

            {
                bool result;
                // Bool is tried before int, so "True" becomes true, "42" becomes the int 42, and
                // "4.2" stays a string.
                if (bool.TryParse(value, out result)) {
                    return result;
                }
            }

            {
                int result;
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) {
                    return result;
                }
            }

            return value;
        }

        /// <summary>
        /// Converts a string to an equivalent
        /// <seealso cref="OpenQA.Selenium.Platform"/> object.
        /// </summary>
        /// <param name="platformName">The name of the platform type.</param>
        /// <returns>An equivalent <seealso cref="OpenQA.Selenium.Platform"/> object.</returns>
        private static Platform ConvertPlatformFromString(string platformName)
        {
            // Matching is case-insensitive, and an unknown name becomes Any instead of throwing.
            PlatformType value = PlatformType.Any;
            try {
                value = (PlatformType)Enum.Parse(typeof(PlatformType), platformName, true);
            } catch (ArgumentException) {
                // Unknown platform names fall back to the "Any" platform value.
            }
            return new Platform(value);
        }
    }   // class SeleniumRemoteCapabilities
}

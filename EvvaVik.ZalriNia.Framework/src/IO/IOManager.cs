namespace EvvaVik.ZalriNia.Framework.IO
{
    #region Using Directives

    using System;

    using EvvaVik.ZalriNia.Framework.Configuration;
    using EvvaVik.ZalriNia.Framework.IO.Configuration;
    using EvvaVik.ZalriNia.Framework.Reflection;

    #endregion

    /// <summary>
    /// This class contains IO related configuration and the basic members needed for the application.
    /// </summary>
    public static class IOManager
    {
        // member variables

        private static readonly IOSection ConfigurationInstance = InitializeConfiguration();
        /// <summary>
        /// Must be declared after ConfigurationInstance: static initialisers run in textual order,
        /// and the monitor is built from the loaded section.
        /// </summary>
        private static readonly IFileStateMonitor FileStateMonitorInstance = InitializeFileStateMonitor();

        // properties

        public static IOSection Configuration
        {
            get
            {
                return IOManager.ConfigurationInstance;
            }
        }

        public static IFileStateMonitor FileStateMonitor
        {
            get
            {
                return IOManager.FileStateMonitorInstance;
            }
        }

        // methods: private static

        private static IOSection InitializeConfiguration()
        {
            // Without the section an empty one stands in.
            return ConfigurationLoader.GetSection<IOSection>(IOSection.SectionName, false) ?? new IOSection();
        }

        private static IFileStateMonitor InitializeFileStateMonitor()
        {
            // The type comes from configuration, defaulting to BasicFileStateMonitor; any
            // exception here surfaces as a type initialisation failure of IOManager on first
            // access. A section created here, or read by Mono (which runs no Init), has no type
            // until the element is given, so the default is applied here too.
            return InstanceCreator.Invoke<IFileStateMonitor>(IOManager.ConfigurationInstance.FileStateMonitor.Type ?? typeof(BasicFileStateMonitor));
        }
    }
}

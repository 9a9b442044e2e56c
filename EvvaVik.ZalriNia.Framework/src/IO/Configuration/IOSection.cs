#region Using Directives

using System;
using System.Configuration;

#endregion

namespace EvvaVik.ZalriNia.Framework.IO.Configuration
{
    /// <summary>
    /// Init and Reset supply a BasicFileStateMonitor when the element is left out. A new section
    /// and Mono's configuration run neither, so IOManager applies the same default.
    /// </summary>
    public class IOSection : ConfigurationSection
    {
        // constants

        public const String SectionName = "evvavik.zalrinia/io";
        private const String FileStateMonitorElementName = "fileStateMonitor";

        ///////////////////////////////////////////////////////////////////////////////
        // constructors and finalizer
        ///////////////////////////////////////////////////////////////////////////////

        public IOSection()
        {

        }

        ///////////////////////////////////////////////////////////////////////////////
        // properties
        ///////////////////////////////////////////////////////////////////////////////

        [ConfigurationProperty(IOSection.FileStateMonitorElementName)]
        public FileStateMonitorElement FileStateMonitor
        {
            get
            {
                return (FileStateMonitorElement)this[IOSection.FileStateMonitorElementName];
            }

            set
            {
                this[IOSection.FileStateMonitorElementName] = value;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////
        // methods: protected
        ///////////////////////////////////////////////////////////////////////////////

        protected override void Init()
        {
            base.Init();

            // Sets the default after base.Init so the base initialisation does not overwrite it.
            this.FileStateMonitor = new FileStateMonitorElement(typeof(BasicFileStateMonitor));
        }

        protected override void Reset(ConfigurationElement parentElement)
        {
            base.Reset(parentElement);

            // Reset runs when inheriting from a parent section; the default is applied only when
            // there is no parent, so a monitor element copied from the parent is kept.
            if (parentElement == null)
            {
                this.FileStateMonitor = new FileStateMonitorElement(typeof(BasicFileStateMonitor));
            }
        }
    }
}

namespace EvvaVik.ZalriNia.Framework.Data {
    using System;
    using EvvaVik.ZalriNia.Framework.Bean;

    /// <summary>
    /// Represents the base for data bean that is associated to the database table.
    /// </summary>
    [Serializable]
    public abstract class DbDataBean : MarkedBean {
        /// <summary>
        /// Initializes a new instance of the <see cref="DbDataBean" /> class.
        /// </summary>
        protected DbDataBean() {
        }
    }
}

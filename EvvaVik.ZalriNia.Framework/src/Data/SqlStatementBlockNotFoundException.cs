/*
 * An exception that carries optional path, name and zone strings alongside its message. The
 * constructors that take them store them, and the Message property appends each non-empty one to
 * the base text through a resource format string. For serialization, GetObjectData writes all
 * three under fixed keys and the protected constructor reads them back, so both must use the same
 * keys.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace EvvaVik.ZalriNia.Framework.Data {
    [Serializable]
    public class SqlStatementBlockNotFoundException : Exception {
        /// <summary>
        /// These keys name the extra fields in SerializationInfo. Renaming one stops data written
        /// under the old key from being read back.
        /// </summary>
        private const string PathSerializationName = "SqlStatementBlockNotFound_Path";
        private const string NameSerializationName = "SqlStatementBlockNotFound_Name";
        private const string ZoneSerializationName = "SqlStatementBlockNotFound_Zone";

        /// <summary>
        /// Uses the default resource text as the message. Path, name and zone stay null, so Message
        /// adds nothing to it.
        /// </summary>
        public SqlStatementBlockNotFoundException()
            : base(Properties.Resources.SqlStatementBlockNotFound_Default) {
        }

        public SqlStatementBlockNotFoundException(string message)
            : base(message) {
        }

        public SqlStatementBlockNotFoundException(string message, string path, string name, string zone)
            : base(message) {
            this.path = path;
            this.name = name;
            this.zone = zone;
        }

        public SqlStatementBlockNotFoundException(string message, Exception innerException)
            : base(message, innerException) {
        }

        public SqlStatementBlockNotFoundException(string message, string path, string name, string zone, Exception innerException)
            : base(message, innerException) {
            this.path = path;
            this.name = name;
            this.zone = zone;
        }

        /// <summary>
        /// Runs on deserialization. SerializationInfo.GetString throws if a key is missing, so data
        /// without these three entries cannot be read.
        /// </summary>
        protected SqlStatementBlockNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            if (info == null)
                throw new ArgumentNullException("info");
            path = info.GetString(PathSerializationName);
            name = info.GetString(NameSerializationName);
            zone = info.GetString(ZoneSerializationName);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string path;
        public string Path {
            get { return path; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;
        public string Name {
            get { return name; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string zone;
        public string Zone {
            get { return zone; }
        }

        /// <summary>
        /// Each non-empty field wraps the running result in its own format string: path first, then
        /// name, then zone. With only a zone set, the zone format is applied once to the base
        /// message. Null or empty fields are skipped.
        /// </summary>
        public override string Message {
            get {
                string result = base.Message;
                if (!string.IsNullOrEmpty(path))
                    result = Utility.Format(Properties.Resources.SqlStatementBlockNotFound_MessageFormatPath, result, path);
                if (!string.IsNullOrEmpty(name))
                    result = Utility.Format(Properties.Resources.SqlStatementBlockNotFound_MessageFormatName, result, name);
                if (!string.IsNullOrEmpty(zone))
                    result = Utility.Format(Properties.Resources.SqlStatementBlockNotFound_MessageFormatZone, result, zone);
                return result;
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null)
                throw new ArgumentNullException("info");
            // The base exception data is written first, then the three fields. Null fields are
            // stored as null.
            base.GetObjectData(info, context);
            info.AddValue(PathSerializationName, path);
            info.AddValue(NameSerializationName, name);
            info.AddValue(ZoneSerializationName, zone);
        }
    }
}

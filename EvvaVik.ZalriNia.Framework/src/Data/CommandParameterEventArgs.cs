/*
 * Carries the kind of a parameter event together with the parameter it concerns, both fixed at
 * construction and exposed through read-only virtual properties.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Data {

    public class CommandParameterEventArgs : EventArgs {

        /// <summary>
        /// Neither argument is checked, so a null parameter is stored and handed back unchanged.
        /// </summary>
        public CommandParameterEventArgs ( CommandParameterEventType type, ICommonDbParameter parameter ) {
            this.type = type;
            this.parameter = parameter;
        }

        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly CommandParameterEventType type;
        [ DebuggerBrowsable ( DebuggerBrowsableState.Never ) ]
        private readonly ICommonDbParameter parameter;

        /// <summary>
        /// Returns the kind given to the constructor, and subclasses may override it.
        /// </summary>
        [ SuppressMessage ( "Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple." ) ]
        public virtual CommandParameterEventType Type {
            get {
                return type;
            }
        }

        public virtual ICommonDbParameter Parameter {
            get {
                return parameter;
            }
        }
    }
}

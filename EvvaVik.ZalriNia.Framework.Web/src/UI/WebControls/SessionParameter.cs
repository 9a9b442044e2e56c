/*
 * Subclasses the standard SessionParameter so that each constructor, including the copy
 * constructor, applies ControlInitializer properties after the base setup. Clone returns this
 * subclass, so copies keep that behavior.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTargetAttribute]
    [WebDescription("Description_SessionParameter")]
    public class SessionParameter : System.Web.UI.WebControls.SessionParameter
    {
        public SessionParameter()
        {
            ControlInitializer.ApplyProperties(this);
        }

        public SessionParameter(string name, string sessionField)
            : base(name, sessionField)
        {
            ControlInitializer.ApplyProperties(this);
        }

        public SessionParameter(string name, TypeCode type, string sessionField)
            : base(name, type, sessionField)
        {
            ControlInitializer.ApplyProperties(this);
        }

        public SessionParameter(SessionParameter original)
            : base(original)
        {
            ControlInitializer.ApplyProperties(this);
        }

        protected override Parameter Clone()
        {
            // Returning the subclass keeps cloned parameters of this type and runs ApplyProperties
            // again.
            return new SessionParameter(this);
        }
    }
}

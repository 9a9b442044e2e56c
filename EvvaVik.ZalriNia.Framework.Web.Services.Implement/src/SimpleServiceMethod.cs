/*
 * Service method whose result is a dictionary holding a fixed message and this class's full type
 * name; GetBody returns the same content as a JSON string through JsonOperator.
 */
using System.Collections.Generic;

namespace EvvaVik.ZalriNia.Framework.Web.Services.Implement
{
    public class SimpleServiceMethod : ServiceMethod<object>
    {
        public SimpleServiceMethod()
        {
        }

        public static string GetBody()
        {
            return Framework.Json.JsonOperator.ToString( GetBodyObject() );
        }

        protected override object Execute()
        {
            return GetBodyObject();
        }

        /// <summary>
        /// A new dictionary is built on each call, so no caller shares an instance.
        /// </summary>
        private static object GetBodyObject()
        {
            var dict = new Dictionary<string, string>();
            dict.Add( "message", "Hello World!" );
            dict.Add( "type", typeof( SimpleServiceMethod ).FullName );
            return dict;
        }
    }
}

/*
 * Service method that adds four response headers, one name twice, and then always throws: with the
 * abort flag set it aborts the current thread, otherwise it wraps an ApplicationException in a
 * NullReferenceException.
 */
using System;
using System.Threading;

namespace EvvaVik.ZalriNia.Framework.Web.Services.Implement
{
    public class ExceptionServiceMethod : ServiceMethod<string>
    {
        [ParameterMemberAttribute]
        private readonly bool abort;

        public ExceptionServiceMethod()
        {
        }

        protected override string Execute()
        {
            Response.AddHeader( "X-Keep-Header-Test", "OK" );
            Response.AddHeader( "X-Keep-Header-Multi-Test", "OK1" );
            Response.AddHeader( "X-Keep-Header-Multi-Test", "OK2" );
            Response.AddHeader( "X-DoNot-Keep-Header-Test", "NG" );

            try
            {
                if ( abort )
                    Thread.CurrentThread.Abort();
                throw new ApplicationException( "application exception message." );
            }
            catch ( ThreadAbortException )
            {
                // Rethrown unchanged so the general catch below does not wrap the abort in a
                // NullReferenceException.
                throw;
            }
            catch ( Exception ex )
            {
                throw new NullReferenceException( "error message.", ex );
            }
        }
    }
}

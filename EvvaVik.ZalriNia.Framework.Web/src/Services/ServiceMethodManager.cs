/*
 * Creates a service method of the given type, runs it with the request context and logger, and
 * casts the result to T. If the instance implements IDisposable, it is disposed in finally,
 * whether Execute returns, throws or the cast fails.
 */
using System;
using System.Web;
using EvvaVik.ZalriNia.Framework;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Web.Services
{
    public static class ServiceMethodManager
    {
        public static T Invoke<T>(Type serviceMethodType, HttpContext context, ILogger logger)
        {
            IServiceMethod serviceMethod = null;
            try
            {
                serviceMethod = InstanceCreator.Invoke<IServiceMethod>(serviceMethodType);
                return (T)serviceMethod.Execute(context, logger);
            }
            finally
            {
                if (serviceMethod != null)
                {
                    IDisposable disposable = serviceMethod as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
            }
        }
    }
}

#region Using Directives

using System;
using System.IO;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Handlers.Configuration;
using EvvaVik.ZalriNia.Framework.Xml;

#endregion

namespace EvvaVik.ZalriNia.Framework.Web.Handlers {

    /// <summary>
    /// 服务定义管理器: loads JSON service definitions (XML beans of &lt;method name type/&gt;
    /// elements) once and keeps them; a definition file is loaded again when it changes.
    /// </summary>
    public static class JsonServiceManager {
        private static readonly WebXmlBeanManager<ServiceElement> FileServiceManager = new WebXmlBeanManager<ServiceElement>(
            typeof(JsonServiceManager).FullName + ".File", LoadFile, Logging.Service);

        private static readonly ObjectCacheManager<string, ServiceElement> ResourceServiceManager = new ObjectCacheManager<string, ServiceElement>(
            typeof(JsonServiceManager).FullName + ".Resource", LoadResource);

        /// <summary>
        /// 取得程序集资源中的服务定义
        /// </summary>
        /// <param name="assembly">The assembly name.</param>
        /// <param name="name">The manifest resource name.</param>
        /// <exception cref="FileNotFoundException">The assembly or the resource does not exist.</exception>
        public static ServiceElement Get(string assembly, string name) {
            if(assembly == null) {
                throw new ArgumentNullException("assembly");
            }
            if(name == null) {
                throw new ArgumentNullException("name");
            }

            return ResourceServiceManager.Get(name + ", " + assembly);
        }

        /// <summary>
        /// 取得文件中的服务定义
        /// </summary>
        /// <param name="filePath">The physical path of the definition file.</param>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        public static ServiceElement Get(string filePath) {
            if(filePath == null) {
                throw new ArgumentNullException("filePath");
            }

            return FileServiceManager.Get(filePath);
        }

        private static ServiceElement LoadFile(string filePath) {
            if(!File.Exists(filePath)) {
                throw new FileNotFoundException(null, filePath);
            }

            return XmlBeanManager.Load<ServiceElement>(filePath);
        }

        /// <summary>
        /// The key is "name, assembly"; the resource name itself may hold commas, the assembly
        /// name follows the last one.
        /// </summary>
        private static ServiceElement LoadResource(string key) {
            int index = key.LastIndexOf(", ", StringComparison.Ordinal);
            string name = key.Substring(0, index);
            Assembly assembly = Assembly.Load(key.Substring(index + 2));
            using(Stream stream = assembly.GetManifestResourceStream(name)) {
                if(stream == null) {
                    throw new FileNotFoundException(null, key);
                }

                return XmlBeanManager.Load<ServiceElement>(stream);
            }
        }
    }
}

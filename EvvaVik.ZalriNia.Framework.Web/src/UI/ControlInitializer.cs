/*
 * Applies property values from web configuration to server controls and pages, and reads single
 * configured values. Both methods find the type in the target's inheritance chain that carries
 * ControlInitializerTargetAttribute. They then look up that type's control element in
 * WebManager.Configuration and expand each configured value through the default web configuration
 * variable resolver.
 */
namespace EvvaVik.ZalriNia.Framework.Web.UI {

    using System;
    using EvvaVik.ZalriNia.Framework;
    using EvvaVik.ZalriNia.Framework.Reflection;
    using EvvaVik.ZalriNia.Framework.Text;
    using WebConfiguration = EvvaVik.ZalriNia.Framework.Web.Configuration;
    using WebProperties = EvvaVik.ZalriNia.Framework.Web.Properties;

    /// <summary>
    /// ASP.NET サーバーコントロールオブジェクトの初期化を支援するクラスです。
    /// </summary>
    public class ControlInitializer {

        /// <summary>
        /// 指定したオブジェクトプロパティの初期値をコンフィグレーションファイルに基づいて設定します。
        /// </summary>
        /// <param name="target">サーバーコントロールのオブジェクトを渡します。</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="target"/> が <c>null</c> の場合発生。
        /// </exception>
        /// <exception cref="ArgumentException">
        /// ControlInitializerTargetAttribute が付加された型が継承階層に見つからない場合発生。
        /// </exception>
        public static void ApplyProperties(object target) {
            if (target == null) {
                throw new ArgumentNullException("target");
            }
            // The configuration key is the attributed type found in the hierarchy. Without one,
            // the target cannot be configured, so the call throws.
            Type searchType = TypeFinder.FindInheritType(target.GetType(), typeof(ControlInitializerTargetAttribute));
            if (searchType == null) {
                throw new ArgumentException(Utility.Format(WebProperties.Resources.Argument_ControlInitializer_AttributeNotFound, target.GetType().FullName), "target");
            }

            WebConfiguration.ControlElement element = WebManager.Configuration.Controls[searchType];
            // Having no configuration for the type is not an error; nothing is set.
            if (element == null) {
                return;
            }

            foreach (WebConfiguration.PropertyElement property in element.ControlProperties) {
                VariableString variableString = property.Value;
                // Each configured property is assigned by name through MemberBinder. A property
                // listed without a value is set to an empty string.
                MemberBinder.SetValue(target, property.Name, (variableString != null) ? variableString.Expand(WebConfiguration.WebConfigurationVariableResolver.Default) : string.Empty);
            }
        }

        /// <summary>
        /// コンフィグレーションから、指定型に属しているプロパティ名称が合致する値を取得します。
        /// </summary>
        /// <param name="type">制御対象のプロパティ探索に使用するクラス型情報。</param>
        /// <param name="name">プロパティ名称。</param>
        /// <returns>コンフィグレーションを参照した結果。クラス型とプロパティによりヒットしない場合は <c>null</c> を返却する。</returns>
        internal static string GetPropertyValue(Type type, string name) {
            // Unlike ApplyProperties, a missing attributed type returns null here instead of
            // throwing.
            Type searchType = TypeFinder.FindInheritType(type, typeof(ControlInitializerTargetAttribute));
            if (searchType == null) {
                return null;
            }

            WebConfiguration.ControlElement element = WebManager.Configuration.Controls[searchType];
            if (element == null) {
                return null;
            }

            WebConfiguration.PropertyElement property = element.ControlProperties[name];
            if (property == null) {
                return null;
            }

            VariableString variableString = property.Value;
            // A configured property with no value yields an empty string, which callers can tell
            // apart from the null returned for an unconfigured property.
            return (variableString != null) ? variableString.Expand(WebConfiguration.WebConfigurationVariableResolver.Default) : string.Empty;
        }
    }
}

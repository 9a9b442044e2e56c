using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
  /// <summary>
  /// 提供Cookie参数类。
  /// </summary>
  /// <remarks>
  /// 验证从浏览器的值。Cookie参数可用于验证客户端会话和用户身份验证机制。
  /// <para>有关更多信息，请参阅<see cref="System.Web.UI.WebControls.CookieParameter"/>。</para>
  /// </remarks>
  [WebDescription("Description_CookieParameter")]
  [ControlInitializerTarget()]
  public class CookieParameter : System.Web.UI.WebControls.CookieParameter {
    /// <summary>
    /// 初始化<see cref="CookieParameter"/>的新实例。
    /// </summary>
    public CookieParameter() {
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 初始化<see cref="CookieParameter"/>的新实例。
    /// </summary>
    /// <param name="name">参数名。</param>
    /// <param name="cookieName">Cookie名。</param>
    public CookieParameter(string name,string cookieName) : base(name,cookieName) {
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 初始化<see cref="CookieParameter"/>的新实例。
    /// </summary>
    /// <param name="name">参数名。</param>
    /// <param name="type">.Net数据类型。</param>
    /// <param name="cookieName">Cookie名。</param>
    public CookieParameter(string name,TypeCode type,string cookieName) : base(name,type,cookieName) {
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 初始化<see cref="CookieParameter"/>的新实例。
    /// </summary>
    /// <param name="original">原始实例。</param>
    public CookieParameter(CookieParameter original) : base(original) {
      // This type adds no state of its own, so copying relies entirely on the base constructor.
      // Only the initializer is applied here.
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 复制该参数创建一个新对象。
    /// </summary>
    /// <returns>一个新的<see cref="CookieParameter"/>类的新实例。</returns>
    protected override Parameter Clone() {
      // Overridden so a clone keeps this derived type instead of the base CookieParameter, and
      // runs the initializer again.
      return new CookieParameter(this);
    }
  }
}

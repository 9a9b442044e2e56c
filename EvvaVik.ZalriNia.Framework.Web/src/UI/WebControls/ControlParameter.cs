/*
 * Extends the platform control parameter with value processing applied after the control's value
 * is read. When bound to a CommonDbDataSource whose UpdateParameterValue is false, Evaluate
 * returns the value under ParameterValueKey in view state instead of reading the control.
 * Otherwise it reads the control value. It can turn false into null, trim strings at either end,
 * and escape the result for a LIKE pattern through the data source's connection. The extra
 * settings live in view state, and the copy constructor used by Clone carries them over.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
  /// <summary>
  /// 提供数据控件绑定传递的值类。
  /// </summary>
  /// <remarks>
  /// 在<b>Source</b>属性设置为<see cref="DataSourceControl"/>或在<b>SelectMethod</b>属性设置为<see cref="Type"/>的数据源视图控件时，使用<see cref="ControlParameter"/>对象作为参数绑定的值。在运行时，从指定的<b>ControlID</b>控件的指定属性中获取绑定的值。
  /// <para>如果没有显式将<b>ControlID</b>属性设置为 <b>""</b>，则认为当前自动使用的控件。如果为<b>""</b>，属性必须设置。可以设置<b>PropertyName</b>属性来指定要使用的属性。如果指定控件没有指定属性，返回绑定的值。</para>
  /// <para><see cref="ControlParameter"/>对象的<b>Name</b>属性决定被绑定传递的值的参数键。如果没有指定<b>Name</b>的属性，则为控件ID的<b>PropertyName</b>属性的值。</para>
  /// </remarks>
  [WebDescriptionAttribute("Description_ControlParameter")]
  [ControlInitializerTarget()]
  public class ControlParameter : System.Web.UI.WebControls.ControlParameter {
    private const string ConnectionNameKey="ConnectionName";
    private const string EscapeLikeKey="EscapeLike";
    private const string ConvertFalseToNullKey="ConvertFalseToNull";
    private const string TrimStartKey="TrimStart";
    private const string TrimEndKey="TrimEnd";
    /// <summary>
    /// Evaluate reads this view state slot when the data source does not ask for a fresh value.
    /// </summary>
    private const string ParameterValueKey="ParameterValue";

    /// <summary>
    /// 初始化<see cref="ControlParameter"/>的新实例。
    /// </summary>
    public ControlParameter() {
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 初始化<see cref="ControlParameter"/>的新实例。
    /// </summary>
    /// <param name="name">名称。</param>
    /// <param name="controlID">控件ID<b>可选</b>。</param>
    public ControlParameter(string name,string controlID) : base(name,controlID) {
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 初始化<see cref="ControlParameter"/>的新实例。
    /// </summary>
    /// <param name="name">名称。</param>
    /// <param name="controlID">控件ID<b>可选</b>。</param>
    /// <param name="propertyName">控件的属性名<b>可选</b>。</param>
    public ControlParameter(string name,string controlID,string propertyName) : base(name,controlID,propertyName) {
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 初始化<see cref="ControlParameter"/>的新实例。
    /// </summary>
    /// <param name="name">名称。</param>
    /// <param name="type">.Net数据类型。</param>
    /// <param name="controlID">控件ID<b>可选</b>。</param>
    /// <param name="propertyName">控件的属性名<b>可选</b>。</param>
    public ControlParameter(string name,TypeCode type,string controlID,string propertyName) : base(name,type,controlID,propertyName) {
      ControlInitializer.ApplyProperties(this);
    }

    /// <summary>
    /// 初始化<see cref="ControlParameter"/>的新实例。
    /// </summary>
    /// <param name="original">原始实例。</param>
    /// <exception cref="ArgumentNullException"><b>original</b>没有设置。</exception>
    public ControlParameter(ControlParameter original) : base(original) {
      if(original==null) {
        throw new ArgumentNullException("original");
      }

      // Initializer defaults are applied first, so the original's copied settings below replace
      // them.
      ControlInitializer.ApplyProperties(this);

      ConnectionName=original.ConnectionName;
      EscapeLike=original.EscapeLike;
      ConvertFalseToNull=original.ConvertFalseToNull;
      TrimStart=original.TrimStart;
      TrimEnd=original.TrimEnd;
    }

    /// <summary>
    /// 获取或设置连接字符串的名称。
    /// </summary>
    [WebCategory("Data")]
    [WebDescription("Description_ConnectionName")]
    [DefaultValue("")]
    [Themeable(false)]
    public string ConnectionName {
      get {
        return (string)(ViewState[ConnectionNameKey]??string.Empty);
      }
      set {
        ViewState[ConnectionNameKey]=value;
      }
    }

    /// <summary>
    /// 获取或设置转换为一个Like操作的值。
    /// </summary>
    [WebDescription("Description_ControlParameter_EscapeLike")]
    [WebCategory("Data")]
    [DefaultValue(false)]
    [Themeable(false)]
    public bool EscapeLike {
      get {
        return (bool)(ViewState[EscapeLikeKey]??false);
      }
      set {
        ViewState[EscapeLikeKey]=value;
      }
    }

    /// <summary>
    /// 获取或设置将<b>false</b>值转换为<b>null</b>值。
    /// </summary>
    [DefaultValue(false)]
    [WebDescription("Description_ControlParameter_ConvertFalseToNull")]
    [Themeable(false)]
    [WebCategory("Data")]
    public bool ConvertFalseToNull {
      get {
        return (bool)(ViewState[ConvertFalseToNullKey]??false);
      }
      set {
        ViewState[ConvertFalseToNullKey]=value;
      }
    }

    /// <summary>
    /// 获取或设置去除值的开头空格。
    /// </summary>
    [WebDescription("Description_ControlParameter_TrimStart")]
    [WebCategory("Data")]
    [DefaultValue(false)]
    [Themeable(false)]
    public bool TrimStart {
      get {
        return (bool)(ViewState[TrimStartKey]??false);
      }
      set {
        ViewState[TrimStartKey]=value;
      }
    }

    /// <summary>
    /// 获取或设置去除值的结尾空格。
    /// </summary>
    [DefaultValue(false)]
    [WebDescription("Description_ControlParameter_TrimEnd")]
    [Themeable(false)]
    [WebCategory("Data")]
    public bool TrimEnd {
      get {
        return (bool)(ViewState[TrimEndKey]??false);
      }
      set {
        ViewState[TrimEndKey]=value;
      }
    }

    /// <summary>
    /// 创建该参数对象的一个副本。
    /// </summary>
    /// <returns>一个<see cref="ControlParameter"/>类的新对象。</returns>
    protected override Parameter Clone() {
      return new ControlParameter(this);
    }

    /// <summary>
    /// 重载计算绑定用于参数的值。
    /// </summary>
    protected override object Evaluate(HttpContext context,Control control) {
      CommonDbDataSource cdds=control as CommonDbDataSource;
      // The stored value is returned as it is, without the false-to-null, trimming or escaping
      // steps below.
      if(cdds!=null&&!cdds.UpdateParameterValue) {
        return ViewState[ParameterValueKey];
      }

      object value=base.Evaluate(context,control);
      // Null and DBNull skip all further processing.
      if(value==null||value==System.DBNull.Value) {
        return value;
      }

      // Booleans return before trimming or escaping; only false is affected, and only with
      // ConvertFalseToNull on.
      if(value is bool) {
        if(ConvertFalseToNull&&(bool)value==false) {
          return null;
        }
        return value;
      }

      bool trimStart=TrimStart;
      bool trimEnd=TrimEnd;
      bool escapeLike=EscapeLike;
      // With no string options on, the control value is returned unchanged, whatever its type.
      if(!trimStart&&!trimEnd&&!escapeLike) {
        return value;
      }

      string strValue=value as string;
      // A value that is not a string is returned unchanged unless EscapeLike is on; then its
      // ToString text is used. An empty string is also returned unchanged.
      if(strValue==null&&(!escapeLike||(strValue=value.ToString())==null)||strValue.Length==0) {
        return value;
      }

      // Trimming happens before escaping. For example "  ab%" with TrimStart gives "ab%", and that
      // text is what gets escaped.
      if(trimStart) {
        strValue=strValue.TrimStart();
      }
      if(trimEnd) {
        strValue=strValue.TrimEnd();
      }
      // Trim-only settings return the trimmed string and never touch the connection.
      if(!escapeLike) {
        return strValue;
      }

      return EscapeLikeValue(control,strValue);
    }

    /// <seealso cref="ControlParameter.Evaluate(HttpContext,Control)"/>
    static string EscapeLikeValue(Control control,string value) {
      // Escaping uses the escape rules of the data source's connection. Under any other control
      // the trimmed text is returned without escaping.
      CommonDbDataSource cdds=control as CommonDbDataSource;
      if(cdds==null) {
        return value;
      }

      return (string)cdds.FindConnection().Utility.EscapeLike(value);
    }
  }
}

/*
 * Saves and restores one member marked with ViewStateMemberAttribute as a Pair of an IndexedString
 * holding the member name and the member's value.
 */
using System.Reflection;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Web.UI;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using System.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.Process
{
    /// <summary>
    /// 表示视图状态成员信息。
    /// </summary>
    /// <remarks>
    /// 该成员：只读或可读写；可能是静态的，也可能是实例的，可能是无状态的，也可能是可具有状态的。
    /// </remarks>
    internal class ViewStateMemberInfo : AttributeMemberInfo<ViewStateMemberAttribute>
    {
        #region 构造方法
        /// <summary>
        /// 初始化<see cref="ViewStateMemberInfo"/>类的一个新实例。
        /// </summary>
        /// <param name="memberInfo">包含视图状态成员的元数据。</param>
        internal ViewStateMemberInfo(MemberInfo memberInfo)
            : base(memberInfo)
        {

        }
        #endregion

        #region 方法
        /// <summary>
        /// Reads through the same accessor that RestoreMemberState writes to.
        /// </summary>
        internal object GetMemberState(object obj)
        {
            return new Pair(new IndexedString(this.MemberInfo.Name),
                this.MemberValueAccessor.GetValue(obj));
        }

        internal void RestoreMemberState(object obj, object state)
        {
            Pair pair = state as Pair;
            if (pair != null)
            {
                IndexedString indexedString = pair.First as IndexedString;
                // The stored name must match this member's name exactly; a non-Pair state, a first
                // item that is not an IndexedString, or a different name all end in a
                // TargetException, so a state saved for another member is rejected rather than
                // assigned.
                if (indexedString != null && indexedString.Value == this.MemberInfo.Name)
                {
                    this.MemberValueAccessor.SetValue(obj, pair.Second);
                    return;
                }
            }
            throw new TargetException(Resources.Target_ViewStateMemberInfo_InvalidState);
        }
        #endregion
    }
}

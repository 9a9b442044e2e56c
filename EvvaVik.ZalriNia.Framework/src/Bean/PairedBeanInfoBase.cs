/*
 * Converts whole objects between a target type and an other type, or copies them into existing
 * objects, by handing each member to a list of paired member descriptors. Convert methods create a
 * new destination instance, while Copy methods fill a destination the caller supplies. Every entry
 * point checks the runtime types of its objects before any member is touched. Members are
 * processed in list order, and the list is held read-only.
 */
using System;
using System.Collections.Generic;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Bean
{
	/// <summary>
	/// 把计兵害name
	/// </summary>
	public abstract class PairedBeanInfoBase<T> where T : PairedMemberInfoBase
	{
		#region ヘ计
		private readonly Type targetType;
		private readonly Type otherType;
		/// <summary>
		/// The given list is kept if already read-only, otherwise wrapped in a ReadOnlyCollection,
		/// so MemberInfos cannot add or remove descriptors; the wrapper still reflects later
		/// changes made to the original list.
		/// </summary>
		private readonly IList<T> memberInfos;

		internal PairedBeanInfoBase(Type targetType, Type otherType, IList<T> memberInfos)
		{
			if (targetType == null) throw new ArgumentNullException("targetType");
			if (otherType == null) throw new ArgumentNullException("otherType");
			if (memberInfos == null) throw new ArgumentNullException("memberInfos");

			this.targetType = targetType;
			this.otherType = otherType;

			// ノ唉Xぃ i
			this.memberInfos = memberInfos.IsReadOnly ? memberInfos : new System.Collections.ObjectModel.ReadOnlyCollection<T>(memberInfos);
		}
		#endregion

		#region ノ
		/// <summary>
		/// 眔DtB[欷家
		/// </summary>
		public virtual Type TargetType
		{
			get
			{
				return targetType;
			}
		}

		/// <summary>
		/// 眔onㄇX欷家
		/// </summary>
		public virtual Type OtherType
		{
			get
			{
				return otherType;
			}
		}

		/// <summary>
		/// 眔 MemberInfo dX
		/// </summary>
		public virtual IList<T> MemberInfos
		{
			get
			{
				return memberInfos;
			}
		}
		#endregion

		#region /i
		/// <summary>
		/// ㄑd欷庖锣]eㄏノㄑX⊿欷焊
		/// </summary>
		public virtual object ConvertFromOther(object otherBean)
		{
			// A null source gives null before any type check; a source of the wrong type is
			// rejected rather than partly converted.
			if (otherBean == null) return null;
			if (!OtherType.IsInstanceOfType(otherBean))
			{
				throw new ArgumentException(Utility.Format(Properties.Resources.Argument_PairedBeanInfo_InvalidOtherType, OtherType.FullName), "otherBean");
			}

			// The new target comes from InstanceCreator, and each descriptor then sets its own
			// target member from the source.
			object result = InstanceCreator.Invoke<object>(TargetType);
			foreach (T info in MemberInfos)
			{
				info.SetValueFromOther(otherBean, result);
			}
			return result;
		}

		/// <summary>
		/// ㄑDtB[欷庖锣]eㄏノㄑd欷焊
		/// </summary>
		public virtual object ConvertToOther(object targetBean)
		{
			// Same flow in the opposite direction, producing a new instance of OtherType.
			if (targetBean == null) return null;
			if (!TargetType.IsInstanceOfType(targetBean))
			{
				throw new ArgumentException(Utility.Format(Properties.Resources.Argument_PairedBeanInfo_InvalidTargetType, TargetType.FullName), "targetBean");
			}

			object result = InstanceCreator.Invoke<object>(OtherType);
			foreach (T info in MemberInfos)
			{
				info.SetValueToOther(targetBean, result);
			}
			return result;
		}

		/// <summary>
		/// ㄑd欷榨㏑h家
		/// </summary>
		public virtual void CopyFromOther(object sourceOtherBean, object destinationTargetBean)
		{
			// The destination is required, but a null source is a no-op that leaves the
			// destination untouched.
			if (destinationTargetBean == null) throw new ArgumentNullException("destinationTargetBean");
			if (sourceOtherBean == null) return;

			if (!OtherType.IsInstanceOfType(sourceOtherBean))
			{
				throw new ArgumentException(Utility.Format(Properties.Resources.Argument_PairedBeanInfo_InvalidOtherType, OtherType.FullName), "sourceOtherBean");
			}
			if (!TargetType.IsInstanceOfType(destinationTargetBean))
			{
				throw new ArgumentException(Utility.Format(Properties.Resources.Argument_PairedBeanInfo_InvalidTargetType, TargetType.FullName), "destinationTargetBean");
			}

			// Only listed members are overwritten; other members of the destination keep their
			// values.
			foreach (T info in MemberInfos)
			{
				info.SetValueFromOther(sourceOtherBean, destinationTargetBean);
			}
		}

		/// <summary>
		/// ㄑDtB[欷榨㏑hd欷
		/// </summary>
		public virtual void CopyToOther(object sourceTargetBean, object destinationOtherBean)
		{
			// Mirror of CopyFromOther: required destination, null source is a no-op, then both
			// types are checked.
			if (destinationOtherBean == null) throw new ArgumentNullException("destinationOtherBean");
			if (sourceTargetBean == null) return;

			if (!TargetType.IsInstanceOfType(sourceTargetBean))
			{
				throw new ArgumentException(Utility.Format(Properties.Resources.Argument_PairedBeanInfo_InvalidTargetType, TargetType.FullName), "sourceTargetBean");
			}
			if (!OtherType.IsInstanceOfType(destinationOtherBean))
			{
				throw new ArgumentException(Utility.Format(Properties.Resources.Argument_PairedBeanInfo_InvalidOtherType, OtherType.FullName), "destinationOtherBean");
			}

			foreach (T info in MemberInfos)
			{
				info.SetValueToOther(sourceTargetBean, destinationOtherBean);
			}
		}
		#endregion
	}
}

/*
 * Attaches or detaches a delegate on an object's event, found by name through reflection, so
 * callers can subscribe to events they know only as strings. Both methods check their arguments
 * the same way and look the event up on the runtime type of the target. When the event is missing
 * or the delegate type does not fit, they return false instead of throwing.
 */
using System;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
	/// <summary>
	/// 事件访问器。
	/// </summary>
	public static class EventAccessor
	{
		/// <summary>
		/// Only instance events are searched, public or not, so a static event is never found.
		/// </summary>
		private const BindingFlags FindEventBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// 用指定类型注册目标对象的事件处理程序。
		/// </summary>
		/// <param name="target">要对其添加事件处理程序的目标对象（源）。</param>
		/// <param name="name">事件的名称。</param>
		/// <param name="handler">要添加的事件处理程序。</param>
		/// <returns>如果成功订阅事件，则为 true；否则为 false。</returns>
		public static bool AddEventHandler(object target, string name, Delegate handler)
		{
			if(target == null)
			{
				throw new ArgumentNullException("target");
			}

			if(name == null)
			{
				throw new ArgumentNullException("name");
			}
			if(name.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyName, "name");
			}

			if(handler == null)
			{
				throw new ArgumentNullException("handler");
			}

			EventInfo eventInfo = target.GetType().GetEvent(name, FindEventBindingFlags);
			if(eventInfo == null)
			{
				return false;
			}

			// The handler's runtime delegate type must be assignable to the event's handler type.
			// For example, passing an EventHandler to an event typed EventHandler<T> returns false
			// instead of failing inside the accessor call.
			if(!eventInfo.EventHandlerType.IsAssignableFrom(handler.GetType()))
			{
				return false;
			}

			// GetAddMethod(true) also returns a non-public add accessor. An exception thrown
			// inside the accessor comes back wrapped in TargetInvocationException.
			eventInfo.GetAddMethod(true).Invoke(target, new object[] { handler });

			return true;
		}

		/// <summary>
		/// 删除目标对象类型的委托。
		/// </summary>
		/// <param name="target">要对其删除事件处理程序的目标对象（源）。</param>
		/// <param name="name">事件的名称。</param>
		/// <param name="handler">要删除的事件处理程序。</param>
		/// <returns>如果成功删除事件，则为 true；否则为 false。</returns>
		public static bool RemoveEventHandler(object target, string name, Delegate handler)
		{
			if(target == null)
			{
				throw new ArgumentNullException("target");
			}

			if(name == null)
			{
				throw new ArgumentNullException("name");
			}
			if(name.Length == 0)
			{
				throw new ArgumentException(Resources.Argument_EmptyName, "name");
			}

			if(handler == null)
			{
				throw new ArgumentNullException("handler");
			}

			EventInfo eventInfo = target.GetType().GetEvent(name, FindEventBindingFlags);
			if(eventInfo == null)
			{
				return false;
			}

			if(!eventInfo.EventHandlerType.IsAssignableFrom(handler.GetType()))
			{
				return false;
			}

			// Uses the same lookup and type check as adding, so a handler that was never attached
			// still gets through to the remove accessor.
			eventInfo.GetRemoveMethod(true).Invoke(target, new object[] { handler });

			return true;
		}
	}
}

/*
 * Looks up a shared trace listener by name from the sharedListeners part of the system.diagnostics
 * configuration, using reflection over non-public types in the assembly that defines TraceSource.
 * The nested accessor resolves the needed property getters and method once at type initialization
 * and keeps them. Each lookup then invokes the SharedListeners getter, the collection's string
 * indexer and the element's GetRuntimeObject, in that order.
 */
using System;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
	using Reflection = System.Reflection;

	public static class DiagnosticsUtility
	{
		public static TraceListener GetSharedListener(string name)
		{
			return SharedListenerAccessor.Get(name);
		}

		private sealed class SharedListenerAccessor
		{
			/// <summary>
			/// Null when any of the three types or the two properties cannot be resolved on the
			/// running framework; Get then returns null for every name.
			/// </summary>
			private static readonly SharedListenerAccessor DefaultInstance = Create();

			private readonly Reflection.MethodInfo diagnosticsConfigurationSharedListenersGetterMethodInfo;
			private readonly Reflection.MethodInfo listenerElementsCollectionItemGetterMethodInfo;
			private readonly Reflection.MethodInfo listenerElementGetRuntimeObjectMethodInfo;

			private SharedListenerAccessor(Reflection.MethodInfo diagnosticsConfigurationSharedListenersGetterMethodInfo, Reflection.MethodInfo listenerElementsCollectionItemGetterMethodInfo, Reflection.MethodInfo listenerElementGetRuntimeObjectMethodInfo)
			{
				this.diagnosticsConfigurationSharedListenersGetterMethodInfo = diagnosticsConfigurationSharedListenersGetterMethodInfo;
				this.listenerElementsCollectionItemGetterMethodInfo = listenerElementsCollectionItemGetterMethodInfo;
				this.listenerElementGetRuntimeObjectMethodInfo = listenerElementGetRuntimeObjectMethodInfo;
			}

			internal static TraceListener Get(string name)
			{
				if (DefaultInstance == null)
				{
					return null;
				}

				return DefaultInstance.GetImpl(name);
			}

			private static SharedListenerAccessor Create()
			{
				Type diagnosticsConfigurationType = TypeFinder.GetType(typeof(TraceSource).Assembly, "System.Diagnostics.DiagnosticsConfiguration", false);

				if (diagnosticsConfigurationType == null)
				{
					return null;
				}

				Type listenerElementsCollectionType = TypeFinder.GetType(typeof(TraceSource).Assembly, "System.Diagnostics.ListenerElementsCollection", false);

				if (listenerElementsCollectionType == null)
				{
					return null;
				}

				Type listenerElementType = TypeFinder.GetType(typeof(TraceSource).Assembly, "System.Diagnostics.ListenerElement", false);

				if (listenerElementType == null)
				{
					return null;
				}

				// The lookup demands an exact shape: a static property, public or not, returning
				// ListenerElementsCollection and taking no index parameters.
				Reflection.PropertyInfo sharedListenersProperty = diagnosticsConfigurationType.GetProperty("SharedListeners", Reflection.BindingFlags.Static | Reflection.BindingFlags.Public | Reflection.BindingFlags.NonPublic, null, listenerElementsCollectionType, Type.EmptyTypes, null);

				if (sharedListenersProperty == null || !sharedListenersProperty.CanRead)
				{
					return null;
				}

				// Item is the name C# gives to indexers, so this finds the collection's
				// string-keyed indexer returning ListenerElement.
				Reflection.PropertyInfo itemProperty = listenerElementsCollectionType.GetProperty("Item", Reflection.BindingFlags.Instance | Reflection.BindingFlags.Public | Reflection.BindingFlags.NonPublic, null, listenerElementType, new[] { typeof(string) }, null);

				if (itemProperty == null || !itemProperty.CanRead)
				{
					return null;
				}

				Reflection.MethodInfo getRuntimeObjectMethod = listenerElementType.GetMethod("GetRuntimeObject", Reflection.BindingFlags.Instance | Reflection.BindingFlags.Public | Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);

				return new SharedListenerAccessor(sharedListenersProperty.GetMethod, itemProperty.GetMethod, getRuntimeObjectMethod);
			}

			private TraceListener GetImpl(string name)
			{
				object listenerElementsCollection = diagnosticsConfigurationSharedListenersGetterMethodInfo.Invoke(null, null);

				if (listenerElementsCollection == null)
				{
					return null;
				}

				// MethodInfo.Invoke wraps any exception thrown by the indexer in
				// TargetInvocationException, which GetImpl does not catch.
				object listenerElement = listenerElementsCollectionItemGetterMethodInfo.Invoke(listenerElementsCollection, new object[] { name });

				if (listenerElement == null)
				{
					return null;
				}

				// The as cast yields null when the runtime object is not a TraceListener, so
				// callers see null both for a missing entry and for one of another type.
				return listenerElementGetRuntimeObjectMethodInfo.Invoke(listenerElement, null) as TraceListener;
			}
		}
	}
}

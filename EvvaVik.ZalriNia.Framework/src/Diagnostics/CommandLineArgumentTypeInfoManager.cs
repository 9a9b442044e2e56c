/*
 * Caches one CommandLineArgumentTypeInfo per Type in a static ObjectCacheManager, building each
 * one through its constructor on first request; Get rejects a null type before the lookup.
 */
namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
	using System;

	using EvvaVik.ZalriNia.Framework.ComponentModel;

	/// <summary>
	/// Command line argument type information manager.
	/// </summary>
	internal class CommandLineArgumentTypeInfoManager
	{
		private static readonly ObjectCacheManager<Type, CommandLineArgumentTypeInfo> CacheManager = new ObjectCacheManager<Type, CommandLineArgumentTypeInfo>(typeof(CommandLineArgumentTypeInfoManager).FullName, key => new CommandLineArgumentTypeInfo(key));

		internal static CommandLineArgumentTypeInfo Get(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			return CacheManager.Get(type);
		}
	}
}

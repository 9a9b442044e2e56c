/*
 * Holds the full strong name of the System.Design assembly as a constant.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Web
{
	internal static class AssemblyRef
	{
		internal const string SystemDesign = "System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
	}
}

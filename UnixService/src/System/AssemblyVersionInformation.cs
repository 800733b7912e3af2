/*
 * Holds the assembly's name, version and title strings as compile-time constants, and passes four
 * of them to InternalsVisibleTo attributes so those named assemblies can use this assembly's
 * internal members.
 */
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo(AssemblyVersionInformation.InternalsVisibleTo)]
[assembly: InternalsVisibleTo(AssemblyVersionInformation.InternalsVisibleTo_1)]
[assembly: InternalsVisibleTo(AssemblyVersionInformation.InternalsVisibleTo_2)]
[assembly: InternalsVisibleTo(AssemblyVersionInformation.InternalsVisibleTo_3)]

// ReSharper disable CheckNamespace
namespace System
{
	static class AssemblyVersionInformation
	{
		/// <summary>
		/// Being const, each value is copied into any friend assembly that reads it when that
		/// assembly is compiled, so a change reaches it only after a rebuild.
		/// </summary>
		internal const string InternalsVisibleTo = "UnitTests";
		internal const string InternalsVisibleTo_1 = "UnitTests.Mono";
		internal const string InternalsVisibleTo_2 = "UnitTests.Windows";
		internal const string InternalsVisibleTo_3 = "AlveNix";
		internal const string AssemblyProduct = "UnixService";
		internal const string AssemblyCompany = "AlveNix";
		internal const string AssemblyCopyright = "AlveNix &#x00A9; 2008";
		internal const string AssemblyVersion = "4.4.10748.10748";
		internal const string AssemblyFileVersion = "4.4.10748.10748";
		internal const string AssemblyTitle = "AlveNix UnixService";
	}
}

/*
 * Sets the assembly's metadata attributes and gives the listed unit-test and product assemblies
 * access to its internal members.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

// Information about this assembly is defined by the following attributes. 

[assembly: AssemblyTitle("AlveNix LinuxAgent")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("AlveNix")]
[assembly: AssemblyProduct("LinuxAgent")]
[assembly: AssemblyCopyright("AlveNix &#x00A9; 2008")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// The assembly version has following format :
//
// Major.Minor.Build.Revision
//
[assembly: AssemblyVersion("4.4.10748.10748")]

[assembly: AssemblyFileVersion("4.4.10748.10748")]
[assembly: InternalsVisibleTo("UnitTests")]
[assembly: InternalsVisibleTo("UnitTests.Mono")]
[assembly: InternalsVisibleTo("UnitTests.Windows")]
[assembly: InternalsVisibleTo("AlveNix")]

namespace System
{
    /// <summary>
    /// Repeats the attribute values above as compile-time constants, so code can read the title,
    /// version and visibility names without reflection. Nothing links each constant to its
    /// attribute, so both must be edited together.
    /// </summary>
    internal static class AssemblyVersionInformation
    {
        /// <summary>
        /// The numbered suffixes name the four InternalsVisibleTo attributes in the order they are
        /// declared above.
        /// </summary>
        internal const string InternalsVisibleTo = "UnitTests";
        internal const string InternalsVisibleTo_1 = "UnitTests.Mono";
        internal const string InternalsVisibleTo_2 = "UnitTests.Windows";
        internal const string InternalsVisibleTo_3 = "AlveNix";
        internal const string AssemblyProduct = "LinuxAgent";
        internal const string AssemblyCompany = "AlveNix";
        internal const string AssemblyCopyright = "AlveNix &#x00A9; 2008";
        internal const string AssemblyVersion = "4.4.10748.10748";
        internal const string AssemblyFileVersion = "4.4.10748.10748";
        internal const string AssemblyTitle = "AlveNix LinuxAgent";
    }
}

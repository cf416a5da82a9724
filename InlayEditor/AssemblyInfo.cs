#region using directives

using System.Reflection;

#endregion

//
// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

[assembly:AssemblyTitle("InlayEditor")]
[assembly:AssemblyDescription("")]
[assembly:AssemblyConfiguration("")]
[assembly:AssemblyCompany("Example Media Corp.")]
[assembly:AssemblyProduct("InlayEditor")]
[assembly:AssemblyCopyright("")]
[assembly:AssemblyTrademark("")]
[assembly:AssemblyCulture("")]

#if !GSX_PRELOADLIB_BUILD
#if CLR
//
// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly:AssemblyVersion("1.0.0.0")]
#endif

#endif

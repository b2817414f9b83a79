// Stands in for the QL-111 package's ql-111ui.dll, which the wizard only reads for its product version
// (FileVersionInfo.ProductVersion in QL111/Installer.cs DriverDisplayVersion): the compiler writes these
// attributes into the DLL's version resource.
using System.Reflection;

[assembly: AssemblyTitle("ql-111ui")]
[assembly: AssemblyProduct("QL-111")]
[assembly: AssemblyVersion("1.3.0.0")]
[assembly: AssemblyFileVersion("1.3.0.0")]
[assembly: AssemblyInformationalVersion("1.3.0")]

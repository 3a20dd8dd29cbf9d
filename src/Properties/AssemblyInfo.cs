using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("Uninstaller")]
[assembly: InternalsVisibleTo("Uninstaller.Tests")]

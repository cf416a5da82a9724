using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

[assembly: AssemblyTitle("X_MovieEditorComponents")]
[assembly: AssemblyProduct("X_MovieEditorComponents")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("MovieEditorTest")]
[assembly: InternalsVisibleTo("Braveren.MovieEditor.Test")]

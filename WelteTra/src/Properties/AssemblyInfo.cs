using System.Reflection;
using System.Windows;

// Default styles of the custom controls are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// The program's version (the about box, the shell and the update check read it from here).
[assembly: AssemblyVersion("1.0.0")]

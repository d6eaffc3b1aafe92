using System.Windows;

// Generic.xaml holds the theme style of CustomControl1.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

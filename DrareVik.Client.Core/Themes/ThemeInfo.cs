using System.Windows;

// The default styles of this assembly's custom controls (ManuTabItem, SubManuTabItem, CustomToggleButton, MyMenu) are
// in Themes/Generic.xaml, the place WPF looks them up.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

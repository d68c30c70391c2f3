// The WPF namespaces the app's code-behind and view models use without naming them (MenuBar, MainWindowViewModel).
global using System.Windows;
global using System.Windows.Controls;
global using System.Windows.Input;
global using System.Windows.Media;

/*
 * Lists a selected folder's shell file details, each prefixed with its title, next to a folder
 * tree bound to the view model from the service locator.
 */
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Module.Media.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DrareVik.Client.Module.Media.Views
{
    public partial class LocalMediaPage : UserControl
    {
        private Window window;

        public LocalMediaPage()
        {
            InitializeComponent();
            DataContext = ServiceLocator.GetService<LocalMediaPageViewModel>();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => window = Window.GetWindow(this);

        private void _folderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Any selection that is not a FolderTreeItem, including null, returns early and leaves
            // the current list shown.
            if (_folderTree.SelectedItem is not FolderTreeItem folder) return;
            var fileinfos = Shell32LibHandler.GetFileInfo(folder.Path);
            var titles = Shell32LibHandler.FileInfoTitle();
            // Each title is matched to the entry at the same position, so titles must have at
            // least as many entries as fileinfos.
            for (var i = 0; i < fileinfos.Count; i++)
            {
                // Entries are overwritten in place, so the list given to _info holds the combined
                // title and value strings.
                fileinfos[i] = titles[i] + fileinfos[i];
            }
            _info.ItemsSource=fileinfos;
        }
    }
}

/*
 * Provides a modal file-picking window, owned by the main window and kept off the taskbar, whose
 * view model does the listing. The code here drags the window from MenuBar, passes folder-tree
 * selection changes to the view model, and closes with an accepted or cancelled result.
 */
using System.Windows;
using System.Windows.Input;
using DrareVik.Client.Controls.ViewModels;

namespace DrareVik.Client.Controls.Views
{
    /// <summary>
    /// FileListDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FileListDialog : Window
    {
        public FileListDialog()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.ShowInTaskbar = false;//决定是否在Windows任务栏创建程序按钮
            Loaded += (r, s) =>
            {
                MenuBar.MouseDown += (sender, e) =>
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        DragMove();
                    }
                };
            };
        }

        /// <summary>
        /// Hands the tree to the view model, which lists the files of the selected folder.
        /// </summary>
        private void FolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            (DataContext as FileListDialogViewModel)?.SelectedChangedCommand.Execute(_folderTree);
        }

        /// <summary>
        /// Closing without setting DialogResult makes the caller's ShowDialog return false.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Setting DialogResult to true marks the choice as accepted, so the caller's ShowDialog
        /// returns true.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
    }
}

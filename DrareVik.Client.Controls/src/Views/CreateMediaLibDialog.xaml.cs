/*
 * Provides one modal WPF dialog that is reused to create a local media library, to edit one, and
 * to rename a file or folder on disk. Each static entry point builds a fresh dialog, relabels or
 * hides fields with strings looked up in the application's resources, shows the dialog, and then
 * reads the text boxes back. The OK handler sets DialogResult only when the name and path boxes
 * are not blank, so callers treat a true ShowDialog result as checked input. Renames go through
 * FileInfo or DirectoryInfo MoveTo, and Edit reloads the parent tree node after a successful
 * rename.
 */
using DrareVik.Client.Database.Entity;
using System;
using DrareVik.Client.Core;
using System.Windows;
using System.Windows.Input;
using DrareVik.Client.Core.BindableObject;
using System.IO;
using System.Windows.Controls;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Controls.ViewModels;

namespace DrareVik.Client.Controls.Views
{
    /// <summary>
    /// CreateMediaLibDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CreateMediaLibDialog : Window
    {
        /// <summary>
        /// On cancel or close this returns null and sets flag to false. On OK it returns a new
        /// MediaLib filled from the name, path and description boxes and sets flag to true.
        /// </summary>
        public static MediaLib CreateMediaLibLocal(out bool flag)
        {
            CreateMediaLibDialog createDialog = new CreateMediaLibDialog();
            createDialog.Owner = Application.Current.MainWindow;
            if (createDialog.ShowDialog() != true)
            {
                flag = false;
                return null;
            }
            MediaLib mediaLib = new MediaLib();
            mediaLib.Name = createDialog.mediaLibName.Text;
            mediaLib.Path = createDialog.mediaLibPath.Text;
            mediaLib.Description = createDialog.mediaLibPoint.Text;
            flag = true;
            return mediaLib;
        }

        /// <summary>
        /// Fills the boxes from the given library. After OK it copies back only the fields whose
        /// text differs and returns true if any changed. Cancel leaves the library untouched and
        /// returns false. Name, Path and Description must not be null, since Equals is called on
        /// each of them.
        /// </summary>
        public static bool EditMediaLibLocal(ref MediaLib mediaLib)
        {
            CreateMediaLibDialog editDialog = new CreateMediaLibDialog();

            editDialog.TitleBox.Content = (Application.Current.FindResource("EditLocalMediaTx") as string);
            editDialog.mediaLibName.Text = mediaLib.Name;
            editDialog.mediaLibPath.Text = mediaLib.Path;
            editDialog.mediaLibPoint.Text = mediaLib.Description;

            editDialog.Owner = Application.Current.MainWindow;
            if (editDialog.ShowDialog() != true)
            {
                return false;
            }
            bool changed = false;
            if (!mediaLib.Name.Equals(editDialog.mediaLibName.Text))
            {
                mediaLib.Name = editDialog.mediaLibName.Text;
                changed = true;
            }
            if (!mediaLib.Path.Equals(editDialog.mediaLibPath.Text))
            {
                mediaLib.Path = editDialog.mediaLibPath.Text;
                changed = true;
            }
            if (!mediaLib.Description.Equals(editDialog.mediaLibPoint.Text))
            {
                mediaLib.Description = editDialog.mediaLibPoint.Text;
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Only the folder name can be edited here: the path box and description are disabled or
        /// hidden, and the folder picker is collapsed. The method returns false on cancel, on an
        /// unchanged name, or when the move fails.
        /// </summary>
        public static bool EditDirectory(ref FolderTreeItem folderTreeItem)
        {
            var editFileDialog = new CreateMediaLibDialog();
            editFileDialog.mediaLibPath.IsEnabled = false;
            editFileDialog.mediaLibPoint.IsEnabled = false;
            editFileDialog.BtnOFD.Visibility = Visibility.Collapsed;
            editFileDialog.mediaLibPointLable.Visibility = Visibility.Collapsed;
            editFileDialog.mediaLibPoint.Visibility = Visibility.Collapsed;
            editFileDialog.mediaLibNameLable.Text = (Application.Current.FindResource("FileName2Tx") as string);
            editFileDialog.mediaLibPathLable.Text = (Application.Current.FindResource("DirPathTx") as string);
            editFileDialog.TitleBox.Content = (Application.Current.FindResource("EditDirTitleTx") as string);

            DirectoryInfo info = new DirectoryInfo(folderTreeItem.Path);
            editFileDialog.mediaLibName.Text = info.Name;
            editFileDialog.mediaLibPath.Text = info.FullName;

            if (editFileDialog.ShowDialog() != true) return false;

            if (info.Name.Equals(editFileDialog.mediaLibName.Text)) return false;

            // Keeps everything before the last occurrence of the old name and appends the typed
            // name. For example, C:\Media\Old renamed to New gives C:\Media\New.
            var pos = info.FullName.LastIndexOf(info.Name);
            var sb = new System.Text.StringBuilder();
            sb.Append(info.FullName, 0, pos);
            sb.Append(editFileDialog.mediaLibName.Text);
            var destName = sb.ToString();
            try
            {
                info.MoveTo(destName);
            }
            catch
            {
                // Any exception from the move, such as a target that already exists, is shown as
                // one resource message and treated as no rename.
                ConfirmDialog.Confirm(Application.Current.FindResource("EditLocalMediaErr2Tx") as string);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The name box holds the file name with its extension, and the path box holds the
        /// containing directory. The unchanged-name check compares the typed text with the tree
        /// item's Name, not with the name on disk.
        /// </summary>
        public static bool EditFile(ref FolderTreeItem folderTreeItem)
        {
            var editFileDialog = new CreateMediaLibDialog();
            editFileDialog.mediaLibPath.IsEnabled = false;
            editFileDialog.mediaLibPoint.IsEnabled = false;
            editFileDialog.BtnOFD.Visibility = Visibility.Collapsed;
            editFileDialog.mediaLibPointLable.Visibility = Visibility.Collapsed;
            editFileDialog.mediaLibPoint.Visibility = Visibility.Collapsed;
            editFileDialog.TitleBox.Content = (Application.Current.FindResource("EditLocalMediaTitleTx") as string);
            editFileDialog.mediaLibNameLable.Text = (Application.Current.FindResource("StatusFileNameTx") as string);
            editFileDialog.mediaLibPathLable.Text = (Application.Current.FindResource("FilePathTx") as string);
            FileInfo info = new FileInfo(folderTreeItem.Path);
            editFileDialog.mediaLibName.Text = info.Name;
            editFileDialog.mediaLibPath.Text = info.DirectoryName;
            if (editFileDialog.ShowDialog() != true) return false;
            if (folderTreeItem.Name.Equals(editFileDialog.mediaLibName.Text)) return false;
            // Joins the same directory, a backslash and the typed name. For example, C:\Media with
            // a.mp4 gives C:\Media\a.mp4.
            var destName = info.DirectoryName + "\\" + editFileDialog.mediaLibName.Text;
            try
            {
                // True is returned inside the try, so only a move that completes reports success.
                info.MoveTo(destName);
                return true;
            }
            catch
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("EditLocalMediaErrTx") as string);
                return false;
            }

        }
        /// <summary>
        /// The window is owned by the main window and kept off the taskbar. Once it has loaded,
        /// pressing the left button on MenuBar lets the user drag the whole window.
        /// </summary>
        public CreateMediaLibDialog()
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
                        // DragMove throws unless the left mouse button is down, which is why the
                        // button state is checked first.
                        DragMove();
                    }
                };
            };
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the WinForms folder picker. On OK or Yes it puts the chosen folder in the path box
        /// and its last segment in the name box; for example, D:\Videos\Clips gives Clips. Any
        /// other result leaves both boxes unchanged.
        /// </summary>
        private void BtnOFD_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result;
            result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
            {
                mediaLibPath.Text = dialog.SelectedPath;
                DirectoryInfo directory = new DirectoryInfo(dialog.SelectedPath);
                mediaLibName.Text = directory.Name;
            }
        }

        /// <summary>
        /// Checks the name first and then the path, shows the first problem in Message, and keeps
        /// the window open. Setting DialogResult to true closes the modal window and makes
        /// ShowDialog return true.
        /// </summary>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(mediaLibName.Text))
            {
                Message.Text = "请输入媒体库名称";
                return;
            }
            else if (string.IsNullOrWhiteSpace(mediaLibPath.Text))
            {
                Message.Text = "请输入媒体库路径";
                return;
            }
            this.DialogResult = true;
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void mediaLibDirInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Entry point for the folder tree. It picks the file rename when the item's type is File
        /// and the directory rename for every other type. After a successful rename it asks the
        /// parent node to reload its tree so the new name appears.
        /// </summary>
        public static void Edit(FolderTreeItem folderTreeItem)
        {
            var editFileDialog = new CreateMediaLibDialog();
            editFileDialog.mediaLibPath.IsEnabled = false;
            editFileDialog.mediaLibPoint.IsEnabled = false;
            editFileDialog.BtnOFD.Visibility = Visibility.Collapsed;
            editFileDialog.mediaLibPointLable.Visibility = Visibility.Collapsed;
            editFileDialog.mediaLibPoint.Visibility = Visibility.Collapsed;
            // This window is never shown; closing it keeps it from holding the application open.
            editFileDialog.Close();
            bool renamed;
            if (folderTreeItem.type == PathType.File)
            {
                renamed = EditFile(ref folderTreeItem);
            }
            else
            {
                renamed = EditDirectory(ref folderTreeItem);
            }

            if (renamed)
            {
                folderTreeItem.parent.LoadFolderTree();
            }
        }
        /// <summary>
        /// This instance overload works on a dialog supplied by the caller instead of building its
        /// own. It sets the directory labels and title, then follows the same rename steps as the
        /// static EditDirectory.
        /// </summary>
        private bool EditDirectory(FolderTreeItem folderTreeItem, CreateMediaLibDialog editFileDialog)
        {
            editFileDialog.mediaLibNameLable.Text = (Application.Current.FindResource("FileName2Tx") as string);
            editFileDialog.mediaLibPathLable.Text = (Application.Current.FindResource("DirPathTx") as string);
            editFileDialog.TitleBox.Content = (Application.Current.FindResource("EditDirTitleTx") as string);

            DirectoryInfo info = new DirectoryInfo(folderTreeItem.Path);
            editFileDialog.mediaLibName.Text = info.Name;
            editFileDialog.mediaLibPath.Text = info.FullName;

            if (editFileDialog.ShowDialog() != true) return false;

            if (info.Name.Equals(editFileDialog.mediaLibName.Text)) return false;

            var pos = info.FullName.LastIndexOf(info.Name);
            var sb = new System.Text.StringBuilder();
            sb.Append(info.FullName, 0, pos);
            sb.Append(editFileDialog.mediaLibName.Text);
            var destName = sb.ToString();
            try
            {
                info.MoveTo(destName);
            }
            catch
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("EditLocalMediaErr2Tx") as string);
                return false;
            }
            return true;
        }
        /// <summary>
        /// This instance overload uses the caller's dialog and sets the file labels and title. It
        /// builds the target path and reports move failures in the same way as the static EditFile.
        /// </summary>
        private bool EditFile(FolderTreeItem folderTreeItem, CreateMediaLibDialog editFileDialog)
        {
            editFileDialog.TitleBox.Content = (Application.Current.FindResource("EditLocalMediaTitleTx") as string);
            editFileDialog.mediaLibNameLable.Text = (Application.Current.FindResource("StatusFileNameTx") as string);
            editFileDialog.mediaLibPathLable.Text = (Application.Current.FindResource("FilePathTx") as string);
            FileInfo info = new FileInfo(folderTreeItem.Path);
            editFileDialog.mediaLibName.Text = info.Name;
            editFileDialog.mediaLibPath.Text = info.DirectoryName;
            if (editFileDialog.ShowDialog() != true) return false;
            if (folderTreeItem.Name.Equals(editFileDialog.mediaLibName.Text)) return false;
            var destName = info.DirectoryName + "\\" + editFileDialog.mediaLibName.Text;
            try
            {
                info.MoveTo(destName);
                return true;
            }
            catch
            {
                ConfirmDialog.Confirm(Application.Current.FindResource("EditLocalMediaErrTx") as string);
                return false;
            }
        }
    }
}

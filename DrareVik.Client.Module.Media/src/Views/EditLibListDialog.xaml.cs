/*
 * Lets the user choose which media belong to a media library. The static entry point hands the
 * library to a modal dialog owned by the main window. The Loaded command fetches every media over
 * gRPC and splits them into an available list (MediaNodes) and a selected list (SelectedMedias).
 * Double-clicking moves an item between the two lists. Submit rewrites the library's MediaList in
 * selected order, sends it to the server and closes with a true result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrareVik.Client.Module.Media.Views
{
    /// <summary>
    /// EditLibListDialog.xaml 的交互逻辑
    /// </summary>
    [ObservableObject]
    public partial class EditLibListDialog : Window
    {
        /// <summary>
        /// 全局调整列表方法
        /// </summary>
        /// <param name="mediaLibInfo"></param>
        /// <returns></returns>
        public static bool? EditMediaList(MediaLibInfo mediaLibInfo) {
            EditLibListDialog editDialog = new EditLibListDialog();
            // The library must be assigned before ShowDialog, because ShowDialog blocks and the
            // Loaded command reads it; a null library makes the dialog close at once.
            editDialog.mediaLib = mediaLibInfo;
            return editDialog.ShowDialog();
        }




        /// <summary>
        /// The library being edited; Submit overwrites its MediaList in place, so the caller's
        /// object changes too.
        /// </summary>
        private MediaLibInfo mediaLib;
        [ObservableProperty]
        private ObservableCollection<MediaData> selectedMedias = new ObservableCollection<MediaData>();

        [ObservableProperty]
        private MediaData doubleClickNode;

        [ObservableProperty]
        private ObservableCollection<MediaData> mediaNodes = new ObservableCollection<MediaData>();


        private IMediaGRPC mediaGRPC;

        public EditLibListDialog() {
            this.Owner = Application.Current.MainWindow;
            this.ShowInTaskbar = false;
            InitializeComponent();
            this.DataContext = this;
            base.Loaded += (r, s) => {
                // Pressing the left button on MenuBar lets the user drag the window with DragMove.
                MenuBar.MouseDown += (sender, e) => {
                    if (e.LeftButton == MouseButtonState.Pressed) {
                        DragMove();
                    }
                };
            };
        }

        
        [RelayCommand]
        private async void Loaded() {
            if (mediaLib == null) {
                Close();
                return;
            }
            // mediaGRPC is set only here, so Submit depends on Loaded having run first.
            mediaGRPC = ServiceLocator.GetService<IMediaGRPC>();
            var medias = await mediaGRPC.GetAllMedias();
            foreach (var item in medias) {
                // Media already in the library are kept out of the available list. For example, if
                // the server returns ids 1, 2 and 3 and the library holds 2, only 1 and 3 are
                // available.
                if(!mediaLib.MediaList.Any(m=>m.Media != null && m.Media.Id == item.Id)) {
                    MediaNodes.Add(item);
                }
            }
            // The selected list is built from the library's own Media objects; an entry whose Media
            // is null (removed on the server) is left out, as the filter above skips it.
            SelectedMedias.AddRange(mediaLib.MediaList.Select(m => m.Media).Where(m => m != null));


        }
        [RelayCommand]
        private void DoubleClick() {
            if(DoubleClickNode == null) { return; }
            MediaData node = DoubleClickNode;
            // A moved node is appended to the end of the other list, so the selected order follows
            // the order of the double-clicks.
            if (SelectedMedias.Contains(node)) {
                SelectedMedias.Remove(node);
                MediaNodes.Add(node);
            }
            else if (MediaNodes.Contains(node)) {
                MediaNodes.Remove(node);
                SelectedMedias.Add(node);
            }
        }


        [RelayCommand]
        private async void Submit() {
            mediaLib.MediaList.Clear();
            // Index is the position in SelectedMedias, so three selected media get 0, 1 and 2.
            for (int i = 0; i < SelectedMedias.Count; i++) {
                mediaLib.MediaList.Add(new MediaLibMediaDto() {
                    Index = i,
                    MediaId = selectedMedias[i].Id,
                    MediaLibId = mediaLib.Id
                });
            }

            await mediaGRPC.EditMediaList(mediaLib);
            // Set only after the server call returns, so EditMediaList returns true.
            this.DialogResult = true;
            dialog.Close();
        }


        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}

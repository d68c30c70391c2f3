/*
 * A window that lists every media item the server returns through IMediaGRPC and lets the user
 * pick several of them. SelectMedia shows it modally and returns the picks, or an empty list when
 * it is not confirmed. The window is its own DataContext, so the XAML binds to Medias. Medias is
 * filled asynchronously once the window has loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Protobuf;
using DrareVik.Client.GRPC;
using Prism.Ioc;
using DrareVik.Client.Core.Utils;

namespace DrareVik.Client.Controls.Views
{
    /// <summary>
    /// RemoteMediaListDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteMediaListDialog : NotifyWindow
    {
        private ObservableCollection<MediaData> _medias;
        /// <summary>
        /// Only Confirm_Click sets DialogResult to true. Cancel_Click or any other close yields the
        /// empty list.
        /// </summary>
        public static List<MediaData> SelectMedia()
        {
            var dlg = new RemoteMediaListDialog();
            if (dlg.ShowDialog() != true) return new List<MediaData>();
            return dlg.GetSelectedMedias().ToList();
        }
        public RemoteMediaListDialog()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            ShowInTaskbar = false;
            DataContext = this;
            Loaded += (r, s) =>
            {
                MenuBar.MouseDown += (sender, e) =>
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        DragMove();
                    }
                };
                ExecuteLoaded();
            };
        }
        /// <summary>
        /// The items are appended after the await finishes. Until then the list shows whatever
        /// Medias already holds.
        /// </summary>
        private async void ExecuteLoaded()
        {
            var mediaGRPC = ServiceLocator.GetService<IMediaGRPC>();
            var medias = await mediaGRPC.GetAllMedias();
            Medias.AddRange(medias);
        }
        public ObservableCollection<MediaData> Medias
        {
            get
            {
                // The collection is created on first read, so bindings and ExecuteLoaded never see
                // null. The setter raises change notification through SetProperty.
                if (_medias == null)
                {
                    this._medias = new ObservableCollection<MediaData>();
                }
                return _medias;
            }
            set
            {
                SetProperty(ref _medias, value);
            }
        }
        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// This is a lazy iterator: FileList.SelectedItems is read when the result is enumerated,
        /// which is why SelectMedia calls ToList at once. Items that are not MediaData are skipped.
        /// </summary>
        public IEnumerable<MediaData> GetSelectedMedias()
        {
            foreach (var item in FileList.SelectedItems)
            {
                var media = item as MediaData;
                if (media != null) yield return media;
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}

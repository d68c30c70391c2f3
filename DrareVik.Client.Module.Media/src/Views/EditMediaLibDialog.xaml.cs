/*
 * Shows a modal dialog for creating or editing a media library record. The static EditMediaLib
 * stores the passed record, and the Loaded handler then copies it into MediaLib. The bindings edit
 * MediaLib through MediaLibName and Describe. If no record is passed, a blank one is used and
 * create mode is set. The Ok command requires a name, then adds or edits through the gRPC service
 * from ServiceLocator.
 */
using Prism.Commands;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System.Windows;
using System.Windows.Input;

namespace DrareVik.Client.Module.Media.Views
{
    /// <summary>
    /// EditMediaLibDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EditMediaLibDialog : NotifyWindow
    {
        private IMediaGRPC mediaGRPC;

        private MediaLibInfo _mediaLib;

        public MediaLibInfo MediaLib;

        private string _title;

        public static bool? EditMediaLib(MediaLibInfo mediaLibInfo = null)
        {
            EditMediaLibDialog dialog = new EditMediaLibDialog();
            // Must be set before ShowDialog, because ExecuteLoaded reads it only once the window's
            // Loaded event fires.
            if (mediaLibInfo != null) dialog._mediaLib = mediaLibInfo;
            return dialog.ShowDialog();
        }

        public EditMediaLibDialog()
        {
            Owner = Application.Current.MainWindow;
            ShowInTaskbar = false;

            DataContext = this;
            mediaGRPC = ServiceLocator.GetService<IMediaGRPC>();

            Loaded += (r, s) => { ExecuteLoaded(); };
            InitializeComponent();
        }

        public string MediaLibName
        {
            // Null until Loaded has run; the setter silently drops values while MediaLib is still
            // null.
            get => MediaLib?.Name;
            set
            {
                if (MediaLib != null)
                {
                    MediaLib.Name = value; RaisePropertyChanged();
                }
            }
        }
        public string Describe
        {
            get => MediaLib?.Describe;
            set
            {
                if (MediaLib != null)
                {
                    MediaLib.Describe = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private bool msgVis;

        public bool MsgVis
        {
            get => msgVis;
            set => SetProperty(ref msgVis, value);
        }

        private async void ExecuteLoaded()
        {
            if (_mediaLib != null)
            {
                // Bindings edit the clone, leaving _mediaLib untouched so ExecuteOk can compare
                // against it.
                MediaLib = _mediaLib?.Clone();
                RaisePropertyChanged(nameof(MediaLibName));
                RaisePropertyChanged(nameof(Describe));
                RaisePropertyChanged("Path");
                Title = Application.Current.FindResource("EditMediaLibTx").ToString();
            }
            else
            {
                Title = Application.Current.FindResource("NewMediaLibTx").ToString();
                MediaLib = new MediaLibInfo();
                // IsCreate stays false on the edit path; ExecuteOk uses it to choose AddMediaLib
                // or EditMediaLib.
                IsCreate = true;
            }
        }


        private bool IsCreate;
        private DelegateCommand _ok;
        public DelegateCommand Ok => _ok ?? (_ok = new DelegateCommand(ExecuteOk));

        private async void ExecuteOk()
        {
            // A null or empty name shows the message through MsgVis and keeps the dialog open,
            // making no service call.
            if (string.IsNullOrEmpty(MediaLib.Name))
            {
                this.MsgVis = true;
                return;
            }
            if (IsCreate)
            {
                await mediaGRPC.AddMediaLib(MediaLib);
            }
            else
            {
                // If the clone still equals the original, no edit request is sent.
                if (!_mediaLib.Equals(MediaLib))
                    await mediaGRPC.EditMediaLib(MediaLib);
            }
            dialog.DialogResult = true;
            dialog.Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset, so ShowDialog returns false.
            Close();
        }

        private void MenuBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

    }
}

/*
 * View model for a dialog that edits a media item's name. It takes "MediaName" from the open
 * parameters and sets a localized title. Save closes the dialog with OK and returns the edited
 * name under the same key.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using DrareVik.Client.GRPC;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Module.Media.ViewModels
{
    /// <summary>
    /// 修改播出子媒体视图模型
    /// </summary>
    public partial class EditMediaDialogViewModel : ObservableObject,IDialogAware
    {
        public event Action<IDialogResult> RequestClose;

        [ObservableProperty]
        private string mediaName;
        [ObservableProperty]
        public string title;

        private readonly IMediaGRPC mediaGRPC;

        public EditMediaDialogViewModel(IMediaGRPC mediaGRPC)
        {
            this.mediaGRPC = mediaGRPC;
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// When no parameters are passed, MediaName keeps its current value.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters != null)
            {
                MediaName = parameters.GetValue<string>("MediaName");
            }
            Title = Application.Current.FindResource("EditMediaTx").ToString();
        }

        [RelayCommand]
        private async Task Save()
        {
            // The name is returned exactly as typed, even if it is empty.
            RequestClose(new DialogResult(ButtonResult.OK, new DialogParameters { {"MediaName",MediaName} } ));

        }
    }
}

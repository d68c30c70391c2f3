/*
 * View model holding a bindable list of media play files. Setting FileList raises a change
 * notification through Prism's SetProperty, and the constructor leaves the list null until it is
 * assigned.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using DrareVik.Client.Controls.Views;
using System.Collections.ObjectModel;
using System.Windows;

namespace DrareVik.Client.Controls.ViewModels
{
    public class MP3GainViewModel : BindableBase
    {
        private ObservableCollection<MediaPlayFile> fileList;

        public ObservableCollection<MediaPlayFile> FileList
        {
            get { return fileList; }
            set { SetProperty(ref fileList, value); }
        }

        public MP3GainViewModel()
        {

        }
    }
}

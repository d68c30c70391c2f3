/*
 * Keeps a list of remote media libraries for a page, filled from the media gRPC service and
 * rebuilt whenever a MediaChangeEvent is published. The constructor resolves the in-memory data
 * service, subscribes to that event and loads once at start. The Hide and Show commands set the
 * files flag on every library node in the list. Upload opens a dialog, and its OK result publishes
 * the change event, which reloads the list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace DrareVik.Client.Module.RealTime.ViewModels;

public partial class MediaPlayPageRemoteViewModel : ObservableObject
{
    [ObservableProperty]
    private MemoryDataService dataService;

    [ObservableProperty]
    private ObservableCollection<MediaLibNodeRemote> mediaLibs;

    public MediaPlayPageRemoteViewModel(IEventAggregator eventAggregator)
    {
        MediaLibs = new ObservableCollection<MediaLibNodeRemote>();
        DataService = ServiceLocator.GetService<MemoryDataService>();
        // LoadMedias takes no arguments, matching this payload-less event, so every publish,
        // including the one from Upload, triggers a full reload.
        eventAggregator.GetEvent<MediaChangeEvent>().Subscribe(LoadMedias);
        LoadMedias();
    }

    [RelayCommand]
    private void Hide()
    {
        foreach (var mediaLib in MediaLibs)
        {
            mediaLib.ShowFiles = false;
        }
    }

    [RelayCommand]
    private void Show()
    {
        foreach (var mediaLib in MediaLibs)
        {
            mediaLib.ShowFiles = true;
        }
    }

    private async void LoadMedias()
    {
        var medialibs = await ServiceLocator.GetService<IMediaGRPC>().AllMediaLibs();
        // The list is cleared only after the awaited fetch returns, so the old nodes stay visible
        // while the request runs; each library is then wrapped in a new node.
        MediaLibs.Clear();
        foreach (var medialib in medialibs)
        {
            MediaLibs.Add(new MediaLibNodeRemote(medialib));
        }
    }

    [RelayCommand]
    private void Upload()
    {
        ServiceLocator.GetService<IDialogService>().ShowDialog("UploadFileDialog", result =>
        {
            if (result.Result == ButtonResult.OK)
            {
                // A media change is announced only when the dialog answers OK and returns a
                // non-null Medias list.
                if (result.Parameters.TryGetValue<List<MediaData>>("Medias", out var medias) && medias != null)
                {
                    ServiceLocator.GetService<IEventAggregator>().GetEvent<MediaChangeEvent>().Publish();
                }
            }
        });
    }
}

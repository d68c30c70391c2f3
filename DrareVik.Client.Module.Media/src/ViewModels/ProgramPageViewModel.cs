/*
 * Loads the media libraries over gRPC into a bound collection and keeps the selected library index
 * across reloads. Adding or editing a library, editing a library list, uploading and deleting all
 * end by publishing MediaChangeEvent when they succeed. This view model subscribes to that event
 * itself, so each such change reloads every library from the server. Deletion runs in two steps:
 * Delete filters and confirms the selection, then EditMediaHandler removes the items from the
 * local tree and asks the server to delete them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using DrareVik.Client.Core;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Events;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.Media.Views;
using DrareVik.Protobuf;
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace DrareVik.Client.Module.Media.ViewModels
{
	public partial class ProgramPageViewModel : ObservableObject
	{
		private DelegateCommand? _refresh;

		private readonly IMediaGRPC mediaGRPC;
		private readonly IEventAggregator eventAggregator;
		private readonly IDialogService dialogService;

		[ObservableProperty]
		private int mediaListWidth;

		/// <summary>
		/// Changing the selected library also raises change notification for SelectedLibName,
		/// because that name is read from it.
		/// </summary>
		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(SelectedLibName))]
		private MediaLibNodeRemote? selectedMediaLib;

		[ObservableProperty]
		private int selectedIndex = 0;

		[ObservableProperty]
		private ObservableCollection<MediaLibNodeRemote> mediaLibs = [];

		[ObservableProperty]
		private ObservableCollection<MediaDataNode> mediaList = [];

		[ObservableProperty]
		private MediaDataNode? selectedMedia;

		public List<MediaData>? selectedMedias;

		public string? SelectedLibName
		{
			get => SelectedMediaLib?.Name;
		}

		public ProgramPageViewModel(IMediaGRPC mediaGRPC, IEventAggregator eventAggregator, IDialogService dialogService)
		{
			this.mediaGRPC = mediaGRPC;
			this.eventAggregator = eventAggregator;
			RegistEvents();

			this.dialogService = dialogService;

			// The first load is started here and not awaited, so the constructor returns before
			// the libraries arrive.
			LoadMediaLibs();
		}

		private void RegistEvents()
		{
			// Every MediaChangeEvent, including those this class publishes, triggers a full
			// reload.
			eventAggregator.GetEvent<MediaChangeEvent>().Subscribe(LoadMediaLibs);

			eventAggregator.GetEvent<EditMediaLibEvent>().Subscribe((obj) =>
			{
				// A reload is published only when the dialog returns true; false or null leaves
				// the list unchanged.
				var result = EditMediaLibDialog.EditMediaLib(obj);
				if (result == true)
				{
					eventAggregator.GetEvent<MediaChangeEvent>().Publish();
				}
			});

			eventAggregator.GetEvent<EditMediaLibListEvent>().Subscribe((obj) =>
			{
				var result = EditLibListDialog.EditMediaList(obj);
				if (result == true)
				{
					eventAggregator.GetEvent<MediaChangeEvent>().Publish();
				}
			});

			eventAggregator.GetEvent<EditMediaEvent>().Subscribe(EditMediaHandler);
		}

		/// <summary>
		/// 删除文件
		/// </summary>
		/// <param name="args"></param>
		private async void EditMediaHandler(EditMediaEvenArgs args)
		{
			// Only the "delete" mark is handled; other marks are ignored.
			if ("delete".Equals(args.Mark))
			{
				foreach (var media in args.Medias)
				{
					// Each media is found first by its MediaLibId and then by id inside that
					// library; media not found locally are skipped here but still sent in the
					// server delete below.
					var lib = MediaLibs.FirstOrDefault(ml => ml.Id == media.MediaLibId);
					var mediaNode = lib?.Medias?.FirstOrDefault(m => m.MediaListItem.Id == media.Id);
					if (mediaNode == null)
					{
					}
					else
					{
						// Removing the item from both the node list and the library info's list
						// keeps the displayed tree and its data in step until the reload.
						lib?.Medias?.Remove(mediaNode);
						lib?.MediaLibInfo?.MediaList?.Remove(mediaNode.MediaListItem);
					}

				}
				// One server call deletes the whole batch after the local removal, and the reload
				// follows so the view matches the server.
				await mediaGRPC.Delete(args.Medias.Select(m => m.Media));
				eventAggregator.GetEvent<MediaChangeEvent>().Publish();
			}
		}

		private async void LoadMediaLibs()
        {
			// The index is saved before the clear, because clearing the bound collection can reset
			// the selection. It is restored after the reload, even if the new list is shorter.
			// The clear follows the await, so loads that overlap do not each add their libraries.
			var index = SelectedIndex;
            var libs = await mediaGRPC.AllMediaLibs();
            MediaLibs.Clear();
            if (libs == null)
                return;
            foreach (var lib in libs)
            {
                MediaLibs.Add(new MediaLibNodeRemote(lib));
            }
            SelectedIndex = index;
		}

		/// <summary>
		/// 上传
		/// </summary>
		[RelayCommand]
		private void Upload()
		{
			IDialogService dialogService = ServiceLocator.GetService<IDialogService>();
			dialogService.ShowDialog("UploadFileDialog", (result) =>
			{
				if (result.Result == ButtonResult.OK)
				{
					// Only an OK result that carries a non-null "Medias" list triggers a reload.
					if (result.Parameters.TryGetValue("Medias", out List<MediaData> medias) && medias != null)
					{
						eventAggregator.GetEvent<MediaChangeEvent>().Publish();
					}
				}
			});
		}

		[RelayCommand]
		private void AddMediaLib()
		{
			var result = EditMediaLibDialog.EditMediaLib(null);
			if (result == true)
			{
				eventAggregator.GetEvent<MediaChangeEvent>().Publish();
			}
		}

		private bool DeleteConfirm(IEnumerable<MediaData> selectedMedias)
		{
			// Null entries are left out of the names shown in the confirmation.
			List<string> names = [];
			foreach (var item in selectedMedias)
			{
				if (item != null)
					names.Add(item.MediaName);
			}
			if (names != null)
			{
				var result = Core.BaseControl.ConfirmDialog.Confirm(
					Visibility.Visible, Visibility.Hidden, Visibility.Visible,
					Application.Current.FindResource("DialogTitle") as string,
					Application.Current.FindResource("DeleteFileTx") as string,
					Application.Current.FindResource("BtnOK") as string, null,
					Application.Current.FindResource("BtnCancel") as string,
					names
					);
				// A null dialog result counts as cancel and returns false.
				return result.GetValueOrDefault();
			}
			else
				return false;
		}

		/// <summary>
		/// 删除文件
		/// </summary>
		[RelayCommand]
		private void Delete(IList parameter)
		{
			List<MediaDataNode> list = [];
			// Each item is cast to MediaDataNode, so an item of another type throws
			// InvalidCastException; null items are skipped.
			foreach (var item in parameter)
			{
				var selectedMedia = (MediaDataNode)item;
				if (selectedMedia == null)
					continue;
				if (selectedMedia.MediaListItem.Media.Tag == "text") //文本媒体不允许删除
				{
					continue;
				}
				list.Add(selectedMedia);
			}
			// If every item was null or text, no confirmation is shown and nothing is deleted.
			if (list.Count <= 0)
				return;

			if (!DeleteConfirm(list.Select(m => m.MediaListItem.Media)))
				return;

			// The handler is called directly, not through the event aggregator, and is async void,
			// so this returns before the server delete finishes.
			EditMediaHandler(new("delete", list.Select(m => m.MediaListItem).ToArray()));
		}

		[RelayCommand]
		private void Refresh()
		{
			// Refresh reuses the same reload, so the selected index is kept.
			LoadMediaLibs();
		}
	}
}

/*
 * Holds a media library received as a protobuf MediaLibInfo, together with its file list and
 * current selection, as a bindable menu entry for the view. Its commands use the same names as
 * MenuListNode's and are built lazily, then cached on first read.
 */
using Prism.Commands;
using DrareVik.Protobuf;
using System.Collections.Generic;

namespace DrareVik.Client.Core.BindableObject
{
    public class MenuListNodeRemote : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// 菜单数据
        /// </summary>
        public Protobuf.MediaLibInfo MediaPlayList { get; }

        /// <summary>
        /// The constructor does not fill this list, so it stays null until a caller assigns it.
        /// </summary>
        public List<Protobuf.MediaData> FileList { get; set; }
        private Protobuf.MediaData selectedFile = null;

        public Protobuf.MediaData SelectFile { get => selectedFile; set => SetProperty(ref selectedFile, value); }

        private int _selectedFileIndex = 0;

        public int SelectedFileIndex { get => _selectedFileIndex; set => SetProperty(ref _selectedFileIndex, value); }

        private DelegateCommand _fileListDoubleClick;

        public DelegateCommand FileListDoubleClick => _fileListDoubleClick ?? (_fileListDoubleClick = new DelegateCommand(ExecuteFileListDoubleClick));
        private DelegateCommand _editGroupCmd;
        private DelegateCommand _deleteCommand;
        private DelegateCommand _playMenu;

        void ExecuteFileListDoubleClick()
        {
        }

        public DelegateCommand EditGroupCmd
        {
            get => _editGroupCmd ??= new DelegateCommand(ExecuteEditGroupCmd);
        }

        void ExecuteEditGroupCmd()
        {
        }

        public DelegateCommand DeleteCommand
        {
            get => _deleteCommand ?? (_deleteCommand = new DelegateCommand(ExecuteDeleteCommand));
        }

        void ExecuteDeleteCommand()
        {
        }

        public DelegateCommand PlayMenu => _playMenu ?? (_playMenu = new DelegateCommand(ExecutePlay));

        void ExecutePlay()
        {
        }
        /// <summary>
        /// Only the library is stored here, and MediaPlayList has no setter, so a node stays tied
        /// to one library for its whole lifetime.
        /// </summary>
        public MenuListNodeRemote(MediaLibInfo menu)
        {
            MediaPlayList = menu;
        }
    }
}

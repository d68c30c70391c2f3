/*
 * Edits one file play list through an IFilePlayNew dialog, either creating a new list or changing
 * an existing one as the dialog's IsCreate flag decides. LoadedCommand seeds FileList and the
 * task's Id and name. The add, delete and move commands then edit FileList in place, reading the
 * current selection from the dialog. ConfirmCmd checks the name and the list, writes them into
 * FilePlayTask and saves it through IFilePlayService as a new or updated entry before closing the
 * dialog. Files picked from disk are added from a worker thread, but every change to FileList runs
 * on the UI dispatcher.
 */
using Microsoft.Win32;
using DrareVik.Client.Core.ControlInterFace;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Database.Service;
using NAudio.Wave;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Controls.ViewModels
{
    public class FilePlayNewViewModel : BindableBase
    {
        private bool cycle;

        public bool Cycle
        {
            get { return cycle; }
            set { SetProperty(ref cycle, value); }
        }
        private bool random;

        public bool Random
        {
            get { return random; }
            set { SetProperty(ref random, value); }
        }
        private string taskName;

        public string TaskName
        {
            get { return taskName; }
            set { SetProperty(ref taskName, value); }
        }
        /// <summary>
        /// Starts at 50; the volume commands step it by one and keep it within 0 to 255.
        /// </summary>
        private int volume = 50;

        public int Volume
        {
            get { return volume; }
            set { SetProperty(ref volume, value); }
        }

        private MediaPlayList _filePlayTask;

        public MediaPlayList FilePlayTask
        {
            get { return _filePlayTask; }
            set { SetProperty(ref _filePlayTask, value); }
        }

        public List<MediaPlayFile> filePlayFiles { get; set; }
        private List<MediaPlayFile> selectedFiles { get; set; }
        private ObservableCollection<MediaPlayFile> _fileList;

        public ObservableCollection<MediaPlayFile> FileList
        {
            // Created on first read, so the edit path in LoadedCommand can append to it before
            // anything has been assigned.
            get { return _fileList??(_fileList=new ObservableCollection<MediaPlayFile>()); }
            set { SetProperty(ref _fileList, value); }
        }
        /// <summary>
        /// Set by LoadedCommand and read by ConfirmCmd to choose between adding and updating; it
        /// stays false until LoadedCommand runs.
        /// </summary>
        private bool IsCreate;
        private DelegateCommand<IFilePlayNew> loadedCommand;

        public DelegateCommand<IFilePlayNew> LoadedCommand
        {
            get => loadedCommand ?? (loadedCommand = new DelegateCommand<IFilePlayNew>(ExecuteLoadedCommand));
        }

        void ExecuteLoadedCommand(IFilePlayNew Dialog)
        {
            if (Dialog.IsCreate)
            {
                FilePlayTask = new MediaPlayList();
                FileList = new ObservableCollection<MediaPlayFile>();
                IsCreate = true;
            }
            else
            {
                // Only the Id is carried from the existing list into a fresh MediaPlayList.
                // ConfirmCmd fills in Name and Files later, and the Id lets Update find the stored
                // entry.
                FilePlayTask = new MediaPlayList();
                FilePlayTask.Id = Dialog.FilePlayTask.Id;
                TaskName = Dialog.FilePlayTask.Name;
                FileList.AddRange(Dialog.FilePlayTask.Files);
                IsCreate = false;
            }
        }

        private DelegateCommand<IFilePlayNew> moveUpCmd;

        public DelegateCommand<IFilePlayNew> MoveUpCmd
        {
            get => moveUpCmd ?? (moveUpCmd = new DelegateCommand<IFilePlayNew>(ExecuteMoveUpCmd));
        }

        void ExecuteMoveUpCmd(IFilePlayNew thisDialog)
        {
            List<MediaPlayFile> selectedItems = thisDialog.GetSelectedFiles();
            // The leading run of selected items is already at the top and cannot move. The loop
            // walks past that run and past the first unselected item, which stays in place, so the
            // swaps start at the first item that can rise. If every item is selected, startIndex
            // reaches Count and nothing moves.
            int startIndex = 0;
            while (startIndex < FileList.Count)
            {
                if (selectedItems.Contains(FileList[startIndex]))
                {
                    startIndex = startIndex + 1;
                }
                else
                {
                    startIndex++;
                    break;
                }
            }
            // Each selected item swaps with the one above it. Because the scan runs downward, a
            // block of adjacent selected items moves up together. For [A,B,C,D] with A and C
            // selected, startIndex is 2 and C swaps with B, giving [A,C,B,D], while A stays first.
            for (int i = startIndex; i < FileList.Count; i++)
            {
                if (selectedItems.Contains(FileList[i]))
                {
                    MediaPlayFile item = FileList[i];
                    FileList.Remove(item);
                    FileList.Insert(i - 1, item);
                }
            }
            // The moved items have been removed and reinserted, so the same selection is handed
            // back to the dialog.
            thisDialog.SetSelectFiles(selectedItems);
        }

        private DelegateCommand<IFilePlayNew> moveDownCmd;

        public DelegateCommand<IFilePlayNew> MoveDownCmd
        {
            get => moveDownCmd ?? (moveDownCmd = new DelegateCommand<IFilePlayNew>(ExecuteMoveDownCmd));
        }

        void ExecuteMoveDownCmd(IFilePlayNew thisDialog)
        {
            List<MediaPlayFile> selectedItems = thisDialog.GetSelectedFiles();
            // Mirrors the move-up pass from the bottom: it skips the trailing run of selected
            // items and the first unselected item above it, then swaps each selected item with the
            // one below. For [A,B,C,D] with B and D selected, startIndex is 1 and B swaps with C,
            // giving [A,C,B,D].
            int startIndex = FileList.Count - 1;
            while (startIndex >= 0)
            {
                if (selectedItems.Contains(FileList[startIndex]))
                {
                    startIndex = startIndex - 1;
                }
                else
                {
                    startIndex--;
                    break;
                }
            }
            for (int i = startIndex; i >= 0; i--)
            {
                if (selectedItems.Contains(FileList[i]))
                {
                    MediaPlayFile item = FileList[i];
                    FileList.Remove(item);
                    FileList.Insert(i + 1, item);
                }
            }
            thisDialog.SetSelectFiles(selectedItems);
        }

        private DelegateCommand<IFilePlayNew> addAudioCmd;

        public DelegateCommand<IFilePlayNew> AddAudioCmd
        {
            get => addAudioCmd ?? (addAudioCmd = new DelegateCommand<IFilePlayNew>(ExecuteAddAudioCmd));
        }

        void ExecuteAddAudioCmd(IFilePlayNew thisDialog)
        {
            // Appends whatever the dialog returns, with no check for paths already in the list,
            // unlike AddFileCmd.
            FileList.AddRange(thisDialog.SelectMedias());
        }

        private DelegateCommand<IFilePlayNew> addFileCmd;

        public DelegateCommand<IFilePlayNew> AddFileCmd
        {
            get => addFileCmd ?? (addFileCmd = new DelegateCommand<IFilePlayNew>(ExecuteAddFileCmd));
        }

        void ExecuteAddFileCmd(IFilePlayNew thisDialog)
        {
            var ofd = new OpenFileDialog();
            ofd.Title = "选择文件";
            ofd.Multiselect = true;
            // Six filter pairs; FilterIndex is one-based, so MP3 is preselected.
            ofd.Filter = "MP3|*.mp3|WAV|*.wav|AIFF|*.aiff|wma|*.wma|text|*.txt|All|*.*";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;
            // ShowDialog returns null or false when the dialog is cancelled, which ends the
            // command.
            if (ofd.ShowDialog() != true)
                return;
            // The selection is checked against FileList and appended to it from a worker thread.
            // Each add is marshalled through AddFileHandler, and the duplicate check reads the
            // live list on the UI thread too, so edits made meanwhile cannot break it.
            Task.Run(() =>
            {
                foreach (string p in ofd.FileNames)
                {
                    // String.Equals here is an exact, case-sensitive match on the full path, so
                    // the same file spelled with different casing is not caught as a duplicate.
                    if (Application.Current.Dispatcher.Invoke(() => FileList.Any(f => f.FilePath.Equals(p))))
                        continue;
                    FileInfo fileInfo = new FileInfo(p);
                    // Entries picked from disk carry only path, name and extension; no duration or
                    // size is read here.
                    _addFileHandler(new MediaPlayFile()
                    {
                        FilePath = p,
                        FileName = fileInfo.Name,
                        Extension = fileInfo.Extension
                    });
                }
            });
        }
        /// <summary>
        /// Wired to AddFileHandler in the constructor; the worker thread adds through this
        /// delegate, so each add is dispatched to the UI thread.
        /// </summary>
        private Action<MediaPlayFile> _addFileHandler;
        public FilePlayNewViewModel()
        {
            this._addFileHandler += AddFileHandler;
        }
        private void AddFileHandler(MediaPlayFile file)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                FileList.Add(file);
            });
        }

        private DelegateCommand<IFilePlayNew> deleteCmd;

        public DelegateCommand<IFilePlayNew> DeleteCmd
        {
            get => deleteCmd ?? (deleteCmd = new DelegateCommand<IFilePlayNew>(ExecuteDeleteCmd));
        }

        void ExecuteDeleteCmd(IFilePlayNew thisDialog)
        {
            List<MediaPlayFile> selectedFiles = thisDialog.GetSelectedFiles();
            foreach (MediaPlayFile file in selectedFiles)
            {
                // Selected items that are no longer in FileList are skipped.
                if (FileList.Contains(file))
                {
                    FileList.Remove(file);
                }
            }
        }

        private DelegateCommand<IFilePlayNew> selectCmd;

        public DelegateCommand<IFilePlayNew> SelectCmd
        {
            get => selectCmd ?? (selectCmd = new DelegateCommand<IFilePlayNew>(ExecuteSelectCmd));
        }

        void ExecuteSelectCmd(IFilePlayNew filePlayNew)
        {
            selectedFiles = filePlayNew.GetSelectedFiles();
        }

        private DelegateCommand<IFilePlayNew> selectTermCmd;

        public DelegateCommand<IFilePlayNew> SelectTermCmd
        {
            get => selectTermCmd ?? (selectTermCmd = new DelegateCommand<IFilePlayNew>(ExecuteSelectTermCmd));
        }

        void ExecuteSelectTermCmd(IFilePlayNew Dialog)
        {
        }

        private DelegateCommand<IFilePlayNew> confirmCmd;

        public DelegateCommand<IFilePlayNew> ConfirmCmd
        {
            get => confirmCmd ?? (confirmCmd = new DelegateCommand<IFilePlayNew>(ExecuteConfirmCmd));
        }

        void ExecuteConfirmCmd(IFilePlayNew dialog)
        {
            // The name is checked first, then the list. When a check fails the dialog is told
            // which one failed and stays open.
            if (string.IsNullOrWhiteSpace(TaskName))
            {
                dialog.NoTaskName();
            }
            else if (FileList.Count == 0)
            {
                dialog.NoSelectedFileOrTerm();
            }
            else
            {
                var service = ServiceLocator.GetService<IFilePlayService>();
                FilePlayTask.Name = taskName;
                // Name and Files are written into FilePlayTask only here, after validation has
                // passed.
                FilePlayTask.Files = FileList;
                // The flag set by LoadedCommand picks the call; Update depends on the Id copied
                // from the edited list.
                if (IsCreate)
                {
                    service.AddFilePlay(FilePlayTask);
                }
                else
                {
                    service.Update(FilePlayTask);
                }
                dialog.DialogResult = true;
                dialog.Close();
            }
        }

        private DelegateCommand volumeUpCmd;

        public DelegateCommand VolumeUpCmd
        {
            get => volumeUpCmd ?? (volumeUpCmd = new DelegateCommand(ExecuteVolumeUpCmd));
        }

        void ExecuteVolumeUpCmd()
        {
            // Compares the backing field, which holds the same value as Volume.
            if (volume < 255)
            {
                Volume = Volume + 1;
            }
        }

        private DelegateCommand volumeDownCmd;

        public DelegateCommand VolumeDownCmd
        {
            get => volumeDownCmd ?? (volumeDownCmd = new DelegateCommand(ExecuteVolumeDownCmd));
        }

        void ExecuteVolumeDownCmd()
        {
            // Stops at 0, so these steps never take the value below zero.
            if (volume > 0)
            {
                Volume = Volume - 1;
            }
        }
    }
}

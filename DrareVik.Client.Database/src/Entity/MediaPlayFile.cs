/*
 * Maps one file of a media play list to the media_play_file table and also serves as a bindable
 * list item. Persisted columns hold the file's name, path, duration, order and read-error flag,
 * and MediaPlayId links the file to its MediaPlayList. Unmapped members carry display text and
 * selection state. The PlayFile command passes this file and its list to whatever PlayFileDelegate
 * the owner has set.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("media_play_file")]
    public class MediaPlayFile : BindableBase
    {
        [Key]
        public int Id { get; set; }

        public int MediaPlayId { get; set; }

        /// <summary>
        /// The ForeignKey attribute ties this navigation to MediaPlayId, so both always refer to
        /// the same play list row.
        /// </summary>
        [ForeignKey("MediaPlayId")]
        public MediaPlayList MediaPlayList { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public TimeSpan TotalTime { get; set; }
        private string _totalTimeString;
        [NotMapped]
        public string TotalTimeString
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_totalTimeString))
                {
                    // The text is formatted once and cached, so later changes to TotalTime do not
                    // show until it is cleared. An hour or more shows its hours: 1:02:05, else 02:05.
                    _totalTimeString = TotalTime.ToString(TotalTime.TotalHours >= 1 ? "h\\:mm\\:ss" : "mm\\:ss");
                }
                return _totalTimeString;
            }
            set
            {
                // Setting the text raises a change notification; setting it to null or blank makes
                // the next read format it again from TotalTime.
                SetProperty(ref _totalTimeString, value);
            }
        }


        [NotMapped]
        // 音频文件类型
        public string Extension { get; set; }

        [NotMapped]
        // 音频文件长度
        public string Length { get; set; }

        [NotMapped]
        public string PlayTime { get; set; }


        public int Order { get; set; }


        public bool ReadError { get; set; }

        private bool _isSelect;
        [NotMapped]
        public bool IsSelect
        {
            get { return _isSelect; }
            set
            {
                SetProperty(ref _isSelect, value);
            }
        }
        /// <summary>
        /// The owner sets this to handle PlayFile; while it is null, running the command does
        /// nothing.
        /// </summary>
        [NotMapped]
        public Action<MediaPlayList, MediaPlayFile> PlayFileDelegate;

        private DelegateCommand _playFile;
        /// <summary>
        /// The command is created on first access and then reused, so every binding shares one
        /// instance.
        /// </summary>
        public DelegateCommand PlayFile => _playFile ?? (_playFile = new DelegateCommand(ExecutePlayFile));

        void ExecutePlayFile()
        {
            PlayFileDelegate?.Invoke(this.MediaPlayList, this);
        }
    }
}

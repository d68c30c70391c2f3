/*
 * Declares what the play-list editor window exposes to its view model: the list being edited,
 * whether it is new, the chosen files, the validation prompts and closing.
 */
using DrareVik.Client.Database.Entity;

namespace DrareVik.Client.Core.ControlInterFace
{
    /// <summary>The play-list editor window, as its view model drives it.</summary>
    public interface IFilePlayNew
    {
        bool IsCreate { get; set; }

        MediaPlayList FilePlayTask { get; set; }

        bool? DialogResult { get; set; }

        List<MediaPlayFile> GetSelectedFiles();

        void SetSelectFiles(List<MediaPlayFile> lists);

        List<MediaPlayFile> SelectMedias();

        void NoTaskName();

        void NoSelectedFileOrTerm();

        void Close();
    }
}

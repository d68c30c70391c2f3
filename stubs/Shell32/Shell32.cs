// Stand-in for the Windows shell's COM automation library (Shell32, "Microsoft Shell Controls And Automation"),
// which `dotnet build` cannot reference. Written from Shell32LibHandler, its only caller: a folder by path, an item
// by name, and the detail columns it reads, computed from the file itself: 0 name, 1 size, 2 type,
// 3 date modified, 4 date created, 20 authors (the ID3v1 artist of an MP3), 27 length.
using System.Text;
using NAudio.Wave;

namespace Shell32
{
    public class ShellClass
    {
        public Folder NameSpace(object dir) => dir is string path && Directory.Exists(path) ? new Folder(path) : null;
    }

    public class Folder
    {
        private readonly string _path;

        internal Folder(string path) => _path = path;

        public FolderItem ParseName(string name)
        {
            var full = System.IO.Path.Combine(_path, name);
            return File.Exists(full) || Directory.Exists(full) ? new FolderItem(full) : null;
        }

        public string GetDetailsOf(object item, int column)
        {
            if (item is not FolderItem folderItem)
                return null;
            FileSystemInfo info = Directory.Exists(folderItem.Path) ? new DirectoryInfo(folderItem.Path) : new FileInfo(folderItem.Path);
            var file = info as FileInfo;
            return column switch
            {
                0 => info.Name,
                1 => file == null ? "" : Size(file.Length),
                2 => file == null ? "File folder" : $"{info.Extension.TrimStart('.').ToUpperInvariant()} File",
                3 => info.LastWriteTime.ToString("g"),
                4 => info.CreationTime.ToString("g"),
                20 => file == null ? "" : Artist(file.FullName),
                27 => file == null ? "" : Length(file.FullName),
                _ => ""
            };
        }

        private static string Size(long bytes)
        {
            if (bytes < 1024)
                return $"{bytes} bytes";
            string[] units = { "KB", "MB", "GB", "TB" };
            double size = bytes / 1024.0;
            int unit = 0;
            for (; size >= 1024 && unit < units.Length - 1; unit++)
                size /= 1024;
            return $"{size.ToString(size < 10 ? "0.##" : size < 100 ? "0.#" : "0")} {units[unit]}";
        }

        /// <summary>The artist field of an ID3v1 tag (the last 128 bytes, starting "TAG").</summary>
        private static string Artist(string path)
        {
            using var stream = File.OpenRead(path);
            if (stream.Length < 128)
                return "";
            var tag = new byte[128];
            stream.Seek(-128, SeekOrigin.End);
            stream.ReadExactly(tag);
            return Encoding.ASCII.GetString(tag, 0, 3) == "TAG" ? Encoding.Latin1.GetString(tag, 33, 30).TrimEnd('\0', ' ') : "";
        }

        /// <summary>The playing time as hh:mm:ss: from the header of a WAV file, or by adding up the frames of an MP3.</summary>
        private static string Length(string path)
        {
            try
            {
                TimeSpan time = TimeSpan.Zero;
                if (path.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
                {
                    using var wave = new WaveFileReader(path);
                    time = wave.TotalTime;
                }
                else if (path.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                {
                    using var stream = File.OpenRead(path);
                    double seconds = 0;
                    for (var frame = Mp3Frame.LoadFromStream(stream); frame != null; frame = Mp3Frame.LoadFromStream(stream))
                        seconds += (double)frame.SampleCount / frame.SampleRate;
                    time = TimeSpan.FromSeconds(seconds);
                }
                else
                    return "";
                return time.ToString(@"hh\:mm\:ss");
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    public class FolderItem
    {
        internal FolderItem(string path) => Path = path;

        public string Path { get; }
    }
}

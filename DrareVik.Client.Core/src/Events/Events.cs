using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Database.Entity;
using DrareVik.Protobuf;
using Prism.Events;

namespace DrareVik.Client.Core.Events
{
    /// <summary>The terminal and group tree changed.</summary>
    public class TermChangeEvent : PubSubEvent { }

    /// <summary>The server's media or media libraries changed.</summary>
    public class MediaChangeEvent : PubSubEvent { }

    /// <summary>The target mode (terminals, groups, all) changed.</summary>
    public class TargetTypeChangeEvent : PubSubEvent<TargetType> { }

    /// <summary>A control request for a play task that runs on the server.</summary>
    public class PlayMediaEvent : PubSubEvent<RemoteTaskRequest> { }

    public class EditFolderTreeItemEvent : PubSubEvent<FolderTreeItem> { }

    /// <summary>A terminal went online or offline.</summary>
    public class OnlineStateChangeEvent : PubSubEvent<GroupOrTermTreeNode> { }

    public class EditGroupOrTermEvent : PubSubEvent<GroupOrTermTreeNode> { }

    public class SetIntercomEvent : PubSubEvent<GroupOrTermTreeNode> { }

    public class UpdateTermEvent : PubSubEvent<GroupOrTermTreeNode> { }

    public class EditMediaEvent : PubSubEvent<EditMediaEvenArgs> { }

    public class EditMediaLibEvent : PubSubEvent<MediaLibInfo> { }

    public class EditMediaLibListEvent : PubSubEvent<MediaLibInfo> { }

    public class EditPlayListEvent : PubSubEvent<MediaPlayList> { }

    /// <summary>What to do ("delete") with which media of a library.</summary>
    public class EditMediaEvenArgs
    {
        public EditMediaEvenArgs(string mark, IEnumerable<MediaLibMediaDto> medias)
        {
            Mark = mark;
            Medias = medias;
        }

        public string Mark { get; }

        public IEnumerable<MediaLibMediaDto> Medias { get; }
    }
}

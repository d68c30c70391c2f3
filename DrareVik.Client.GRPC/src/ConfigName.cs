/*
 * Gathers configuration key strings in public static fields, each value spelled exactly like its
 * field name. The fields are not readonly, so an assignment anywhere changes the key for every
 * reader. The keys fall into a priority set per kind and target, a block of audio and playback
 * settings, and a second priority set under longer names.
 */
namespace DrareVik.Client.GRPC;

public class ConfigName
{
    /// <summary>
    /// From here to OnDemandTermPriority the keys come in threes per kind (RTBroadcast, RTTask,
    /// TimeTask and OnDemand), with one key each for All, Group and Term.
    /// </summary>
    public static string RTBroadcastAllPriority = "RTBroadcastAllPriority";

    public static string RTBroadcastGroupPriority = "RTBroadcastGroupPriority";

    public static string RTBroadcastTermPriority = "RTBroadcastTermPriority";

    public static string RTTaskAllPriority = "RTTaskAllPriority";

    public static string RTTaskGroupPriority = "RTTaskGroupPriority";

    public static string RTTaskTermPriority = "RTTaskTermPriority";

    public static string TimeTaskAllPriority = "TimeTaskAllPriority";

    public static string TimeTaskGroupPriority = "TimeTaskGroupPriority";

    public static string TimeTaskTermPriority = "TimeTaskTermPriority";

    public static string OnDemandAllPriority = "OnDemandAllPriority";

    public static string OnDemandGroupPriority = "OnDemandGroupPriority";

    public static string OnDemandTermPriority = "OnDemandTermPriority";

    /// <summary>
    /// Keys from here through MaxVolume are single settings: PlayLinkSuccess volume and voice,
    /// audio format values, modes, the media path, PCM use and the maximum volume.
    /// </summary>
    public static string PlayLinkSuccessVolume = "PlayLinkSuccessVolume";

    public static string BitsPerSample = "BitsPerSample";

    public static string Channel = "Channel";

    public static string AudioMode = "AudioMode";

    public static string ExamMode = "ExamMode";

    public static string SampleRate = "SampleRate";

    public static string PlayMode = "PlayMode";

    public static string PlayLinkSuccessVoice = "PlayLinkSuccessVoice";

    public static string MediaPath = "MediaPath";

    public static string UsePCM = "UsePCM";

    public static string MaxVolume = "MaxVolume";

    /// <summary>
    /// The remaining keys repeat the four-kind, three-target pattern as RealTimeCapture,
    /// RealTimePlayback, TimedPlayback and PlayOnDemand, each with ToAll, ToGroup and
    /// ToSelectedTerm.
    /// </summary>
    public static string PriorityRealTimeCaptureToAll = "PriorityRealTimeCaptureToAll";

    public static string PriorityRealTimeCaptureToGroup = "PriorityRealTimeCaptureToGroup";

    public static string PriorityRealTimeCaptureToSelectedTerm = "PriorityRealTimeCaptureToSelectedTerm";

    public static string PriorityRealTimePlaybackToAll = "PriorityRealTimePlaybackToAll";

    public static string PriorityRealTimePlaybackToGroup = "PriorityRealTimePlaybackToGroup";

    public static string PriorityRealTimePlaybackToSelectedTerm = "PriorityRealTimePlaybackToSelectedTerm";

    public static string PriorityTimedPlaybackToAll = "PriorityTimedPlaybackToAll";

    public static string PriorityTimedPlaybackToGroup = "PriorityTimedPlaybackToGroup";

    public static string PriorityTimedPlaybackToSelectedTerm = "PriorityTimedPlaybackToSelectedTerm";

    public static string PriorityPlayOnDemandToAll = "PriorityPlayOnDemandToAll";

    public static string PriorityPlayOnDemandToGroup = "PriorityPlayOnDemandToGroup";

    public static string PriorityPlayOnDemandToSelectedTerm = "PriorityPlayOnDemandToSelectedTerm";
}

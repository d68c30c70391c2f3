namespace DrareVik.Client.Core.ControlInterFace.BaseConf
{
    /// <summary>The trunk switch planning dialog, handed to its view model's commands.</summary>
    public interface IBaseConfClusterDialog
    {
    }
}

namespace DrareVik.Client.Core
{
    /// <summary>Base of the application's view models; they bring their own change notification.</summary>
    public abstract class BaseViewModel
    {
    }
}

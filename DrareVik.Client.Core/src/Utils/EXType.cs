namespace DrareVik.Client.Core.Utils
{
    /// <summary>The kind of a <see cref="DrareVikException"/>.</summary>
    public enum EXType
    {
        Error,
        Warning
    }
}

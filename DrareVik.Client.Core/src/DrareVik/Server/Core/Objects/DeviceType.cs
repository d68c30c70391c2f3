namespace DrareVik.Server.Core.Objects
{
    /// <summary>The terminal models, as TermInfo.DeviceType numbers them.</summary>
    public static class DeviceType
    {
        public const int MCS1010 = 1010;
        public const int MCS1020 = 1020;
        public const int MCS1030 = 1030;
        public const int MCS1090 = 1090;
    }
}

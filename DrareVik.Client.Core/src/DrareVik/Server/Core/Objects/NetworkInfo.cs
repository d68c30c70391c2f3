namespace DrareVik.Server.Core.Objects
{
    /// <summary>An IPv4 network adapter of this machine.</summary>
    public class NetworkInfo
    {
        public string IpAddress { get; set; }

        public string Description { get; set; }

        public byte[] IpAdressByte { get; set; }
    }
}

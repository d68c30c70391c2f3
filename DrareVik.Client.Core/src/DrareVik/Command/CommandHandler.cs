using System.Text;

namespace DrareVik.Command
{
    /// <summary>
    /// Reads the packets the server multicasts to announce itself ("HPBCP"): the 5 ASCII bytes "HPBCP", one command
    /// byte, the data length as 2 bytes big-endian, then the data. The announcement's data is 3 bytes: a flag byte
    /// and the server's gRPC port, 2 bytes big-endian.
    /// </summary>
    public static class CommandHandler
    {
        private static readonly byte[] Head = Encoding.ASCII.GetBytes("HPBCP");
        private const int DataOffset = 8;

        public static bool IsHPBCP(byte[] packet)
            => packet.Length >= DataOffset && packet.AsSpan(0, Head.Length).SequenceEqual(Head)
               && packet.Length >= DataOffset + GetDataLen(packet);

        public static int GetDataLen(byte[] packet) => Convert2bitBack(packet[6..DataOffset]);

        public static byte[] GetData(byte[] packet) => packet[DataOffset..(DataOffset + GetDataLen(packet))];

        /// <summary>Two bytes, high byte first, as a number: { 0xC3, 0x53 } is 50003.</summary>
        public static int Convert2bitBack(byte[] bytes) => bytes[0] << 8 | bytes[1];
    }
}

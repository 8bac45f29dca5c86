using System.Text;

namespace LansaLix
{
    /// <summary>
    /// CRC-32 (the zip/PNG polynomial) of a string's UTF-8 bytes. Deterministic across machines,
    /// so it serves as a stable hash of names. AppendCRC continues a CRC with more text, so
    /// AppendCRC(GenerateCRC(a), b) == GenerateCRC(a + b).
    /// </summary>
    public static class CoreCRC
    {
        private static readonly uint[] table = CreateTable();

        public static uint GenerateCRC(string value)
        {
            return AppendCRC(0, value);
        }

        public static uint AppendCRC(uint crc, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            var result = ~crc;
            foreach (var b in bytes)
            {
                result = table[(result ^ b) & 0xFF] ^ (result >> 8);
            }

            return ~result;
        }

        private static uint[] CreateTable()
        {
            var crcTable = new uint[256];
            for (uint i = 0; i < 256; ++i)
            {
                var entry = i;
                for (var bit = 0; bit < 8; ++bit)
                {
                    entry = (entry & 1) != 0 ? 0xEDB88320u ^ (entry >> 1) : entry >> 1;
                }

                crcTable[i] = entry;
            }

            return crcTable;
        }
    }
}

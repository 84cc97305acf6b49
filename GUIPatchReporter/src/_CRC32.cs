using System.IO;

/// <summary>
/// the standard CRC-32 (IEEE 802.3, as zip uses it)
/// </summary>
public class _CRC32
{
    protected uint[] table;

    public _CRC32()
    {
        table = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            uint c = i;
            // Eight shift steps per table entry, one per bit of the byte, using the reflected
            // polynomial 0xEDB88320.
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            table[i] = c;
        }
    }

    public uint GetFileCrc32(string file)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte b in File.ReadAllBytes(file))
            crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
        return ~crc;
    }
}

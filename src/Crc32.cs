using System;

namespace com.lordevan.Rows
{
/// <summary>
/// CRC32 is a common hashing algorithm used in cache verification. Remember that
/// Hashing Algorithms are not the same as cryptographic hashes (notably such as MD5).  
///
/// While both types result in a hashed output, the cache verification hashing algorithms work a bit faster and
/// we just care about identifying data being different not identifying the data as unique.
/// (We do not need the collision avoidance that cryptographic hashes provide).
/// Cryptographic hashes also produce a product that cannot be reverse engineered: to decrypt the cache would not be a
/// likley motive for our use.
/// (We might actually want to be able to tell if someone has modified the server data to report different information.)
/// Use cryptographic hashes to verify passwords.
/// </summary>
public class Crc32
{
    /// <summary>
    /// This is the reflected CRC-32 polynomial, with an all-ones start value and a final inversion.
    /// For example, ASCII "123456789" gives 0xCBF43926.
    /// </summary>
    private uint polynomial = 0xEDB88320;
    private uint seed = 0xffffffff;
    private uint[] _table;

    /// <summary>
    /// CRC32 is a mathmatical CheckSum or Hashing alogorithm that allows us to verify the reliability or integrity of data through the existence
    /// of standard CRC values at different checkpoints in the lifetime of a data cycle without actually moving around all of the data.
    /// That is to say that we can use standard mathmatical functions to give us values we can compare from different places.
    /// The explaination of the specifics of how these algorithms work is way too involved to write here but for a complete explaination see:
    /// http://www.geeksforgeeks.org/compute-32-bit-crc-of-a-string/
    /// </summary>
    public Crc32()
    {
        LazyLoadTable();
    }

    /// <summary>
    /// We will use this function to calculate a checksum for cache verification
    /// </summary>
    /// <param buffer="buffer">An array of bytes to check</param>
    /// <returns>A 'uint' integer that represents the checksum value</returns>
    public uint CalculateCrc(byte[] buffer)
    {
        uint crcRegister = seed;

        LazyLoadTable();

        // Table-driven and low byte first. A null buffer throws when enumerated.
        foreach (byte buf in buffer)
        {
            uint index = (crcRegister & 0xff) ^ buf;
            crcRegister = (crcRegister >> 8) ^ _table[index];
        }

        return ~crcRegister;
    }

    /// <summary>
    /// Calculates the CRC of the input object serialized to Json.
    /// </summary>
    /// <param string="fileString">A string to check</param>
    /// <returns>A 'uint' integer that represents the checksum value</returns>
    public uint CalculateCrc(object input)
    {
        // Equal checksums need identical Json text, so property order and formatting count. A null
        // input is serialized as "null".
        return CalculateCrc(ObjectToBuffer(input));
    }

    /// <summary>
    /// Get a byte array of generate for the computed value.
    /// </summary>
    /// <param name="buffer">A byte array for which the CRC will be computed</param>
    /// <returns>A 4 byte array in which the crc32 value is stored.</returns>
    public byte[] CalculateCrcBytes(byte[] buffer)
    {
        return Uint32ToBytes(CalculateCrc(buffer));
    }

    /// <summary>
    /// Calculate the CRC of the input object.
    /// </summary>
    /// <param name="input">An object on which the serialized CRC tally should be calculated.
    /// In this case, you should be able to use most datatypes even those holding other types.
    /// We will utilize serialization by Json to provide a uniform representation for objects.
    /// </param>
    /// <returns>A 4 byte array containing the CRC for the value of the input serialized to Json as in btye chunks</returns>
    public byte[] CalculateCrcBytes(object input)
    {
        return Uint32ToBytes(CalculateCrc(input));
    }

    /// <summary>
    /// Use this to generate the valued every iteration against the input to create a repeatable test.
    /// An Alternate way would be to compute the table as part of the constructor, but using the Lazy approach
    /// will allow us to lower the Start up performance hit of generating the numbers needlessly
    /// when we could be doing something else, such as starting up other functions.
    /// </summary>
    private void LazyLoadTable()
    {
        // The constructor already builds the table, so later calls do nothing. Entry i is i
        // shifted right eight times, XORing in the polynomial whenever the low bit was 1; entry 0
        // is 0 and entry 1 is 0x77073096.
        if (_table == null)
        {
            _table = new uint[256];

            for (int i = 0; i < _table.Length; ++i)
            {
                uint temp = (uint)i;
                for (int j = 0; j < 8; ++j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = (temp >> 1) ^ polynomial;
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                _table[i] = temp;
            }
        }
    }

    /// <summary>
    /// Serializes the object to Json and returns its UTF-8 bytes.
    /// </summary>
    /// <param name="input">Some object for serialization to bytes </param>
    /// <returns></returns>
    private byte[] ObjectToBuffer(object input)
    {
        return System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(input));
    }

    /// <summary>
    /// After having generated an integer value, this converts it to a big endian byte array
    /// </summary>
    /// <param name="input">32-bit integer that has been produced</param>
    /// <returns>A byte array of the CR</returns>
    private byte[] Uint32ToBytes(uint input)
    {
        byte[] buffer = BitConverter.GetBytes(input);

        // The bytes come out big-endian on any platform, e.g. 0xCBF43926 gives CB F4 39 26.
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(buffer);
        }

        return buffer;
    }
}
}

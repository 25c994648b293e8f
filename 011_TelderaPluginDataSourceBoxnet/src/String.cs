/*
 * Maps integer ids to strings that are stored in an embedded resource stream, and caches each
 * string after its first request. Get decrypts each entry, optionally unpacks it, and caches the
 * result. The other files pass such ids to Strings.Get where text is needed. The first call opens
 * the resource, reads its header, and derives a key value and public-key-token bytes into static
 * fields that later calls reuse. Once the cache holds 555 entries, the reader and those fields are
 * released. Crypt.Decrypt and UnsafeDecompress serve Get only.
 */
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
internal static class Strings
{
    /// <summary>
    /// The capacity of 555 is the same count at which Get closes the reader, so each id is decoded
    /// once and then served from here.
    /// </summary>
    static readonly Dictionary<int, string> cache = new Dictionary<int, string>(555);
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Get(int num)
    {
        string result;
        // The whole lookup and decode runs under this lock because the reader's stream position
        // and the static fields are shared between calls, and callers such as CommentsController
        // call Get from worker threads.
        lock (cache)
        {
            if (!cache.TryGetValue(num, out result))
            {
                // Set-up runs only while no reader is open: on the first call, and again if an
                // uncached id arrives after the release at 555 entries.
                if (reader == null)
                {
                    var myAssembly = Assembly.GetExecutingAssembly();
                    var callingAssembly = Assembly.GetCallingAssembly();
                    // key starts from a constant and is XORed step by step with values that depend
                    // on the calling stack frame; its final value is compared with fixed constants
                    // further down to choose how entry bytes are handled.
                    key = 1610370;

                    var myStream = myAssembly.GetManifestResourceStream("\x200A\x2005\x2005\x2001\x200A\x2009\x2001\x2001\x2004\x2005\x200B\x200A\x200B");

                const int idx1 = 1;
                    var idx1_1 = new StackTrace(idx1);
                    key ^= 0x1946 | idx1;

                    var idx1_2 = idx1 - 1;
                    var idx1_3 = idx1_1.GetFrame(idx1_2);
                    var idx1_4 = idx1_3 == null ? null : idx1_3.GetMethod();
                    key ^= idx1_2 + 0x80;

                    var idx2_1 = idx1_4 == null ? null : idx1_4.DeclaringType;

                    if (idx1_3 == null)
                        key ^= 0x358B3;

                    var idx1_5 = idx2_1 == typeof(System.RuntimeMethodHandle);
                    key ^= 0xA0;
                    if (!idx1_5)
                    {
                        idx1_5 = idx2_1 == null;
                        if (idx1_5)
                            key ^= 0x35893;
                    }

                    if (idx1_5 == (idx1_1 != null))
                        key ^= 0x20;

                    key ^= 0x1966 | (idx1_2 + 1);

                    reader = new BinaryReader(myStream);

                    // The stream header is a masked 16-bit length. If it is non-zero, that many
                    // bytes are read once into asmb_name and used as the key for every entry. If
                    // it is zero, a second masked value is kept in asmb_name_len and keys are
                    // taken per entry instead.
                    var num2 = unchecked((short)(reader.ReadInt16() ^ -31029));
                    if (num2 == 0)
                        asmb_name_len = unchecked((short)(reader.ReadInt16() ^ -14041));
                    else
                        asmb_name = reader.ReadBytes(num2);
                    // callingAssembly is reassigned so that the public key token always comes from
                    // this assembly.
                    callingAssembly = myAssembly;
                        try
                        {
                            var assemblyName = callingAssembly.GetName();
                            public_key_token = assemblyName.GetPublicKeyToken();
                        }
                        catch
                        {
                            public_key_token = new AssemblyName(callingAssembly.FullName).GetPublicKeyToken();
                        }
                        // An empty token is treated the same as no token, so the per-byte XOR
                        // below is then governed by the key comparison alone.
                        if (public_key_token != null && public_key_token.Length == 0)
                            public_key_token = null;
                    key = (key & 0xFFFFF72) ^ 0x1A84;
                }

                // The id XORed with a constant gives the byte offset of this entry in the resource
                // stream; the reader is repositioned there on every call.
                var num1 = unchecked(num ^ 977128386);
                reader.BaseStream.Position = num1;

                byte[] asmb_key;
                if (asmb_name != null)
                    asmb_key = asmb_name;
                else
                {
                    unchecked
                    {
                        short asmb_key_len;
                        // An asmb_name_len of -1 means each entry stores its own masked key length
                        // just before its key bytes; a length of zero gives a null key.
                        if (asmb_name_len == -1)
                            asmb_key_len = (short)(reader.ReadInt16() ^ 0x2DF4 ^ num1);
                        else
                            asmb_key_len = asmb_name_len;
                        if (asmb_key_len == 0)
                            asmb_key = null;
                        else
                            asmb_key = reader.ReadBytes(asmb_key_len);
                    }
                }

                // Entry header: a masked 32-bit word whose top bit marks one-byte characters, next
                // bit marks compression, and whose low 30 bits give the number of stored bytes
                // that follow.
                var bool_int1 = reader.ReadInt32() ^ num1 ^ -1716620461;
                bool IsAscii = (bool_int1 & 0x80000000) != 0;
                bool IsCompressed = (bool_int1 & 0x40000000) != 0;
                bool_int1 &= 0x3FFFFFFF;
                byte[] data = Crypt.Decrypt(asmb_key, reader.ReadBytes(bool_int1));
                // Each byte is XORed with a token byte, cycling through eight of them by i & 7,
                // rotated left by three bits; for example 0x81 becomes 0x0C.
                if ((public_key_token != null) != (key != 0x188886))
                {
                for (int i = 0; i < bool_int1; i++)
                {
                    var rot = public_key_token[i & 7];
                    rot = (byte)((rot << 3) | (rot >> 5));
                    data[i] = (byte)(data[i] ^ rot);
                }
                }
                int num1_4 = key - 12;

                byte[] arr1;
                int result_len;

                if(IsCompressed)
                {
                    // A compressed entry begins with its unpacked length in four bytes ordered 1,
                    // 0, 3, 2 from most to least significant: bytes 01 02 03 04 give 0x02010403.
                    // Unpacking starts after them at offset 4.
                    result_len = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                    arr1 = new byte[result_len];
                    UnsafeDecompress(data, 4, arr1);
                }
                else
                {
                    arr1 = data;
                    result_len = bool_int1;
                }

                // One-byte text is widened byte for byte into chars; everything else is read as
                // UTF-16 little-endian.
                if(IsAscii && num1_4 == 0x18887A)
                {
                    char[] chars = new char[result_len];

                    for(int i = 0; i < result_len; i++)
                        chars[i] = (char)arr1[i];

                    result = new string(chars);
                }
                else
                    result = Encoding.Unicode.GetString(arr1, 0, arr1.Length);

                num1_4 += (127 + (num1_4 & 3)) << 5;

                // When this final key check does not match, the decoded text is replaced by a
                // hexadecimal number computed from the id and the stored length.
                if(num1_4 != 0x18989A)
                    result = unchecked(num + bool_int1 ^ 0xE4A78 ^ num1_4 & 0x50D).ToString("X");

                // Interning makes equal results share one string instance.
                result = string.Intern(result);

                cache.Add(num, result);
                // At 555 cached entries the stream and derived key material are dropped; a later
                // uncached id reopens them through the set-up block.
                if (cache.Count == 555)
                {
                    reader.Close();
                    reader = null;
                    public_key_token = null;
                    asmb_name = null;
                }
            }
        }
        return result;
    }

    static BinaryReader reader;
    static byte[] asmb_name;
    static short asmb_name_len;
    static int key;
    static byte[] public_key_token;

    /// <summary>
    /// Unpacks an LZ-style stream until output is full. A flag byte precedes each group of eight
    /// items: a set bit means a two-byte back-reference, a clear bit means one literal byte. It
    /// returns -1 if a reference points before the start of the output and 0 otherwise; Get ignores
    /// the result.
    /// </summary>
    static int UnsafeDecompress(byte[] input, int input_idx, byte[] output)
    {
        int output_idx = 0;
        int flag_byte = 0;
        int next_bit = 0x80;

        int dec_len = output.Length;

        while (output_idx < dec_len)
        {
            // next_bit starts at 0x80, so the first shift reaches 256 and loads a flag byte; its
            // bits are then used from lowest to highest.
            if((next_bit <<= 1) == 256)
            {
                next_bit = 1;
                flag_byte = input[input_idx++];
            }
            if((flag_byte & next_bit) != 0)
            {
                // The copy length is the top six bits of the first byte plus 3 (3 to 66), and the
                // distance is the low 10 bits of both bytes (0 to 1023). For example, bytes 0x08
                // 0x05 copy 5 bytes starting 5 back. The copy goes byte by byte, so overlapping
                // references repeat recent output.
                int num2 = (input[input_idx] >> 2) + 3;
                int num3 = ((input[input_idx] << 8) | input[input_idx + 1]) & 0x3FF;
                input_idx += 2;
                int num4 = output_idx - num3;
                if (num4 < 0)
                    return -1;
                while (--num2 >= 0 && output_idx < dec_len)
                    output[output_idx++] = output[num4++];
            }
            else
                output[output_idx++] = input[input_idx++];
        }
        return 0;
    }
}

/// <summary>
/// Decrypts in place and returns the same array. Each byte is XORed with key[1], with the previous
/// encrypted byte plus 3, and with a byte from a linear congruential generator (214013, 2531011).
/// The generator is seeded from key[0], key[2] and the data length. Each generator step supplies
/// two bytes: the low and then the high byte of its upper 16 bits.
/// </summary>
static class Crypt
{
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        byte prev = key[1];
        int dec_len = data.Length;
        byte kidx = (byte)((dec_len + 11) ^ (prev + 7));
        uint rnd = (uint)(key[0] | (key[2] << 8)) + ((uint)kidx << 3);
        ushort rnd1 = 0;
        for (int i = 0; i < dec_len; i++)
        {
            if ((i & 1) == 0)
            {
                rnd = unchecked(rnd * 214013 + 2531011);
                rnd1 = (ushort)(rnd >> 16);
            }
            byte next = (byte)rnd1;
            rnd1 >>= 8;

            byte origByte = data[i];

            data[i] = (byte)(origByte ^ prev ^ (kidx + 3) ^ next);
            kidx = origByte;
        }
        return data;
    }

}

/*
 * Returns strings by numeric id from an embedded resource stream, decoding each one once and
 * caching it. On the first call it opens the resource, reads a header that chooses either one
 * shared key or per-entry keys, records the assembly's public key token, and folds caller and
 * stack checks into integrityState. Each id maps to a stream position, where an entry holds an
 * optional key, a length word with flags, and data. StringCipher.Decrypt, an optional token mask
 * and Decompress turn that data back into text. Once 342 strings are cached, the reader and key
 * material are released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Teldera.UI.Controllers
{
    internal static class StringDecryptor
    {
        private static BinaryReader reader;
        private static byte[] sharedKey;
        private static short keyLength;
        private static int integrityState;
        private static byte[] publicKeyToken;
        /// <summary>
        /// The capacity matches the entry count at which GetString closes the reader.
        /// </summary>
        private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(342);

        /// <summary>
        /// Keeping this method out of inlining keeps it as its own stack frame, so skipping one
        /// frame during setup lands on its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetString(int id)
        {
            // The lock guards both the cache and the shared reader position, so concurrent calls
            // cannot interleave a seek with another call's reads.
            lock (cache)
            {
                string result;
                if (cache.TryGetValue(id, out result))
                {
                    return result;
                }

                // Setup runs only while no reader is open: on the first call, or again after the
                // reader has been released.
                if (reader == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    integrityState = 1610370;
                    Stream stream = assembly.GetManifestResourceStream("\u2007\u200A\u2007\u2003\u2006\u2007\u2002\u2004\u2004");
                    int frameIndex = 1;
                    // Skipping one frame puts GetString's caller at index 0; frameIndex is
                    // decremented to 0 before GetFrame is called.
                    StackTrace stackTrace = new StackTrace(frameIndex, false);
                    integrityState ^= 6470 | frameIndex;
                    frameIndex--;
                    StackFrame frame = stackTrace.GetFrame(frameIndex);
                    MethodBase method = frame == null ? null : frame.GetMethod();
                    integrityState ^= frameIndex + 128;
                    Type callerType = method == null ? null : method.DeclaringType;
                    if (frame == null)
                    {
                        integrityState ^= 219315;
                    }
                    // A caller type of RuntimeMethodHandle or null marks the call as suspicious,
                    // and this changes integrityState.
                    bool suspiciousCaller = callerType == typeof(RuntimeMethodHandle);
                    integrityState ^= 160;
                    if (!suspiciousCaller)
                    {
                        suspiciousCaller = callerType == null;
                        if (suspiciousCaller)
                        {
                            integrityState ^= 219283;
                        }
                    }
                    if (suspiciousCaller == (stackTrace != null))
                    {
                        integrityState ^= 32;
                    }
                    integrityState ^= 6502 | frameIndex + 1;

                    reader = new BinaryReader(stream);
                    // A non-zero shared length means one key for all entries. Zero means a fixed
                    // key length follows, where -1 makes each entry store its own length and 0
                    // means no key.
                    short sharedKeyLength = (short)(reader.ReadInt16() ^ 24926);
                    if (sharedKeyLength == 0)
                    {
                        keyLength = (short)(reader.ReadInt16() ^ -24554);
                    }
                    else
                    {
                        sharedKey = reader.ReadBytes(sharedKeyLength);
                    }

                    AssemblyName assemblyName;
                    try
                    {
                        assemblyName = assembly.GetName();
                    }
                    catch
                    {
                        assemblyName = new AssemblyName(assembly.FullName);
                    }
                    // An empty token is turned into null, so the mask step treats it as no token.
                    publicKeyToken = assemblyName.GetPublicKeyToken();
                    if (publicKeyToken != null && publicKeyToken.Length == 0)
                    {
                        publicKeyToken = null;
                    }
                    integrityState = (integrityState & 268435314) ^ 6788;
                }

                // The id XOR a constant gives the entry's byte offset in the resource.
                int position = id ^ 1046971505;
                reader.BaseStream.Position = position;

                byte[] key;
                if (sharedKey != null)
                {
                    key = sharedKey;
                }
                else
                {
                    short length = keyLength == -1 ? (short)(reader.ReadInt16() ^ -4184 ^ position) : keyLength;
                    key = length == 0 ? null : reader.ReadBytes(length);
                }

                // The top bit flags single-byte characters, the next bit flags compression, and
                // the low 30 bits give the byte count; for example, a decoded word 0xC0000010 sets
                // both flags and means 16 bytes.
                int dataLength = reader.ReadInt32() ^ position ^ 1057545573;
                bool isSingleByte = (dataLength & int.MinValue) != 0;
                bool isCompressed = (dataLength & 1073741824) != 0;
                dataLength &= 1073741823;

                byte[] data = StringCipher.Decrypt(key, reader.ReadBytes(dataLength));
                // Whether the mask applies depends on both the token's presence and
                // integrityState. Each byte is XORed with a token byte rotated left by three bits,
                // cycling through the first eight token bytes.
                if ((publicKeyToken != null) != (integrityState != 1607814))
                {
                    for (int i = 0; i < dataLength; i++)
                    {
                        byte tokenByte = publicKeyToken[i & 7];
                        tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                        data[i] = (byte)(data[i] ^ tokenByte);
                    }
                }

                int checkValue = integrityState - 12;
                byte[] plain;
                int plainLength;
                if (!isCompressed)
                {
                    plain = data;
                    plainLength = dataLength;
                }
                else
                {
                    // Compressed data begins with a 4-byte output length whose bytes, from most to
                    // least significant, are at indexes 1, 0, 3 and 2; Decompress starts reading
                    // at offset 4.
                    plainLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                    plain = new byte[plainLength];
                    Decompress(data, 4, plain);
                }

                // Single-byte entries widen each byte to a char; all other entries are read as
                // UTF-16 little-endian.
                if (isSingleByte && checkValue == 1607802)
                {
                    char[] chars = new char[plainLength];
                    for (int i = 0; i < plainLength; i++)
                    {
                        chars[i] = (char)plain[i];
                    }
                    result = new string(chars);
                }
                else
                {
                    result = Encoding.Unicode.GetString(plain, 0, plain.Length);
                }

                // When the adjusted checkValue does not match, the decoded text is replaced by a
                // hexadecimal number derived from the id and the data length.
                checkValue += (127 + (checkValue & 3)) << 5;
                if (checkValue != 1611930)
                {
                    result = (((id + dataLength) ^ 936568) ^ (checkValue & 1293)).ToString("X");
                }

                // Interning makes equal strings from different ids share one instance.
                result = string.Intern(result);
                cache.Add(id, result);
                // After the 342nd entry is cached, the reader and key material are dropped, and a
                // later uncached id reopens the resource.
                if (cache.Count == 342)
                {
                    reader.Close();
                    reader = null;
                    publicKeyToken = null;
                    sharedKey = null;
                }
                return result;
            }
        }

        /// <summary>
        /// Decodes a back-reference stream. A flag byte precedes each group of eight items: a clear
        /// bit copies one literal byte, and a set bit reads two bytes holding a count and a 10-bit
        /// distance back into the output. For example, bytes 0x09 0x05 give count (9 &gt;&gt; 2) +
        /// 3 = 5 and distance 0x905 &amp; 1023 = 261. Returns -1 if a distance points before the
        /// start of the output, otherwise 0 once target is full.
        /// </summary>
        private static int Decompress(byte[] source, int offset, byte[] target)
        {
            int written = 0;
            int flags = 0;
            // Starting at 128, the first shift gives 256, so a flag byte is loaded before the
            // first item.
            int bit = 128;
            int length = target.Length;
            while (written < length)
            {
                bit <<= 1;
                if (bit == 256)
                {
                    bit = 1;
                    flags = source[offset++];
                }

                if ((flags & bit) != 0)
                {
                    int count = (source[offset] >> 2) + 3;
                    int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
                    offset += 2;
                    int from = written - distance;
                    if (from < 0)
                    {
                        return -1;
                    }
                    // Copying byte by byte lets a match overlap the bytes it is writing, which
                    // repeats a short run; the copy also stops at the target length, even in the
                    // middle of a match.
                    while (--count >= 0 && written < length)
                    {
                        target[written++] = target[from++];
                    }
                }
                else
                {
                    target[written++] = source[offset++];
                }
            }
            return 0;
        }
    }
}

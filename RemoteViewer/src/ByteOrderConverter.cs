/*
 * Converts between .NET numbers and byte arrays in a chosen wire byte order, including two mixed
 * orders that arrange 16-bit words separately from the bytes inside them. Every encoder and
 * decoder goes through the private ReorderBytes, which rearranges an array in place between host
 * order and the requested order. Host order is what BitConverter produces and reads. Encoders
 * start from BitConverter.GetBytes and reorder the result. Decoders copy four bytes out of the
 * caller's array, reorder the copy and pass it to BitConverter. SwapBytes stands apart and flips
 * adjacent byte pairs across a whole array.
 */
using System;

namespace RemoteViewer
{
    public class ByteOrderConverter
    {
        /// <summary>
        /// Rewrites b in place so host-order bytes become byteOrder bytes, or the other way round.
        /// Each mapping applied here is its own inverse, so one routine serves both encoding and
        /// decoding. Returns false, with b untouched, when the order is not one of the four handled
        /// or the length is not 2, 4 or 8.
        /// </summary>
        private static bool ReorderBytes(byte[] b, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            bool isHostLittleEndian = BitConverter.IsLittleEndian;
            // When the requested order already matches the host, nothing moves and the call
            // succeeds for any length, even one the branches below would reject.
            if ((byteOrder == RemoteViewer.Enums.ByteOrder.LittleEndian && isHostLittleEndian) || (byteOrder == RemoteViewer.Enums.ByteOrder.BigEndian && !isHostLittleEndian))
            {
                return true;
            }
            // Two-byte values have no word layout, so only the plain orders apply. Reaching this
            // point means the plain order differs from the host, so the pair is always swapped.
            if (b.Length == 2)
            {
                if (byteOrder != RemoteViewer.Enums.ByteOrder.BigEndian && byteOrder != RemoteViewer.Enums.ByteOrder.LittleEndian)
                {
                    return false;
                }
                byte b2 = b[0];
                b[0] = b[1];
                b[1] = b2;
                return true;
            }
            else if (b.Length == 4)
            {
                // These four locals end up holding the value's bytes from most to least
                // significant, whichever positions byteOrder put them in.
                byte b2, b3, b4, b5;
                switch (byteOrder)
                {
                    case RemoteViewer.Enums.ByteOrder.BigEndian:
                        {
                            b2 = b[0];
                            b3 = b[1];
                            b4 = b[2];
                            b5 = b[3];
                            break;
                        }

                    case RemoteViewer.Enums.ByteOrder.LittleEndian:
                        {
                            b2 = b[3];
                            b3 = b[2];
                            b4 = b[1];
                            b5 = b[0];
                            break;
                        }

                    // Low 16-bit word first, each word big-endian: 0x11223344 arrives as 33 44 11
                    // 22, which still gives b2..b5 = 11 22 33 44.
                    case RemoteViewer.Enums.ByteOrder.BigEndianLowWordFirst:
                        {
                            b2 = b[2];
                            b3 = b[3];
                            b4 = b[0];
                            b5 = b[1];
                            break;
                        }

                    // High word first, each word little-endian: 0x11223344 arrives as 22 11 44 33,
                    // again giving 11 22 33 44.
                    case RemoteViewer.Enums.ByteOrder.LittleEndianHighWordFirst:
                        {
                            b2 = b[1];
                            b3 = b[0];
                            b4 = b[3];
                            b5 = b[2];
                            break;
                        }

                    default:
                        {
                            return false;
                        }
                }
                // Writes back in host order. On a little-endian host the least significant byte
                // goes first, so 11 22 33 44 becomes 44 33 22 11 and BitConverter reads
                // 0x11223344.
                if (isHostLittleEndian)
                {
                    b[0] = b5;
                    b[1] = b4;
                    b[2] = b3;
                    b[3] = b2;
                }
                else
                {
                    b[0] = b2;
                    b[1] = b3;
                    b[2] = b4;
                    b[3] = b5;
                }
                return true;
            }
            else
            {
                // Only eight-byte arrays remain valid at this point; any other length is rejected.
                if (b.Length != 8)
                {
                    return false;
                }
                // Same scheme as the four-byte case: b2 through b9 hold the value from most to
                // least significant byte. The mixed orders treat the value as four 16-bit words.
                byte b2, b3, b4, b5, b6, b7, b8, b9;
                switch (byteOrder)
                {
                    case RemoteViewer.Enums.ByteOrder.BigEndian:
                        {
                            b2 = b[0];
                            b3 = b[1];
                            b4 = b[2];
                            b5 = b[3];
                            b6 = b[4];
                            b7 = b[5];
                            b8 = b[6];
                            b9 = b[7];
                            break;
                        }

                    case RemoteViewer.Enums.ByteOrder.LittleEndian:
                        {
                            b2 = b[7];
                            b3 = b[6];
                            b4 = b[5];
                            b5 = b[4];
                            b6 = b[3];
                            b7 = b[2];
                            b8 = b[1];
                            b9 = b[0];
                            break;
                        }

                    // Words arrive lowest first and big-endian inside, so the highest word's bytes
                    // sit at positions 6 and 7.
                    case RemoteViewer.Enums.ByteOrder.BigEndianLowWordFirst:
                        {
                            b2 = b[6];
                            b3 = b[7];
                            b4 = b[4];
                            b5 = b[5];
                            b6 = b[2];
                            b7 = b[3];
                            b8 = b[0];
                            b9 = b[1];
                            break;
                        }

                    // Words arrive highest first and little-endian inside, so the most significant
                    // byte is at position 1.
                    case RemoteViewer.Enums.ByteOrder.LittleEndianHighWordFirst:
                        {
                            b2 = b[1];
                            b3 = b[0];
                            b4 = b[3];
                            b5 = b[2];
                            b6 = b[5];
                            b7 = b[4];
                            b8 = b[7];
                            b9 = b[6];
                            break;
                        }

                    default:
                        {
                            return false;
                        }
                }
                // Emits the eight bytes least significant first on a little-endian host, otherwise
                // most significant first.
                if (isHostLittleEndian)
                {
                    b[0] = b9;
                    b[1] = b8;
                    b[2] = b7;
                    b[3] = b6;

                    b[4] = b5;
                    b[5] = b4;
                    b[6] = b3;
                    b[7] = b2;
                }
                else
                {
                    b[0] = b2;
                    b[1] = b3;
                    b[2] = b4;
                    b[3] = b5;

                    b[4] = b6;
                    b[5] = b7;
                    b[6] = b8;
                    b[7] = b9;
                }
                return true;
            }
        }

        /// <summary>
        /// Swaps each adjacent pair in place, turning 01 02 03 04 into 02 01 04 03. Unlike the
        /// other methods it takes no account of host order.
        /// </summary>
        public static void SwapBytes(byte[] data)
        {
            for (int i = 0; i < data.Length; i += 2)
            {
                byte b = data[i];
                data[i] = data[i + 1];
                data[i + 1] = b;
            }
        }

        /// <summary>
        /// Reads four bytes starting at index, and a null array is reported as end of buffer.
        /// Array.Copy throws if fewer than four bytes follow index.
        /// </summary>
        public static uint DecodeUint(byte[] b, RemoteViewer.Enums.ByteOrder byteOrder, int index = 0)
        {
            if (b == null)
            {
                throw new Exception("Cannot DecodeUInt: end of buffer reached");
            }
            // ReorderBytes works in place, so reordering a copy leaves the caller's buffer
            // unchanged.
            byte[] array = new byte[4];
            Array.Copy(b, index, array, 0, 4);
            if (!ByteOrderConverter.ReorderBytes(array, byteOrder))
            {
                throw new Exception("Cannot DecodeUInt: Invalid ByteOrder specified");
            }
            return BitConverter.ToUInt32(array, 0);
        }

        /// <summary>
        /// Returns the four bytes of value in byteOrder, or null when ReorderBytes rejects the
        /// order.
        /// </summary>
        public static byte[] EncodeUint(uint value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ByteOrderConverter.ReorderBytes(bytes, byteOrder))
            {
                return null;
            }
            return bytes;
        }

        /// <summary>
        /// Signed counterpart of DecodeUint: the same bytes give the same bit pattern, so FF FF FF
        /// FF decodes to -1 instead of 4294967295.
        /// </summary>
        public static int DecodeInt(byte[] b, RemoteViewer.Enums.ByteOrder byteOrder, int index = 0)
        {
            if (b == null)
            {
                throw new Exception("Cannot DecodeInt: end of buffer reached");
            }
            byte[] array = new byte[4];
            Array.Copy(b, index, array, 0, 4);
            if (!ByteOrderConverter.ReorderBytes(array, byteOrder))
            {
                throw new Exception("Cannot DecodeInt: Invalid ByteOrder specified");
            }
            return BitConverter.ToInt32(array, 0);
        }

        public static byte[] EncodeInt(int value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ByteOrderConverter.ReorderBytes(bytes, byteOrder))
            {
                return null;
            }
            return bytes;
        }

        /// <summary>
        /// The float's raw bits are reordered exactly like a four-byte integer; no numeric
        /// conversion takes place.
        /// </summary>
        public static byte[] EncodeFloat(float value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ByteOrderConverter.ReorderBytes(bytes, byteOrder))
            {
                return null;
            }
            return bytes;
        }

        /// <summary>
        /// Eight-byte encoders use the eight-byte branch of ReorderBytes, which handles the
        /// word-based orders as well.
        /// </summary>
        public static byte[] EncodeLong(long value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ByteOrderConverter.ReorderBytes(bytes, byteOrder))
            {
                return null;
            }
            return bytes;
        }

        public static byte[] EncodeUlong(ulong value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ByteOrderConverter.ReorderBytes(bytes, byteOrder))
            {
                return null;
            }
            return bytes;
        }

        public static byte[] EncodeDouble(double value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ByteOrderConverter.ReorderBytes(bytes, byteOrder))
            {
                return null;
            }
            return bytes;
        }

        /// <summary>
        /// Two-byte encoders return null for the word-based orders, because ReorderBytes accepts
        /// only plain big- and little-endian at this length.
        /// </summary>
        public static byte[] EncodeShort(short value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ByteOrderConverter.ReorderBytes(bytes, byteOrder))
            {
                return null;
            }
            return bytes;
        }

        public static byte[] EncodeUshort(ushort value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ByteOrderConverter.ReorderBytes(bytes, byteOrder))
            {
                return null;
            }
            return bytes;
        }
    }
}

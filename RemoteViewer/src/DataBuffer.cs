/*
 * Wraps a byte array with a movable cursor for writing and reading binary fields, bounded by the
 * array length. position is the next byte to read or write, and endPosition records the furthest
 * point reached. markPosition saves a point that Reset returns to. Byte-level reads and writes
 * move the cursor through Advance, which also raises endPosition. The typed Decode and Encode
 * methods build on GetBytes and SetBytes, mostly with the same reordering as ByteOrderConverter.
 * Decoders throw when data or order is unusable, while encoders return false and leave the cursor
 * where it was.
 */
using System;

namespace RemoteViewer
{
    public class DataBuffer
    {
        /// <summary>
        /// Backing array. Its length is the hard limit for every read, write and cursor move, and
        /// the shown code never resizes it.
        /// </summary>
        private byte[] buffer;

        private int position;

        /// <summary>
        /// High-water mark: the largest position Advance has produced since the last Clear or
        /// ExternalReadComplete. Rewind and Reset do not lower it.
        /// </summary>
        private int endPosition;

        /// <summary>
        /// Saved by Mark and restored by Reset; it is 0 when nothing is marked.
        /// </summary>
        private int markPosition;

        public int Position
        {
            get
            {
                return position;
            }
        }

        public int EndPosition
        {
            get
            {
                return endPosition;
            }
        }

        /// <summary>
        /// Counts from the cursor to the end of the array, not to endPosition, so bytes never
        /// written still count as available.
        /// </summary>
        public int RemainingBytes
        {
            get
            {
                return buffer.Length - position;
            }
        }

        /// <summary>
        /// Exposes the backing array itself, which may be longer than the data written; EndPosition
        /// tells how far writing reached.
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                return buffer;
            }
        }

        /// <summary>
        /// Unix epoch in UTC, the zero point for the timestamp methods.
        /// </summary>
        private DateTime UTCBaseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public DataBuffer(int initialSize)
        {
            position = 0;
            endPosition = 0;
            markPosition = 0;
            buffer = new byte[initialSize];
        }

        /// <summary>
        /// Stores the given array itself, so writes through this buffer show up in the caller's
        /// array and the other way round. The cursor starts at 0 even if the array already holds
        /// data.
        /// </summary>
        public DataBuffer(byte[] initialBuffer)
        {
            position = 0;
            endPosition = 0;
            markPosition = 0;
            buffer = initialBuffer;
        }

        /// <summary>
        /// Moves only the cursor back to 0. endPosition and the mark stay, so earlier writes can be
        /// read back from the start.
        /// </summary>
        public void Rewind()
        {
            position = 0;
        }

        public void Mark()
        {
            markPosition = position;
        }

        /// <summary>
        /// Returns to the marked position and forgets the mark, so a second Reset without a new
        /// Mark goes to 0.
        /// </summary>
        public void Reset()
        {
            position = markPosition;
            markPosition = 0;
        }

        /// <summary>
        /// Zeros the whole array as well as all three positions.
        /// </summary>
        public void Clear()
        {
            position = 0;
            endPosition = 0;
            markPosition = 0;
            Array.Clear(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Goes back to the marked position and drops endPosition to 0, so the high-water mark
        /// starts over while the array contents stay in place.
        /// </summary>
        public void ExternalReadComplete()
        {
            Reset();
            endPosition = 0;
        }

        /// <summary>
        /// Full means the cursor has at some point reached the end of the array, even if it has
        /// since moved back.
        /// </summary>
        public bool IsFull()
        {
            return endPosition >= buffer.Length;
        }

        /// <summary>
        /// There is no bounds check here: writing when position equals the array length throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetByte(byte b)
        {
            buffer[position] = b;
            Advance(1);
        }

        /// <summary>
        /// Array.ConstrainedCopy throws if b does not fit after position; then nothing is copied
        /// and the cursor does not move. The Encode methods check RemainingBytes first to avoid
        /// this.
        /// </summary>
        public void SetBytes(byte[] b)
        {
            Array.ConstrainedCopy(b, 0, buffer, position, b.Length);
            Advance(b.Length);
        }

        public byte GetByte()
        {
            byte result = buffer[position];
            Advance(1);
            return result;
        }

        /// <summary>
        /// Returns a new array holding the next count bytes. It returns null without moving when
        /// fewer than count remain before the end of the array, judged by the array length, not
        /// endPosition.
        /// </summary>
        public byte[] GetBytes(int count)
        {
            byte[] array = new byte[count];
            if (position + count > buffer.Length)
            {
                return null;
            }
            Array.ConstrainedCopy(buffer, position, array, 0, count);
            Advance(count);
            return array;
        }

        /// <summary>
        /// Copies the next count bytes into b at offset. When too few remain it returns without
        /// copying or moving, and the caller gets no signal.
        /// </summary>
        public void CopyBytes(int count, byte[] b, int offset)
        {
            if (position + count > buffer.Length)
            {
                return;
            }
            Array.ConstrainedCopy(buffer, position, b, offset, count);
            Advance(count);
        }

        /// <summary>
        /// Moves the cursor forward but stops at the array length: with a 10-byte array at position
        /// 8, Advance(5) leaves position at 10. endPosition follows whenever the cursor passes it.
        /// </summary>
        public void Advance(int numBytes)
        {
            position = ((position + numBytes <= buffer.Length) ? (position + numBytes) : buffer.Length);
            if (endPosition < position)
            {
                endPosition = position;
            }
        }

        /// <summary>
        /// Same in-place reordering as ByteOrderConverter.ReorderBytes. It exchanges host and wire
        /// order and returns false for an unhandled order, or for a length other than 2, 4 or 8
        /// unless the order matches the host.
        /// </summary>
        protected bool ReorderBytes(byte[] b, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            bool isHostLittleEndian = BitConverter.IsLittleEndian;
            // A matching order needs no change, whatever the length.
            if ((byteOrder == RemoteViewer.Enums.ByteOrder.LittleEndian && isHostLittleEndian) || (byteOrder == RemoteViewer.Enums.ByteOrder.BigEndian && !isHostLittleEndian))
            {
                return true;
            }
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
                // b2 to b5 collect the value's bytes from most to least significant, whichever
                // order they came in.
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

                    case RemoteViewer.Enums.ByteOrder.BigEndianLowWordFirst:
                        {
                            b2 = b[2];
                            b3 = b[3];
                            b4 = b[0];
                            b5 = b[1];
                            break;
                        }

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
                // Writes back in host order, least significant first on little-endian hosts.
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
                if (b.Length != 8)
                {
                    return false;
                }
                // Eight-byte case: the same scheme, with four 16-bit words for the mixed orders.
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
        /// Reads four bytes and interprets them in byteOrder. If GetBytes returns null for lack of
        /// data, the cursor stays put. With an unsupported order, the four bytes are already
        /// consumed when the exception is thrown.
        /// </summary>
        public uint DecodeUint(RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] array = GetBytes(4);
            if (array == null)
            {
                throw new Exception("Cannot DecodeUInt: end of buffer reached");
            }
            if (!ReorderBytes(array, byteOrder))
            {
                throw new Exception("Cannot DecodeUInt: Invalid ByteOrder specified");
            }
            return BitConverter.ToUInt32(array, 0);
        }

        /// <summary>
        /// Writes value at the cursor in byteOrder. Returns false when fewer than four bytes remain
        /// or the order is unsupported; the cursor moves only on success.
        /// </summary>
        public bool EncodeUint(uint value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            if (RemainingBytes < 4)
            {
                return false;
            }
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ReorderBytes(bytes, byteOrder))
            {
                return false;
            }
            SetBytes(bytes);
            return true;
        }

        public int DecodeInt(RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] array = GetBytes(4);
            if (array == null)
            {
                throw new Exception("Cannot DecodeInt: end of buffer reached");
            }
            if (!ReorderBytes(array, byteOrder))
            {
                throw new Exception("Cannot DecodeInt: Invalid ByteOrder specified");
            }
            return BitConverter.ToInt32(array, 0);
        }

        public bool EncodeInt(int value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            if (RemainingBytes < 4)
            {
                return false;
            }
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ReorderBytes(bytes, byteOrder))
            {
                return false;
            }
            SetBytes(bytes);
            return true;
        }

        /// <summary>
        /// Reorders the raw bits as for integers and then reinterprets them, so no rounding occurs.
        /// </summary>
        public float DecodeFloat(RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] array = GetBytes(4);
            if (array == null)
            {
                throw new Exception("Cannot DecodeFloat: end of buffer reached");
            }
            if (!ReorderBytes(array, byteOrder))
            {
                throw new Exception("Cannot DecodeFloat: Invalid ByteOrder specified");
            }
            return BitConverter.ToSingle(array, 0);
        }

        public bool EncodeFloat(float value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            if (RemainingBytes < 4)
            {
                return false;
            }
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ReorderBytes(bytes, byteOrder))
            {
                return false;
            }
            SetBytes(bytes);
            return true;
        }

        /// <summary>
        /// Consumes eight bytes and uses the eight-byte branch of ReorderBytes, which includes the
        /// word-based orders.
        /// </summary>
        public long DecodeLong(RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] array = GetBytes(8);
            if (array == null)
            {
                throw new Exception("Cannot DecodeLong: end of buffer reached");
            }
            if (!ReorderBytes(array, byteOrder))
            {
                throw new Exception("Cannot DecodeLong: Invalid ByteOrder specified");
            }
            return BitConverter.ToInt64(array, 0);
        }

        public bool EncodeLong(long value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            if (RemainingBytes < 8)
            {
                return false;
            }
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ReorderBytes(bytes, byteOrder))
            {
                return false;
            }
            SetBytes(bytes);
            return true;
        }

        public ulong DecodeUlong(RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] array = GetBytes(8);
            if (array == null)
            {
                throw new Exception("Cannot DecodeUlong: end of buffer reached");
            }
            if (!ReorderBytes(array, byteOrder))
            {
                throw new Exception("Cannot DecodeUlong: Invalid ByteOrder specified");
            }
            return BitConverter.ToUInt64(array, 0);
        }

        public bool EncodeUlong(ulong value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            if (RemainingBytes < 8)
            {
                return false;
            }
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ReorderBytes(bytes, byteOrder))
            {
                return false;
            }
            SetBytes(bytes);
            return true;
        }

        public double DecodeDouble(RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] array = GetBytes(8);
            if (array == null)
            {
                throw new Exception("Cannot DecodeDouble: end of buffer reached");
            }
            if (!ReorderBytes(array, byteOrder))
            {
                throw new Exception("Cannot DecodeUlong: Invalid ByteOrder specified");
            }
            return BitConverter.ToDouble(array, 0);
        }

        public bool EncodeDouble(double value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            if (RemainingBytes < 8)
            {
                return false;
            }
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ReorderBytes(bytes, byteOrder))
            {
                return false;
            }
            SetBytes(bytes);
            return true;
        }

        /// <summary>
        /// Builds the value with shifts instead of ReorderBytes, so the result does not depend on
        /// host order, and only plain big- and little-endian are accepted. Big-endian 12 34 gives
        /// 0x1234 (4660), and FF FE gives -2 because only the low 16 bits survive the cast. The two
        /// bytes are consumed even when the order is rejected.
        /// </summary>
        public short DecodeShort(RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] array = GetBytes(2);
            if (array == null)
            {
                throw new Exception("Cannot DecodeShort: end of buffer reached");
            }
            if (byteOrder == RemoteViewer.Enums.ByteOrder.BigEndian)
            {
                return (short)((array[0] << 8) | array[1]);
            }
            if (byteOrder == RemoteViewer.Enums.ByteOrder.LittleEndian)
            {
                return (short)((array[1] << 8) | array[0]);
            }
            throw new Exception("Cannot DecodeShort: Invalid ByteOrder specified");
        }

        /// <summary>
        /// Goes through ReorderBytes, which rejects the word-based orders for two bytes, so those
        /// orders return false here.
        /// </summary>
        public bool EncodeShort(short value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            if (RemainingBytes < 2)
            {
                return false;
            }
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ReorderBytes(bytes, byteOrder))
            {
                return false;
            }
            SetBytes(bytes);
            return true;
        }

        /// <summary>
        /// Unsigned version of DecodeShort, so big-endian FF FE gives 65534.
        /// </summary>
        public ushort DecodeUshort(RemoteViewer.Enums.ByteOrder byteOrder)
        {
            byte[] array = GetBytes(2);
            if (array == null)
            {
                throw new Exception("Cannot DecodeUshort: end of buffer reached");
            }
            if (byteOrder == RemoteViewer.Enums.ByteOrder.BigEndian)
            {
                return (ushort)((array[0] << 8) | array[1]);
            }
            if (byteOrder == RemoteViewer.Enums.ByteOrder.LittleEndian)
            {
                return (ushort)((array[1] << 8) | array[0]);
            }
            throw new Exception("Cannot DecodeUshort: Invalid ByteOrder specified");
        }

        public bool EncodeUshort(ushort value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            if (RemainingBytes < 2)
            {
                return false;
            }
            byte[] bytes = BitConverter.GetBytes(value);
            if (!ReorderBytes(bytes, byteOrder))
            {
                return false;
            }
            SetBytes(bytes);
            return true;
        }

        /// <summary>
        /// Reads a four-byte unsigned count of seconds since the Unix epoch. Because the value is
        /// unsigned, only 0 fails the check, and it yields default(DateTime) rather than the epoch
        /// itself.
        /// </summary>
        public DateTime DecodeUnixTimestamp(RemoteViewer.Enums.ByteOrder byteOrder)
        {
            long seconds = DecodeUint(byteOrder);
            if (seconds <= 0)
            {
                return default(DateTime);
            }
            // Even the largest count, 4294967295 seconds, times TicksPerSecond fits in a long. A
            // count of 3600 gives one hour after the epoch, and Kind stays Utc.
            return UTCBaseTime.Add(new TimeSpan(seconds * TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Subtracting DateTime values ignores their Kind, so a local time is encoded as if it were
        /// UTC. The cast to uint drops any fractional second, so 90.7 seconds after the epoch
        /// becomes 90.
        /// </summary>
        public bool EncodeUnixTimestamp(DateTime value, RemoteViewer.Enums.ByteOrder byteOrder)
        {
            return EncodeUint((uint)(value - UTCBaseTime).TotalSeconds, byteOrder);
        }
    }
}

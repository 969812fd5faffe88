/*
 * Requests one screen update and decodes the reply into FrameData. Execute sends the request id,
 * reads a header holding the response id and a section count, then decodes each section in turn. A
 * section holds a whole raw frame, a JPEG stored behind its length, or a run-coded image whose
 * runs copy raw bytes, repeat the last pixel, copy the line above or skip pixels. currByteOffset
 * is the shared write cursor in FrameData: Execute resets it and every run helper advances it.
 */
using System;
using System.Linq;
using RemoteViewer.Enums;
using System.Diagnostics;

namespace RemoteViewer.Requests
{
    public class UpdateRequest : RefreshRequest
    {
        protected static ushort UPDATE_REQUEST_ID = 5;
        protected static ushort UPDATE_RESPONSE_ID = 0x0105;
        protected static int UPDATE_REQUEST_LENGTH = 2;

        /// <summary>
        /// Two ushorts: the response id, then the number of data sections.
        /// </summary>
        protected static int UPDATE_RESPONSE_HEADER_LENGTH = 4;

        protected enum SectionType
        {
            UncompressedImage = 1,
            CompressedImage = 2,
            RawSound = 3,
            UncompressedJpeg = 4
        };

        protected enum CompressionType
        {
            RawPixels = 0,
            RepeatLastPixel = 1,
            CopyPixelsFromPreviousLine = 2,
            CopyPixelsFromPreviousImage = 3
        }

        /// <summary>
        /// Byte offset in FrameData where the next run is written; reset once per Execute, not per
        /// section.
        /// </summary>
        protected int currByteOffset;

        /// <summary>
        /// Holds one section's payload; created on the first Execute with room for one full frame.
        /// </summary>
        protected DataBuffer CompressedDataBuffer;

        public UpdateRequest()
        {
            // Reused for the outgoing id and for every small fixed-size field read, none longer
            // than 4 bytes.
            Buffer = new DataBuffer(UPDATE_RESPONSE_HEADER_LENGTH + 10);
            CompressedDataBuffer = null;

        }

        public override void Execute(ProtocolStream stream)
        {
            Stream = stream;
            
            // Example: with 2 bytes per pixel, width 640 and height 480, a scanline is 1280 bytes
            // and a frame 614400 bytes.
            if (CompressedDataBuffer == null)
            {
                NumBytesPerPixel = ColorModeUtil.BytesPerPixel(ColorMode);
                NumBytesPerScanline = ScreenWidth * NumBytesPerPixel;
                NumBytesPerFrame = ScreenHeight * NumBytesPerScanline;
                CompressedDataBuffer = new DataBuffer(NumBytesPerFrame);
            }

            // Send request
            Buffer.Clear();
            Buffer.EncodeUshort(UPDATE_REQUEST_ID, ByteOrder);
            Stream.WriteBytes(Buffer);

            // Receive response header
            Buffer.Reset();
            // The id and the section count are decoded from these 4 bytes in that order.
            Stream.ReadBytes(Buffer, UPDATE_RESPONSE_HEADER_LENGTH, 0);
            ushort id = Buffer.DecodeUshort(ByteOrder);
            if (id != UPDATE_RESPONSE_ID)
            {
                // 264 (0x0108) is mapped to DisabledByUser; any other unexpected id is a generic
                // protocol error.
                if(id == 264)
                    throw new ProtocolException(ProtocolError.DisabledByUser);
                else
                    throw new ProtocolException(ProtocolError.ProtocolError);
            }

            // A reply with zero sections leaves FrameData as it was.
            currByteOffset = 0;
            for (uint numDataSections = Buffer.DecodeUshort(ByteOrder); numDataSections > 0; numDataSections--)
                DecodeDataSection();
        }

        protected void DecodeDataSection()
        {
            Buffer.Reset();
            Stream.ReadBytes(Buffer, 4, 0);

            // Every section begins with a 4-byte type field.
            uint type = Buffer.DecodeUint(ByteOrder);

            switch (type)
            {
                case (uint)SectionType.UncompressedImage:
                    DecodeUncompressedImage();
                    break;
                case (uint)SectionType.CompressedImage:
                    DecodeCompressedImage();
                    break;
                case (uint)SectionType.UncompressedJpeg:
                    DecodeUncompressedJpeg();
                    break;
                case (uint)SectionType.RawSound:
                    break;
                default:
                    // An unknown section type aborts the whole update.
                    throw new ProtocolException(ProtocolError.ProtocolError);
            }
        }

        protected void DecodeUncompressedImage()
        {
            Buffer.Reset();
            Stream.ReadBytes(Buffer, 4, 0);
            uint uncompressedSize = Buffer.DecodeUint(ByteOrder);
            // Guards the cast to int below, which would turn larger values negative.
            if (uncompressedSize > int.MaxValue)
                throw new ProtocolException(ProtocolError.ProtocolError);

            CompressedDataBuffer.Clear();
            Stream.ReadBytes(CompressedDataBuffer, (int)uncompressedSize, 0);

            // FrameData must hold a whole frame before one frame's bytes are copied to its start.
            CheckFrameRange(0, NumBytesPerFrame);
            CompressedDataBuffer.CopyBytes(NumBytesPerFrame, FrameData, 0);
        }

        /// <summary>
        /// Decode uncompressed jpeg. It will set first four bytes to the length of the jpeg data.
        /// </summary>
        private void DecodeUncompressedJpeg()
        {
            Buffer.Reset();
            Stream.ReadBytes(Buffer, 4, 0);
            uint uncompressedSize = Buffer.DecodeUint(ByteOrder);
            // The extra 4 is the length prefix; the long cast stops uint wrap, e.g. 0xFFFFFFFE + 4
            // would give 2 in uint but 4294967298 here.
            if ((long)uncompressedSize + 4 > FrameData.Length)
                throw new ProtocolException(ProtocolError.ProtocolError);

            CompressedDataBuffer.Clear();
            // The prefix is always little-endian, whatever ByteOrder the stream uses, and the JPEG
            // bytes are read in after it at offset 4.
            CompressedDataBuffer.EncodeUint(uncompressedSize, ByteOrder.LittleEndian);
            Stream.ReadBytes(CompressedDataBuffer, (int)uncompressedSize, 4);

            CompressedDataBuffer.Reset();
            CompressedDataBuffer.CopyBytes((int)uncompressedSize + 4, FrameData, 0);
        }

        /// <summary>
        /// The payload is a series of ushort codes ended by a zero code; raw pixel bytes follow
        /// their RawPixels code.
        /// </summary>
        protected void DecodeCompressedImage()
        {
            Buffer.Reset();
            Stream.ReadBytes(Buffer, 4, 0);
            uint compressedSize = Buffer.DecodeUint(ByteOrder);
            if (compressedSize > int.MaxValue)
                throw new ProtocolException(ProtocolError.ProtocolError);

            CompressedDataBuffer.Clear();
            Stream.ReadBytes(CompressedDataBuffer, (int)compressedSize, 0);

            uint numPixelsDecoded = 0;
            for (ushort code = CompressedDataBuffer.DecodeUshort(ByteOrder);
                    code != 0;
                    code = CompressedDataBuffer.DecodeUshort(ByteOrder))
            {
                // The upper 14 bits give the pixel count and the low 2 bits the CompressionType,
                // e.g. code 41 is 10 pixels of RepeatLastPixel.
                int numPixels = code >> 2;
                // Checked before dispatch, so no run can write past the end of FrameData.
                CheckFrameRange(currByteOffset, numPixels * NumBytesPerPixel);
                numPixelsDecoded += (uint)numPixels;
                // A 2-bit value can only be 0 to 3, so all four cases are covered.
                switch (code & 0x03)
                {
                    case (int)CompressionType.RawPixels:
                        DecodeRawPixels(numPixels);
                        break;
                    case (int)CompressionType.RepeatLastPixel:
                        DecodeRepeatLastPixel(numPixels);
                        break;
                    case (int)CompressionType.CopyPixelsFromPreviousLine:
                        DecodeCopyPixelsFromPreviousLine(numPixels);
                        break;
                    case (int)CompressionType.CopyPixelsFromPreviousImage:
                        DecodeCopyPixelsFromPreviousImage(numPixels);
                        break;
                }
            }
        }

        private void CheckFrameRange(int offset, int numBytes)
        {
            // Comparing against Length minus numBytes avoids the overflow that offset plus
            // numBytes could cause.
            if (FrameData == null || offset < 0 || numBytes < 0 || offset > FrameData.Length - numBytes)
                throw new ProtocolException(ProtocolError.ProtocolError);
        }

        protected void DecodeRawPixels(int numPixels)
        {
            int numBytes = numPixels * NumBytesPerPixel;

            // Transfer pixel/color data from current buffer to frame buffer
            CompressedDataBuffer.CopyBytes(numBytes, FrameData, currByteOffset);

            currByteOffset += numBytes;
        }

        protected void DecodeRepeatLastPixel(int numPixels)
        {
            // At the frame start there is no previous pixel, so the run is zero-filled instead.
            if (currByteOffset == 0)
            {
                ZeroPixels(numPixels);
                return;
            }

            // Copy pixel/color data from last pixel
            // If this is first pixel, assume it's previous pixel is 0
            CopyPixels(FrameData, currByteOffset,
                FrameData, currByteOffset - NumBytesPerPixel,
                numPixels);
        }

        protected void DecodeCopyPixelsFromPreviousLine(int numPixels)
        {
            // The first scanline has no line above, so pixels up to its end are zeroed and the
            // rest copied; e.g. 2 bytes per pixel, 1280-byte line, cursor 1200, run 100: 40 pixels
            // zeroed, 60 copied from 1280 bytes back.
            if (currByteOffset < NumBytesPerScanline)
            {
                int numPixelsToZero = System.Math.Min((NumBytesPerScanline - currByteOffset) / NumBytesPerPixel, numPixels);
                ZeroPixels(numPixelsToZero);
                numPixels -= numPixelsToZero;

                if (numPixels == 0)
                    return;
            }

            CopyPixels(FrameData, currByteOffset,
                FrameData, currByteOffset - NumBytesPerScanline,
                numPixels);
        }

        protected void DecodeCopyPixelsFromPreviousImage(int numPixels)
        {

            // Skipped pixels keep whatever FrameData held from the previous update.
            currByteOffset += numPixels * NumBytesPerPixel;
        }

        /// <summary>
        /// Advances currByteOffset itself, so callers pass the cursor as destOffset; if an index
        /// fails the message is traced and the cursor stays put, though bytes before the failure
        /// are already written.
        /// </summary>
        protected void CopyPixels(byte[] destData, int destOffset, 
            byte[] srcData, int srcOffset,
            int numPixels)
        {
            try
            {
                for (int i = 0; i < numPixels * NumBytesPerPixel; i++)
                {
                    destData[destOffset] = srcData[srcOffset];
                    destOffset++;
                    srcOffset++;
                }
                currByteOffset += numPixels * NumBytesPerPixel;
            }
            catch (IndexOutOfRangeException e)
            {
                Trace.Write("Array index out of range");
            }
        }

        /// <summary>
        /// Clears numPixels pixels at the cursor and moves the cursor past them; a failure is
        /// traced instead of thrown.
        /// </summary>
        protected void ZeroPixels(int numPixels)
        {
            try
            {
                Array.Clear(FrameData, currByteOffset, numPixels * NumBytesPerPixel);
                currByteOffset += numPixels * NumBytesPerPixel;
            }
            catch (IndexOutOfRangeException e)
            {
                Trace.Write("ZeroPixels: Array index out of range");
            }
        }

    }
}

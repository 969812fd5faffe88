//  Refreshes the entire screen
namespace RemoteViewer.Requests
{
	using System;
	using RemoteViewer;
	using RemoteViewer.Enums;
	using System.Diagnostics;

    /// <summary>
    /// Fetches one full uncompressed frame into FrameData. FrameData must hold at least width x
    /// height x bytes-per-pixel bytes.
    /// </summary>
    public class RefreshRequest : Request
    {
        public int ScreenWidth;
        public int ScreenHeight;
        public ColorMode ColorMode;
        public byte[] FrameData;

        protected int NumBytesPerFrame;
        protected int NumBytesPerPixel;
        protected int NumBytesPerScanline;
        protected ProtocolStream Stream;
        protected DataBuffer Buffer;

        protected ByteOrder ByteOrder;

        public RefreshRequest()
        {
            this.ByteOrder = ByteOrder.LittleEndian;
            this.ColorMode = ColorMode.GrayScale8Bit;
        }

        public override void Execute(ProtocolStream stream)
        {
            this.Stream = stream;
			this.NumBytesPerPixel = ColorModeUtil.BytesPerPixel(ColorMode);
			this.NumBytesPerScanline = this.ScreenWidth * this.NumBytesPerPixel;
			// For example, 800 x 480 at 2 bytes per pixel gives 768000 bytes read per frame.
			this.NumBytesPerFrame = this.ScreenHeight * this.NumBytesPerScanline;

            // set up an empty buffer that will contain OUR request data
            this.Buffer = new DataBuffer(REFRESH_REQUEST_LENGTH);

            // encode the request type (screen refresh) into the buffer
            this.Buffer.EncodeUshort(REFRESH_REQUEST_ID, this.ByteOrder);   

            // fire off our request on the ProtocolStream 
            this.Stream.WriteBytes(this.Buffer);

            // get the first part (header) of the response to our request, which we stored in a buffer
		    this.Buffer.Reset();
		    // The header is only the 2-byte reply ID, and the raw pixel data follows it directly.
		    this.Stream.ReadBytes(this.Buffer, REFRESH_RESPONSE_HEADER_LENGTH);		

            // OK, check the ID of their reply and see if it is anything 
            // other than what we expect
            if (this.Buffer.DecodeUshort(this.ByteOrder) != REFRESH_RESPONSE_ID)
            {
                Trace.Write("Invalid Message ID for Refresh response");
                throw new ProtocolException(ProtocolError.ProtocolError);
            }

            DecodeUncompressedImage();
		}

        protected void DecodeUncompressedImage()
        {
			// read image data from the stream
			Stream.ReadBytes(this.FrameData, this.NumBytesPerFrame);
        }
		
        // The message IDs for this request/response pair
        protected static ushort REFRESH_REQUEST_ID = 4;
        
        protected static ushort REFRESH_RESPONSE_ID = 0x0104;
        
        // Hardcoding message lengths
        protected static int REFRESH_REQUEST_LENGTH = 2;
        
        protected static int REFRESH_RESPONSE_HEADER_LENGTH = 2;
    }
}

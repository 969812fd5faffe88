using RemoteViewer;
using RemoteViewer.Enums;

namespace RemoteViewer.Requests
{
    /// <summary>
    /// Touch press or release at device coordinates.
    /// </summary>
    public class TouchRequest : Request
    {
        public int X;
        public int Y;
        public bool IsPressed;

        public TouchRequest(int x, int y, bool isPressed)
        {
            this.X = x;
            this.Y = y;
            this.IsPressed = isPressed;
        }

        public override void Execute(ProtocolStream stream)
        {
		    // Our camera uses little endian; if we were running on some other target
		    // platform we might need to use a little bit of introspection to determine 
		    // which endian-ness the camera is expecting
		    ByteOrder endianness = ByteOrder.LittleEndian;
		
            // Create a touch request
		    DataBuffer reqBuffer = new DataBuffer(TOUCH_REQUEST_LENGTH);       
		    reqBuffer.EncodeUshort(TOUCH_REQUEST_ID, endianness);
            
		    // apparently padding
	        reqBuffer.EncodeUshort(0, endianness);                      
	        
	        if (IsPressed)
	        {
				reqBuffer.EncodeUshort(1, endianness);
			}
			else
			{
				reqBuffer.EncodeUshort(2, endianness);
			}

	        // Coordinates outside 0 to 65535 wrap when cast.
	        reqBuffer.EncodeUshort((ushort)X, endianness);
	        reqBuffer.EncodeUshort((ushort)Y, endianness);
	        
	        // Send it to the device 
	        stream.WriteBytes(reqBuffer);
        }

	    // Message IDs
	    protected static ushort TOUCH_REQUEST_ID = 6;
	
	    // Hardcode of length
	    protected static int TOUCH_REQUEST_LENGTH = 10;

    }
}

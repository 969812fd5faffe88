using RemoteViewer;
using RemoteViewer.Enums;

namespace RemoteViewer.Requests
{
    // Keyboard press event for the remote device
    public class KeyboardRequest : Request
    {
	    public int KeyCode;
        public bool IsPressed;

        //ctor
        public KeyboardRequest(int keyCode, bool isPressed)
        {
            this.KeyCode = keyCode;
            this.IsPressed = isPressed;
        }

		// implementes abstract method
        public override void Execute(ProtocolStream stream)
        {
        }
    }
}

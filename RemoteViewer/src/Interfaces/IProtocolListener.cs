/*
 * Callbacks for connection, each frame, login need and errors; OnError also gets a flag named
 * willThreadTerminate.
 */
using RemoteViewer.Enums;

namespace RemoteViewer.Interfaces
{
    public interface IProtocolListener
    {
        void OnConnect();

        void OnFrame(byte[] frameData);

        void OnError(ProtocolError error, bool willThreadTerminate);

        void OnLoginRequired();
    }
}

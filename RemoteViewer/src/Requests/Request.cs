/*
 * Base for commands that the communication thread runs against the open protocol stream.
 */
using RemoteViewer;

namespace RemoteViewer.Requests
{
    public abstract class Request
    {
        // Executes the request
        public abstract void Execute(ProtocolStream stream);

    }
}

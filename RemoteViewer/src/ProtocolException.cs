/*
 * Exception that carries a ProtocolError code, which the communication loop reads to choose
 * between retrying and aborting.
 */
namespace RemoteViewer
{
	using System;
	using RemoteViewer.Enums;

    public class ProtocolException : Exception
    {
  		public ProtocolError ErrorCode;

        public ProtocolException(ProtocolError error)
		{
            this.ErrorCode = error;
		}

    }
}

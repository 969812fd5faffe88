namespace RemoteViewer
{
    using System;
    using System.Diagnostics;
    using System.Net.Sockets;
    using RemoteViewer.Enums;



    // Class for encapsulating all outbound/inbound communication over the 
    // ProtocolStream.  Does read/write and conversions
    public class ProtocolStream : IDisposable
    {
        /// <summary>
        /// The read/write wrapper applies TimeoutMS to each individual read or write, not to a
        /// whole message.
        /// </summary>
        public NetworkStream Stream;
        public int TimeoutMS;


        // construct a new ProtocolStream to use the particular netStream and read/write timeout
        public ProtocolStream(NetworkStream stream, int timeoutMS)
        {
            this.Stream = stream;
            this.TimeoutMS = timeoutMS;
        }

        public void Dispose()
        {
            this.Stream.Close();
            this.Stream = null;
        }


        // Reads a byte oriented message, will throw timeout exception if
        // response is abnormal or incomplete.
        // More complicated than it should be, but this will loop until
        // the stream is complete or a timeout occurs.
        // --------------------
        public void ReadBytes(DataBuffer dataBuffer, int numBytesToRead, int offset = 0)
        {
            ReadBytes(dataBuffer.Buffer, numBytesToRead, offset);
        }

        // same readBytes() function as above, but applied to a byte array
        public void ReadBytes(byte[] dataBuffer, int numBytesToRead, int offset = 0)
        {
            int numLoops = 0;
            int numBytesRead = 0;
            // Loops because a single read may return fewer bytes than requested. Each read waits
            // up to TimeoutMS.
            while (numBytesRead < numBytesToRead)
				{
					IAsyncResult r = Stream.BeginRead(dataBuffer, numBytesRead + offset,
					numBytesToRead - numBytesRead, null, null);
					
					if (r.AsyncWaitHandle.WaitOne(TimeoutMS))
					{
					    try
					    {
							int numBytesThisRead = Stream.EndRead(r);

							// Zero bytes means the peer closed the connection. Because this throw
							// is inside the try, it surfaces as ProtocolError.
							if (0 == numBytesThisRead)
								throw new ProtocolException(ProtocolError.StreamReadTimeOut);

							numBytesRead += numBytesThisRead;
					    }
					    catch
					    {
							throw new ProtocolException(ProtocolError.ProtocolError);
					    }
					}
					else
					{
						throw new ProtocolException(ProtocolError.StreamReadTimeOut);
					}

                // increment the counter
				    numLoops++;
            }
        }

        public void WriteBytes(DataBuffer dataBuffer)
        {
            // Sends only up to EndPosition, so unused buffer capacity is never written.
            IAsyncResult r = Stream.BeginWrite(dataBuffer.Buffer, 0, dataBuffer.EndPosition, null, null);
            if (r.AsyncWaitHandle.WaitOne(this.TimeoutMS))
            {
                Stream.EndWrite(r);
            }
            else
            {
                // Not complete, report it
                Trace.Write("Write error - data may not have been sent");
                throw new ProtocolException(ProtocolError.ConnectionError);
            }
        }
    }
}

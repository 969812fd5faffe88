namespace RemoteViewer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Linq;
    using RemoteViewer;
    using RemoteViewer.Enums;
    using RemoteViewer.Interfaces;
    using RemoteViewer.Requests;
    
    /// <summary>
    /// Client for one device connection. A background thread owns all socket I/O: it connects, logs
    /// in when asked, configures, and then alternates between queued input requests and frame
    /// fetches. A second thread hands each filled frame to the listeners.
    /// </summary>
    public class GeniusProtocol: IDisposable
    {
	    //////////////////////////////////////////////////////////////////
	    // The  following recommended defaults may not apply to all platforms. 
	    //////////////////////////////////////////////////////////////////
	    protected static ushort SUPPORTED_VERSION_NUMBER = 6;
	
		protected static ushort INITIALIZE_REQUEST_ID = 1;
		protected static ushort INITIALIZE_RESPONSE_ID = 0x0101;
		
		/// <summary>
		/// Hello request layout: 2-byte ID, 4-byte constant, 2-byte version and 8 reserved bytes,
		/// giving 2 + 4 + 2 + 8 = 16.
		/// </summary>
		protected static int INITIALIZE_REQUEST_LENGTH = 16;
		/// <summary>
		/// Hello reply layout: ID, server version, status and auth flag as 2 bytes each, then an
		/// 8-byte key, giving 2 + 2 + 2 + 2 + 8 = 16.
		/// </summary>
		protected static int INITIALIZE_RESPONSE_LENGTH = 16;
		
		protected static ushort LOGIN_REQUEST_ID = 2;
		protected static ushort LOGIN_RESPONSE_ID = 0x0102;
		
		/// <summary>
		/// Login reply is two ushorts: the reply ID and the result code.
		/// </summary>
		protected static int LOGIN_RESPONSE_LENGTH = 4;
		
		protected static int LOGIN_REQUIRED = 1;
		
		protected static int LOGIN_RESPONSE_OK = 0;
		protected static int LOGIN_RESPONSE_INVALID = 1;
		protected static int LOGIN_RESPONSE_INSUFFICIENT_RIGHTS = 2;


		protected static ushort CONFIG_REQUEST_ID = 3;
		protected static ushort CONFIG_RESPONSE_ID = 0x0103;
		
		/// <summary>
		/// Config request is four ushorts: ID, preferred width, preferred height and color mode.
		/// Servers older than version 4 get only the 2-byte ID.
		/// </summary>
		protected static int CONFIG_REQUEST_LENGTH = 8;
		/// <summary>
		/// Config reply is four ushorts: ID, screen width, screen height and color mode.
		/// </summary>
		protected static int CONFIG_RESPONSE_LENGTH = 8;
		
		protected static int NUM_PREV_FRAMES = 2;

        public string HostAddress;
        public int Port;
        public int ConnectTimeoutMS;
        public int RequestTimeoutMS;
        protected int m_screenWidth;
        /// <summary>
        /// Caps the pending request count at which OnTouchDown still accepts a new press.
        /// </summary>
        const int EVENT_QUEUE_MAX = 2;

        protected int m_screenHeight;
        public int ScreenWidth
        {
            get
            {
                return m_screenWidth;
            }
        }
        public int ScreenHeight
        {
            get
            {
                return m_screenHeight;
            }
        }

	    private int m_PreferredWidth = 640;
	    private int m_PreferredHeight = 480;
        public int PreferredWidth
        {
			get
			{
            	return m_PreferredWidth;
			}
			set
			{
				m_PreferredWidth = value;
			}
        }
        public int PreferredHeight
        {
			get
			{
            	return m_PreferredHeight;
			}
			set
			{
				m_PreferredHeight = value;
			}
        }

        protected ColorMode m_colorMode = ColorMode.RGB565;
        public ColorMode ColorMode
        {
            get
            {
                return m_colorMode;
            }
        }

        public enum ConnectionState
        {
            NOTCONNECTED,
            CONNECTING,
            LOGINREQUIRED,
            LOGINFAILED,
            CONNECTED,
            DISCONNECT
        };

        /// <summary>
        /// Each read returns frames per second since the previous read, then resets both the
        /// counter and the stopwatch. For example, 30 frames over 1500 ms gives 20.
        /// </summary>
        public float FramesPerSecond
        {
            get
            {
                fpsStopwatch.Stop();
                var frameTime = (System.Convert.ToSingle(fpsStopwatch.ElapsedMilliseconds) / 1000f);
                fpsStopwatch.Restart();

                var result = System.Convert.ToDouble(framesThisInterval) / frameTime;
                framesThisInterval = 0;
                return (float)result;
            }
            set
            {
            }
        }

	//////////////////////////////////////////////////////////////////
	// Connection properties
	//////////////////////////////////////////////////////////////////
        protected List<IProtocolListener> listeners;
        /// <summary>
        /// Filled by UI-thread callers and drained by the I/O thread in Run.
        /// </summary>
        protected Queue<Request> requests;     // a queue of Request objects

        protected Thread communicationThread;
        protected byte[] frameData;
        protected TcpClient tcpClient;
        protected ProtocolStream stream;

        protected bool isStopRequested;         // used to stop the thread if requested
        protected ushort mServerVersion;
        protected bool isTouchDown;             // used to track touch state
        
        // FPS tracking
        protected Stopwatch fpsStopwatch;
        protected int framesThisInterval;

        /// <summary>
        /// Taken from the hello reply. When it is non-zero, DoLogin sends only the message ID,
        /// without a username or password.
        /// </summary>
        private ulong encryptionKey;

	//////////////////////////////////////////////////////////////////
	// Initialization
	//////////////////////////////////////////////////////////////////
	    public GeniusProtocol(string hostAddress = null, int port = 0, int requestTimeoutMS = 1000, 
	                          int connectTimeoutMS = 5000)
        {
            this.listeners = new List<IProtocolListener>();
            this.requests = new Queue<Request>();

            this.communicationThread = null;
            this.frameData = null;

            this.tcpClient = null;
            this.stream = null;

            this.isStopRequested = false;

            this.HostAddress = hostAddress;
            this.Port = port;
            this.ConnectTimeoutMS = connectTimeoutMS;
            this.RequestTimeoutMS = requestTimeoutMS;

            this.connectionState = ConnectionState.NOTCONNECTED;
            this.PreferredWidth = 640;      // default in case protocol cannot be started
            this.PreferredHeight = 480;

            this.fpsStopwatch = new Stopwatch();
        }

    	public bool IsConnected()
		{
			return connectionState == ConnectionState.CONNECTED;
		}


	//////////////////////////////////////////////////////////////////
	// Protocol
	//////////////////////////////////////////////////////////////////

        // Starts the protocol off in another thread
        public void StartCommunication()       // starts running in a separate thread until StopCommunication is called
        {
            this.isStopRequested = false;
            this.communicationThread = new Thread(this.Run);
            this.communicationThread.Start();
        }

	    public void StopCommunicating()
		{
            this.isStopRequested = true;
		}		

		public void AddProtocolListener(IProtocolListener listener)
		{
            if (!this.listeners.Contains(listener))
            {
                this.listeners.Add(listener);
            }
		}

        public void RemoveProtocolListener(IProtocolListener listener)
		{
            this.listeners.Remove(listener);
		}

        /// <summary>
        /// Iterates over a copy so a listener can add or remove listeners from inside its callback.
        /// </summary>
        public void NotifyConnected()
        {
            // start FPS tracking
		    fpsStopwatch.Start();
            IProtocolListener[] listenersToNotify = new IProtocolListener[this.listeners.Count];
            this.listeners.CopyTo(listenersToNotify);

            foreach (IProtocolListener listener in listenersToNotify)
            {
                listener.OnConnect();
            }
		}

        protected void NotifyError(ProtocolError error, bool willThreadTerminate)
        {
            IProtocolListener[] listenersToNotify = new IProtocolListener[this.listeners.Count];
            this.listeners.CopyTo(listenersToNotify);

            foreach (IProtocolListener listener in listenersToNotify)
            {
                listener.OnError(error, willThreadTerminate);
            }
        }

        /// <summary>
        /// Frames that arrive after a stop request are dropped instead of being delivered.
        /// </summary>
        protected void NotifyNewFrame(byte[] frameData)
        {
            // if the thread was stopped, just return
            if (this.isStopRequested)
                return;

            IProtocolListener[] listenersToNotify = new IProtocolListener[this.listeners.Count];
            this.listeners.CopyTo(listenersToNotify);

            foreach (IProtocolListener listener in listenersToNotify)
            {
                listener.OnFrame(frameData);
            }
        }

        protected void NotifyLoginRequired()
        {
            IProtocolListener[] listenersToNotify = new IProtocolListener[this.listeners.Count];
            this.listeners.CopyTo(listenersToNotify);

            foreach (IProtocolListener listener in listenersToNotify)
            {
                listener.OnLoginRequired();
            }
        }

        /// <summary>
        /// Decoder loop. It waits until Run has filled frameData, hands that frame to the
        /// listeners, and then lets Run fetch the next frame into the same array. It ends on a stop
        /// or when a reconnect has made new semaphores, and so a new decoder.
        /// </summary>
        void DecodeBufferData()
        {
            Semaphore frameAvailable = FrameAvailable, frameComplete = FrameComplete;
            while (!isStopRequested && frameAvailable == FrameAvailable)
            {
                if (!frameAvailable.WaitOne(100))
                    continue;
                this.NotifyNewFrame(this.frameData);
                frameComplete.Release();
            }
        }

        
        // Forces the screen to repaint -----------------------------
        public void ForceRefresh()
        {
		    // This has to be synchronized because the thread of
		    // execution for the main thread and the I/O thread are
		    // different.  The requests queue is producible/consumable;
		    // that is the reason why this object has to be syncd here
            lock (requests)
            {
                RefreshRequest refreshRequest = new RefreshRequest();
                this.SetupUpdateOrRefreshRequest(refreshRequest);
                requests.Enqueue(refreshRequest);
            }
        }

        // Tells the device it has been touched -------------
        public bool OnTouchDown(int x, int y)
        {
            if (this.connectionState == ConnectionState.CONNECTED)
            {
                // This has to be synchronized because the thread of
                // execution for the main thread and the I/O thread are
                // different.  The requests queue is producible/consumable;
                // that is the reason why this object has to be syncd here
                lock (requests)
                {
                    if (!isTouchDown && requests.Count < EVENT_QUEUE_MAX)
                    {
                        requests.Enqueue(new TouchRequest(x, y, true));
                        isTouchDown = true;
                        return true;
                    }
                }
            }
            return false;
            
        }

        // Tells the device it is no longer being touched ---
        public bool OnTouchUp(int x, int y)
        {
            if (this.connectionState == ConnectionState.CONNECTED)
            {
                // This has to be synchronized because the thread of
                // execution for the main thread and the I/O thread are
                // different.  The requests queue is producible/consumable;
                // that is the reason why this object has to be syncd here
                lock (requests)
                {
                    if (isTouchDown)
                    {
                        requests.Enqueue(new TouchRequest(x, y, false));
                        isTouchDown = false;
                        return true;
                    }
                }
            }
            return false;
            
        }


        // Key Down -------------------------------------------------
        public void KeyDown(int keyCode)
        {
            if (this.connectionState != ConnectionState.CONNECTED)
                return;

            // This has to be synchronized because the thread of
            // execution for the main thread and the I/O thread are
            // different.  The requests queue is producible/consumable;
            // that is the reason why this object has to be syncd here
            lock (requests)
            {
                requests.Enqueue(new KeyboardRequest(keyCode, true));
            }
        }

        // Key Up -------------------------------------------------
        public void KeyUp(int keyCode)
        {
            if (this.connectionState != ConnectionState.CONNECTED)
                return;

            // This has to be synchronized because the thread of
            // execution for the main thread and the I/O thread are
            // different.  The requests queue is producible/consumable;
            // that is the reason why this object has to be syncd here
            lock (requests)
            {
                requests.Enqueue(new KeyboardRequest(keyCode, false));
            }
        }




    // support for login from genius machine
    // ---------------------------------

        // Connects to the Genius device
        protected void Connect()
        {
            // clear the requests...
            lock (requests)
            {
                requests.Clear();
            }

		    tcpClient = new TcpClient();

		    // Check to see if the Connect went OK i.e. No exceptions 
		    // else Throw an exception to the caller
		    if (tcpClient == null)
                throw new ProtocolException(ProtocolError.InternalError);

            // Turn off Nagel's algorithm for caching and set the recv buffer
            // to a fairly large size.
		    tcpClient.ReceiveBufferSize = 32768;
    	    tcpClient.NoDelay = true;
            // Connecting to a device may take a long time across the network
            // we use the connect timeout value for it, and not the readwrite timeout
		    Stopwatch stopWatch = new Stopwatch();
		    stopWatch.Start();

		    // Monitor the TCP connection time-outs
		    try
		    {
                bool tryAgain = true;               // by default, try the connection again
                // Shrinks on each retry so the total wait stays within ConnectTimeoutMS. For
                // example, with 10000 allowed and 3500 elapsed, the next wait is 6500.
                int connectWaitTime = this.ConnectTimeoutMS;

                while (tryAgain)
                {
                    // WaitOne returns false if explicit timeout (2nd arg) is hit
			        IAsyncResult outcome = tcpClient.BeginConnect(this.HostAddress, this.Port, null, null);
			        // If the handle signals but the socket is not connected, the attempt ended
			        // early, so another attempt is made within the time left.
			        bool connected = outcome.AsyncWaitHandle.WaitOne(connectWaitTime, false);

                    // this is a regular connection timeout
                    if (!connected)
                    {
                        throw new ProtocolException(ProtocolError.Timeout);
                    }
                    // try again because we don't know how long we waited
                    else if (!tcpClient.Connected)
                    {
                        // calculate how much longer we can wait
                        if (stopWatch.ElapsedMilliseconds < this.ConnectTimeoutMS)
                        {
                            connectWaitTime = this.ConnectTimeoutMS - (int) stopWatch.ElapsedMilliseconds;
                            // try again
                        }
                        else
                        {
                            stopWatch.Stop();
                            tryAgain = false;
                        }
                    }
                    else
                    {
                        // yay, connected
                        tryAgain = false;
                    }
                }
		    }
		    catch (Exception)
		    {
			    stopWatch.Stop();
                // Every failure inside the loop, including the Timeout thrown above, surfaces to
                // Run as ConnectionError. That code is in Run's give-up list.
                throw new ProtocolException(ProtocolError.ConnectionError);
		    }
            stopWatch.Stop();

		    NetworkStream netStream;
		    try
		    {
			    netStream = tcpClient.GetStream();   // use the stream to send/recv bytes
		    }

            catch (System.IO.IOException)
		    {
                throw new ProtocolException(ProtocolError.ConnectionError);
		    }

            // check to see if stream consistency is OK
		    if (netStream == null)
		    {
                throw new ProtocolException(ProtocolError.ConnectionError);
		    }

            // set up the ProtocolStream object
		    this.stream = new ProtocolStream(netStream, this.RequestTimeoutMS);

            // send the connection request, read the response.
            // the response includes an indication of whether or not we need to
            // login
            this.InitializeConnection();

            // if we need to log in and have our credentials cached, try to log in
            if (this.connectionState == ConnectionState.LOGINREQUIRED)
            {
                // If we're here, we either need to log in for real or this device
                // (class) has cached the credentials as the default mode of operation
                if (credentialsAreCached)
                {
                    // Success sets CONNECTING, and the next pass of Run configures the connection
                    // and starts decoding.
                    DoLogin();
                }
                else
                {
                    // ok, let the client deal with it - we don't have
                    // the default credentials cached for this device
                    NotifyLoginRequired();
                }
            }
            else
            {
                // otherwise, configure the connection to send/recv camera frames
                // and set up the object
                this.ConfigureConnection();

                // connection successfully established!
                this.connectionState = ConnectionState.CONNECTED;

                // notify the listeners we are connected
                this.NotifyConnected();

                // start decode buffer thread
                (new Thread(this.DecodeBufferData) { IsBackground = true }).Start();
            }		
        }


        // Starts the login sequence
        public void Login(string userName, string password)
        {
            // Only caches the credentials. The I/O thread picks them up in its next LOGINREQUIRED
            // pass.
            this.SetCredentials(userName, password);
        }

        // Performs the login sequence
        protected void DoLogin()
        {
            // if there are no cached credentials to use, we're outta here
            if (!credentialsAreCached)
                return;

            // Our camera uses little endian; if we were running on some other target
            // platform we might need to use a little bit of introspection to determine 
            // which endian-ness the camera is expecting
            ByteOrder endianness = ByteOrder.LittleEndian;

            // Set up the dataBuffer to contain our credential info
            DataBuffer dataBuffer = new DataBuffer(6 + cachedUserName.Length*2 + cachedPassword.Length*2);
            dataBuffer.EncodeUshort(LOGIN_REQUEST_ID, endianness);

            // encryption key, if present, indicates protocol-level authentication
            // is in effect
            if (encryptionKey == 0)
            {
                // not using proto auth, so send the username and password
                UnicodeEncoding ue = new UnicodeEncoding();
                // The length fields count characters, not bytes.
                dataBuffer.EncodeUshort((ushort)cachedUserName.Length, endianness);
                dataBuffer.SetBytes(ue.GetBytes(cachedUserName));
                dataBuffer.EncodeUshort((ushort)cachedPassword.Length, endianness);
                dataBuffer.SetBytes(ue.GetBytes(cachedPassword));
            }

            // ASSERT make sure the stream isn't un-intialized
            if (stream == null)
                return;

            // Send the LoginRequest
            stream.WriteBytes(dataBuffer);

            // Receive the LoginResponse
            dataBuffer.Reset();
            stream.ReadBytes(dataBuffer, LOGIN_RESPONSE_LENGTH);
            if (dataBuffer.DecodeUshort(endianness) != LOGIN_RESPONSE_ID)
            {
                throw new ProtocolException(ProtocolError.ProtocolError);
            }

            // parse the response
            int loginResponse = dataBuffer.DecodeUshort(endianness);
            // Any other result code leaves the state at LOGINREQUIRED, so Run tries DoLogin again.
            if (loginResponse == LOGIN_RESPONSE_OK)
            {
                this.connectionState = ConnectionState.CONNECTING;
            }
            else if (loginResponse == LOGIN_RESPONSE_INVALID)
            {
                // flush credentials so GUI can prompt later
                ResetCredentials();
                this.connectionState = ConnectionState.LOGINFAILED;
                // willThreadTerminate is true because CancelLogin sets the stop flag, which ends
                // Run.
                this.NotifyError(ProtocolError.IncorrectCredentials, true);
                this.CancelLogin();
            }
            else if (loginResponse == LOGIN_RESPONSE_INSUFFICIENT_RIGHTS)
            {
                // flush credentials so GUI can prompt later
                ResetCredentials();
                this.connectionState = ConnectionState.LOGINFAILED;
                this.NotifyError(ProtocolError.InsufficientRights, true);
                this.CancelLogin();
            }
        }

        // Flush default credentials
        public void ResetCredentials()
        {
            // After this, Run's LOGINREQUIRED case waits until SetCredentials is called.
            credentialsAreCached = false;
            cachedUserName = null;
            cachedPassword = null;
        }
        // Set flag and cache the default credentials
        public void SetCredentials(string userName, string password)
        {
            credentialsAreCached = true;
            this.cachedUserName = userName;
            this.cachedPassword = password;
        }
		

		// Closes a connection to the camera device
        protected void Disconnect()
	    {
        	// clear the requests...
            lock (requests)
            {
         		requests.Clear();
        	}

		    // safe to call if they are already closed.
            if (this.tcpClient != null)
            {
                this.tcpClient.Close();
                this.tcpClient = null;
            }

            if (this.stream != null)
            {
                this.stream = null;
            }
            // NOTCONNECTED makes Run attempt a fresh Connect on its next pass, unless a stop was
            // requested.
            this.connectionState = ConnectionState.NOTCONNECTED;
    	}

        // init the connection
        protected void InitializeConnection()
        {
		    // Our camera uses little endian; if we were running on some other target
		    // platform we might need to use a little bit of introspection to determine 
		    // which endian-ness the camera is expecting
		    ByteOrder endianness = ByteOrder.LittleEndian;


            // setup the Hello request
            DataBuffer dataBuffer = new DataBuffer(INITIALIZE_REQUEST_LENGTH);
            // The server reads these fields in this order, and the total must equal
            // INITIALIZE_REQUEST_LENGTH.
            dataBuffer.EncodeUshort(INITIALIZE_REQUEST_ID, endianness);

            // Next 4 bytes
            dataBuffer.EncodeUint( 0x6E4F95A7 ,endianness);

            // Now sending the supported version number
            dataBuffer.EncodeUshort(SUPPORTED_VERSION_NUMBER, endianness);

            // Reserved
            dataBuffer.EncodeUlong(0, endianness);

            // Send the Request
            stream.WriteBytes(dataBuffer);

            // get the response
            dataBuffer.Reset();
            stream.ReadBytes(dataBuffer, INITIALIZE_RESPONSE_LENGTH);
            if (dataBuffer.DecodeUshort(endianness) != INITIALIZE_RESPONSE_ID)
            {
                throw new ProtocolException(ProtocolError.ProtocolError);
            }

            // the version of the protocol that the camera expects
            this.mServerVersion = dataBuffer.DecodeUshort(endianness);

            // check to see if we're OK
            CheckVersionNumber(this.mServerVersion);

            // contains information regarding whether or not the camera 
            // expects some form/type of authentication, or whether the 
            // camera is ready for input
            int status = dataBuffer.DecodeUshort(endianness);

            switch (status)
            {
                case 0:
                    int mAuthenticationRequired = dataBuffer.DecodeUshort(endianness);
                    // Read even when no login is required, because it decides the DoLogin message
                    // format.
                    encryptionKey = dataBuffer.DecodeUlong(endianness);
                    if (mAuthenticationRequired == LOGIN_REQUIRED)
                    {
                        this.connectionState = ConnectionState.LOGINREQUIRED;
                    }
                    else
                    {
                        this.connectionState = ConnectionState.CONNECTING;
                    }

					//These semaphores keep the protocol thread and updater in sync.
					this.FrameAvailable = new Semaphore(0, 1);
					this.FrameComplete = new Semaphore(1, 1);
                    break;

                case 1:
                    throw new ProtocolException(ProtocolError.DisabledByUser);

                case 2:
                    throw new ProtocolException(ProtocolError.MaximumConnectionsExceeded);

                case 4:
                    throw new ProtocolException(ProtocolError.AirPlusConnected);

                default:
                    // authentication errors are handled at different times
                    throw new ProtocolException(ProtocolError.RemoteError);
            }
        }


        // Throws an error if the protocol version requested is incompatible.
        protected void CheckVersionNumber(int version)
        {
            // Only newer servers are rejected. Older ones are accepted, and ConfigureConnection
            // adapts to them.
            if (version > SUPPORTED_VERSION_NUMBER)
            {
                throw new ProtocolException(ProtocolError.NewVersionAvailable);
            }
        }

        // Configures the connection
        protected void ConfigureConnection()
        {
		    // Our camera uses little endian; if we were running on some other target
		    // platform we might need to use a little bit of introspection to determine 
		    // which endian-ness the camera is expecting
		    ByteOrder endianness = ByteOrder.LittleEndian;


            // Below version 4 the server picks the resolution, so no preference is sent.
            if (this.mServerVersion < 4)
            {
                // the coordinates are just fixed, there is no preference involved...
	            DataBuffer reqBuffer = new DataBuffer(2);
	            reqBuffer.EncodeUshort(CONFIG_REQUEST_ID, endianness);
	            this.stream.WriteBytes(reqBuffer);
            }
            else
            {
	            DataBuffer reqPrefBuffer = new DataBuffer(CONFIG_REQUEST_LENGTH);
	            reqPrefBuffer.EncodeUshort(CONFIG_REQUEST_ID, endianness);
	            // Values above 65535 wrap when cast to ushort.
	            reqPrefBuffer.EncodeUshort((ushort) this.PreferredWidth, endianness);
	            reqPrefBuffer.EncodeUshort((ushort) this.PreferredHeight, endianness);
	            // Whatever is requested here, the color mode in the reply is the one used.
	            reqPrefBuffer.EncodeUshort((ushort)ColorMode.RGB888, endianness);
	            this.stream.WriteBytes(reqPrefBuffer);
            }

            DataBuffer buffer = new DataBuffer(CONFIG_RESPONSE_LENGTH);
	        this.stream.ReadBytes(buffer, CONFIG_RESPONSE_LENGTH);

            if (buffer.DecodeUshort(endianness) != CONFIG_RESPONSE_ID)
            {
                throw new ProtocolException(ProtocolError.ProtocolError);
            }

            // figure out the details for this device
            this.m_screenWidth = buffer.DecodeUshort(endianness);
            this.m_screenHeight = buffer.DecodeUshort(endianness);
            // The frame buffer size depends on these three values, so they must be set before
            // AllocateFrameData.
            this.m_colorMode = ColorModeUtil.ColorModeFromInt(buffer.DecodeUshort(endianness));

            // allocate a buffer to store display information
            // ------------------------------------
            this.AllocateFrameData();
        }


	    // Sets up the encoded values for the frame data buffer
	    protected void AllocateFrameData()
        {
            // For example, 800 x 480 at 2 bytes per pixel gives 768000 bytes. This array is reused
            // for every frame.
            this.frameData = new byte[this.m_screenWidth * this.m_screenHeight * ColorModeUtil.BytesPerPixel(this.m_colorMode)];
	    }

        // The background thread - getframes and execute requests
        // when performing network I/O
        protected void Run()
        {
		    // Created once and refreshed with the current screen details whenever they may have
		    // changed.
		    UpdateRequest refreshOrUpdateRequest = new UpdateRequest();

            while (!this.isStopRequested)
            {
                // try-catch
        	    try
        	    {
            	    switch (this.connectionState)
            	    {
            		    case ConnectionState.NOTCONNECTED:
            		        // Try connecting
			                this.Connect();
                            this.SetupUpdateOrRefreshRequest(refreshOrUpdateRequest);

			                break;

			            case ConnectionState.CONNECTING:
			                this.ConfigureConnection();
			                this.connectionState = ConnectionState.CONNECTED;
			                this.NotifyConnected();
                            this.SetupUpdateOrRefreshRequest(refreshOrUpdateRequest);

                            StartFPS();

                            // start decode buffer thread
                            (new Thread(this.DecodeBufferData) { IsBackground = true }).Start();

			                break;

                        case ConnectionState.LOGINREQUIRED:
			                if (this.credentialsAreCached)
			                {
				                this.DoLogin();
			                }
		                    else
		                    {
		                        // wait some time before trying again to see if we have login credentials
			                    Thread.Sleep(100);
		                    }
			                break;

	                    case ConnectionState.LOGINFAILED:
			                this.CancelLogin();
			                break;

	                    case ConnectionState.CONNECTED:
		                    // Queued input takes priority. Each pass sends either one request or
		                    // one frame fetch.
		                    if (this.requests.Count > 0)
		                    {
                                Request req;
                                lock (requests)
                                {
                                    req = requests.Dequeue();
                                }
                                req.Execute(this.stream);
		                    }
		                    else
		                    {
                                // Blocks until the decoder has finished with the previous frame,
                                // so frameData is not overwritten while listeners read it.
                                this.FrameComplete.WaitOne();
                                this.SetupUpdateOrRefreshRequest(refreshOrUpdateRequest);
			                    refreshOrUpdateRequest.Execute(this.stream);    // execute update/refresh request
                                this.FrameAvailable.Release();
			                    this.framesThisInterval++;
		                    }
			                break;
            	    }
        	    }
        	    catch (Exception ex)
        	    {
            	    // Resets the state to NOTCONNECTED, so errors not in the list below lead to a
            	    // reconnect after the delay.
            	    this.Disconnect();

	                if (ex is ProtocolException)
	                {
                        ProtocolException protocolException = (ProtocolException)ex;
	                    // if it has reached the status above (max-connection-exceeded), then we don't need to try again,
	                    // fix the error before we attempt any connection
	                    if ((protocolException.ErrorCode == ProtocolError.RemoteError)                        ||
	                        (protocolException.ErrorCode == ProtocolError.MaximumConnectionsExceeded)         ||
	                        (protocolException.ErrorCode == ProtocolError.InvalidProtocolVersionNumber)       ||
	                        (protocolException.ErrorCode == ProtocolError.NewVersionAvailable)                ||
	                        (protocolException.ErrorCode == ProtocolError.DisabledByUser)                     ||
	                     	(protocolException.ErrorCode == ProtocolError.ConnectionError))
	                    {
                            // These errors set the stop flag, so Run ends after notifying the
                            // listeners.
                            AbortConnection();
			                Thread.Sleep(3000);
	                    }
	                    // else, try again...
	                }
	                else
	                {
	                    Trace.Write(ex.StackTrace);
	                    AbortConnection();
				        Thread.Sleep(3000);
	                }

                    // notify the listeners
                    if (ex is ProtocolException)
                        NotifyError(((ProtocolException)ex).ErrorCode, isStopRequested);
                    else
                        NotifyError(ProtocolError.InternalError, isStopRequested);

                    // delay before trying again...
                    if (!this.isStopRequested)
                    {
					    Thread.Sleep(1000);
                    }
				}
            }

            // Thread was requested to stop
            this.Disconnect();

            this.connectionState = ConnectionState.NOTCONNECTED;
            this.communicationThread = null;
        }

        // More efficient to allocate/do this setup once before entering loop
        // than to run it every frame and new up a bunch of objects creating
        // garbage for the gc to clean up...
        protected void SetupUpdateOrRefreshRequest(RefreshRequest request)
        {
            request.ScreenWidth = this.ScreenWidth;
            request.ScreenHeight = this.ScreenHeight;
            request.ColorMode = this.ColorMode;
            request.FrameData = frameData;
        }


        // Cancels the login process
        public void CancelLogin()
        {
            this.AbortConnection();
        }
   
        // start fps calcs when transitioning to Connected state
        protected void StartFPS()
        {
            this.framesThisInterval = 0;
            this.fpsStopwatch.Start();
        }

        // Cancels the connection
        // ----------------------------------
        public void AbortConnection()
        {
            this.Disconnect();
            this.isStopRequested = true;
            this.communicationThread = null;
        }

        public void Dispose()
        {
            // Errors during teardown are swallowed so Dispose never throws. The stop flag keeps
            // Run from reconnecting once the socket is closed.
            try
            {
                this.isStopRequested = true;
                this.Disconnect();

                // clean-up listeners
                if (listeners != null && listeners.Any())
                {
                    listeners.Clear();
                }

                // clean-up requests
                if (requests != null && requests.Any())
                {
                    requests.Clear();
                }

                communicationThread = null;
            }
            catch (Exception)
            {
            }
        }

	//////////////////////////////////////////////////////////////////
	// Semaphores for asynchronous frame processing
	public Semaphore FrameAvailable;
	public Semaphore FrameComplete;
	
	//////////////////////////////////////////////////////////////////
	// Properties for connection negotiation/state
	//////////////////////////////////////////////////////////////////
	private bool credentialsAreCached = false;       // if true, use cached protocol-level credentials
	private string cachedUserName = "";				 // default protocol-level username
	private string cachedPassword = "";				 // default protocol-level password

	// needed for protocol negotiation
	public ConnectionState connectionState;
    }
}

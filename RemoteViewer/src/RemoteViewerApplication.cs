using System.Collections.Concurrent;
using RemoteViewer;
using RemoteViewer.Enums;
using RemoteViewer.Interfaces;
using RemoteViewer.Requests;


namespace RemoteViewer
{
    public class RemoteViewerApplication
    {
        static RemoteViewerApplication instance;

        /// <summary>
        /// Lazily creates the single shared instance on first use.
        /// </summary>
        public static RemoteViewerApplication GetInstance()
        {
            if (instance == null)
            {
                instance = new RemoteViewerApplication();
            }

            return instance;
        }

        RemoteViewerApplication()
        { }

        // version for integration tests
        public static bool ResetInstance()
        {
            // Lets the next GetInstance call build a fresh instance.
            instance = null;
            return true;
        }

        // used to display warning screen only once
        // ------------------------------------
        public bool WarningDialogAccepted = false;
        
        int m_PreferredWidth = 0;
        int m_PreferredHeight = 0;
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

        // Genius Protocol related
        bool isGeniusProtocolStarted = false;

        GeniusProtocol m_GeniusProtocol;
        public GeniusProtocol GeniusProtocol
        {
            get
            {
                return m_GeniusProtocol;
            }

            private set
            {
                m_GeniusProtocol = value;
            }
        }

        /// <summary>
        /// Does nothing if a protocol already exists. The preferred size is swapped so that width
        /// is never smaller than height.
        /// </summary>
        public void CreateGeniusProtocol(string hostAddress, int port)
        {
            if (this.GeniusProtocol != null)
                return;

            int requestTimeoutMS	= 5000;

            // convert iPad borderless height/width to non-borderless
            if (PreferredHeight > PreferredWidth)
            {
                int temp = PreferredHeight;
                PreferredHeight = PreferredWidth;
                PreferredWidth = temp;
            }

            // The timeouts passed here are replaced right after: requests get 5000 ms and connects
            // get 10000 ms.
            this.GeniusProtocol = new GeniusProtocol(null, 0, 1000, 5000);
            this.GeniusProtocol.RequestTimeoutMS = requestTimeoutMS;
            this.GeniusProtocol.ConnectTimeoutMS = 10000;
            this.GeniusProtocol.HostAddress = hostAddress;
            this.GeniusProtocol.Port = port;

            this.GeniusProtocol.PreferredWidth = this.PreferredWidth;
            this.GeniusProtocol.PreferredHeight = this.PreferredHeight;
        }

        //  Add the protocol listener to receive updates and start communicating with
        // device
        public void StartGeniusProtocol(IProtocolListener listenerToAdd)
        {
            if (this.GeniusProtocol == null)
                return;

            // Each call adds a listener, but the thread is started only on the first call.
            this.GeniusProtocol.AddProtocolListener(listenerToAdd);

            if (isGeniusProtocolStarted)
                return;

            this.isGeniusProtocolStarted = true;

            // start communication with device
            this.GeniusProtocol.StartCommunication();
        }

        // stop listening for Genius protocol updates - this
        // method can be called safely any time; it simply returns
        // if the Genius Protocol isn't running.
        public void StopGeniusProtocol(IProtocolListener listenerToRemove)
        {
            if (this.GeniusProtocol == null)
                return;

            this.GeniusProtocol.RemoveProtocolListener(listenerToRemove);

            if (!this.isGeniusProtocolStarted)
                return;

            // Stops the thread even if other listeners are still registered.
            this.GeniusProtocol.StopCommunicating();
            this.isGeniusProtocolStarted = false;
        }

        // dispose of the Genius protocol object
        public void DestroyGeniusProtocol()
        {
            // just return
            if (this.GeniusProtocol == null)
                return;

            // stop talking with the device and clean up the protocol
            this.GeniusProtocol.StopCommunicating();
            // AbortConnection closes the socket now instead of waiting for Run to notice the stop
            // flag.
            this.GeniusProtocol.AbortConnection();
            this.GeniusProtocol.Dispose();
            // release the GeniusProtocol object to flush any remaining threads
            this.GeniusProtocol = null;
            // so that the next protocol created is started again
            this.isGeniusProtocolStarted = false;
        }

    }
}

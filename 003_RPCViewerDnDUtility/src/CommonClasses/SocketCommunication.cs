using System.Threading;
namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// Process-wide holder of the viewer's websocket, its only transport. Send and Receive use it
    /// when App.connType is 2, 4 or 5; any other value makes them do nothing.
    /// </summary>
    public class SocketCommunication
    {
        private static SocketCommunication instance;

        private RPCWebSocketClient m_WebSock;

        private SocketCommunication()
        {

        }

        #region Singleton Class
        /// <summary>
        /// Lazy creation without locking, so two threads making the first call at the same time
        /// could each create an instance.
        /// </summary>
        public static SocketCommunication GetInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SocketCommunication();
                }
                return instance;
            }
        }
        #endregion

        public void SetSocketObject(RPCWebSocketClient webSock)
        {
            m_WebSock = webSock;
        }

        /// <summary>
        /// Replaces ArrToReceive with the next whole queued websocket frame, whatever its length;
        /// SizeToReceive only has to be positive. A size of zero or less receives nothing.
        /// </summary>
        public void Receive(ref byte[] ArrToReceive, int SizeToReceive, int timeOut = 0)
        {
            if (SizeToReceive > 0)
            {
                if (App.connType == 2 || App.connType == 4 || App.connType == 5)
                {
                    if (m_WebSock != null)
                    {
                        if(timeOut < 0)
                        {
                            // -1 makes RecieveDataAsBinary wait without limit; the other branch
                            // uses its 400-tick default of about 20 s, after which the process is
                            // killed.
                            ArrToReceive = m_WebSock.RecieveDataAsBinary(-1);
                            if (ArrToReceive == null)
                            {
                                RPCViewerDnDLog.WriteLogFile("ArrToReceive is null");
                                return;
                            }
                        }
                        else
                        {
                            ArrToReceive = m_WebSock.RecieveDataAsBinary();
                            if (ArrToReceive == null)
                            {
                                RPCViewerDnDLog.WriteLogFile("ArrToReceive is null");
                                return;
                            }
                        }
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("WEBSOCK: Socket null");
                    }
                }
            }
        }

        public void Send(byte[] ArrToSend, int SizeToSend)
        {
            if (SizeToSend > 0)
            {
                if (App.connType == 2 || App.connType == 4 || App.connType == 5)
                {
                    if (m_WebSock != null)
                    {
                        Thread.Sleep(1);
                        // SendData throws SocketException after a failed retry; nothing here
                        // catches it.
                        m_WebSock.SendData(ArrToSend);
                    }
                    else
                    {
                        RPCViewerDnDLog.WriteLogFile("WEBSOCK: (send) Socket null");
                    }
                }
            }
        }
    }
}

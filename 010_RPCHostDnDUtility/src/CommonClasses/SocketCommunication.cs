/*
 * Keeps one process-wide object holding a raw LAN socket and a websocket client, and routes
 * Receive and Send to one of them by App.connType. Values 1 or 3 use the raw socket, 2, 4 or 5 use
 * the websocket, and any other value does nothing. Callers hand over the transports with
 * SetSocketObject before receiving or sending; a missing transport is only logged.
 * CheckIfConnected reports whether either transport is up.
 */
using System.Net.Sockets;
using System.Threading;
using WebSocketSharp;
namespace RPCHostDnDUtility.CommonClasses
{
    public class SocketCommunication
    {
        /// <summary>
        /// Created on the first read of GetInstance; the private constructor leaves that getter as
        /// the only way to obtain an instance.
        /// </summary>
        private static SocketCommunication instance;

        private Socket m_lanSock;
        private RPCWebSocketClient m_WebSock;

        private SocketCommunication()
        {

        }

        #region Singleton Class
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

        /// <summary>
        /// Setting one transport leaves the other in place, so both may be held at once; which one
        /// is used depends only on App.connType.
        /// </summary>
        public void SetSocketObject(Socket sock)
        {
            m_lanSock = sock;
        }

        public void SetSocketObject(RPCWebSocketClient webSock)
        {
            m_WebSock = webSock;
        }

        public bool CheckIfConnected()
        {
            bool isLANConnected = false;
            bool isWebsockConnected = false;

            if(m_lanSock != null)
            {
                if(m_lanSock.Connected)
                    isLANConnected = true;
            }

            if(m_WebSock != null)
            {
                if (m_WebSock.isConnected)
                    isWebsockConnected = true;
            }

            // True when either transport reports connected. For the websocket, that means the
            // server's success status frame has arrived and no close, error or 405 frame has come
            // since.
            return isLANConnected | isWebsockConnected;
        }

        /// <summary>
        /// On the raw socket this fills ArrToReceive up to SizeToReceive bytes, looping because Receive
        /// may return fewer. On the websocket it replaces ArrToReceive with the next whole queued
        /// frame, whatever its length; SizeToReceive only has to be positive there. A size of zero or
        /// less receives nothing.
        /// </summary>
        public void Receive(ref byte[] ArrToReceive, int SizeToReceive, int timeOut = 0)
        {
            // tempSize counts the bytes still missing, and SizeToReceive - tempSize is the offset
            // for the next read. Example: for 100 bytes, a first Receive of 60 leaves tempSize at
            // 40, so the next read fills offsets 60 to 99.
            int tempSize = SizeToReceive;
            if (SizeToReceive > 0)
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    if (m_lanSock != null)
                    {
                        if(timeOut < 0)
                        {
                            // A ReceiveTimeout of 0 means no timeout, so a negative timeOut blocks
                            // until the peer sends data or closes.
                            m_lanSock.ReceiveTimeout = 0;
                            int rec;
                            while (tempSize > 0)
                            {
                                int indexToReceive = SizeToReceive - tempSize;
                                if (indexToReceive < 0)
                                {
                                    RPCHostDnDLog.WriteLogFile("Error: Data Received More than Required");
                                    return;
                                }

                                // If the peer closes, Receive returns 0; that ends the wait with
                                // SocketException.
                                rec = m_lanSock.Receive(ArrToReceive, indexToReceive, tempSize, SocketFlags.None);
                                if (rec == 0)
                                {
                                    throw new SocketException((int)SocketError.ConnectionReset);
                                }
                                tempSize -= rec;
                            }

                        }
                        else
                        {
                            //For Popups to go out if no response is received
                            m_lanSock.ReceiveTimeout = 20000;
                            int rec;
                            while (tempSize > 0)
                            {
                                int indexToReceive = SizeToReceive - tempSize;
                                if (indexToReceive < 0)
                                {
                                    RPCHostDnDLog.WriteLogFile("Error: Data Received More than Required");
                                    return;
                                }

                                // After 20 s without data, or when the peer closes (Receive
                                // returns 0), SocketException propagates to the caller.
                                rec = m_lanSock.Receive(ArrToReceive, indexToReceive, tempSize, SocketFlags.None);
                                if (rec == 0)
                                {
                                    throw new SocketException((int)SocketError.ConnectionReset);
                                }
                                tempSize -= rec;
                            }
                        }
                    }
                    else
                    {
                        RPCHostDnDLog.WriteLogFile("LAN: Socket null");
                    }

                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 5)
                {
                    if (m_WebSock != null)
                    {
                        // Only the sign of timeOut matters here. A negative value waits for a
                        // frame without limit; anything else uses the client's default of about 20
                        // s, after which it ends the process or throws SocketException.
                        if(timeOut < 0)
                        {
                            ArrToReceive = m_WebSock.RecieveDataAsBinary(-1);
                            // Null comes back when the dequeue found nothing; ArrToReceive is then
                            // left null for the caller.
                            if (ArrToReceive == null)
                            {
                                RPCHostDnDLog.WriteLogFile("ArrToReceive is null");
                                return;
                            }
                        }
                        else
                        {
                            ArrToReceive = m_WebSock.RecieveDataAsBinary();
                            if (ArrToReceive == null)
                            {
                                RPCHostDnDLog.WriteLogFile("ArrToReceive is null");
                                return;
                            }
                        }
                    }
                    else
                    {
                        RPCHostDnDLog.WriteLogFile("WEBSOCK: Socket null");
                    }
                }
            }
        }

        /// <summary>
        /// The raw socket sends the first SizeToSend bytes of ArrToSend. The websocket sends the
        /// whole array as one binary frame whatever SizeToSend is, which only has to be positive.
        /// </summary>
        public void Send(byte[] ArrToSend, int SizeToSend)
        {
            if (SizeToSend > 0)
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    if (m_lanSock != null)
                    {
                        m_lanSock.Send(ArrToSend, SizeToSend, SocketFlags.None);
                    }
                    else
                    {
                        RPCHostDnDLog.WriteLogFile("LAN: (send) Socket null");
                    }

                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 5)
                {
                    if (m_WebSock != null)
                    {
                        Thread.Sleep(1);
                        // SendData's bool result is not checked; after a second failed attempt it
                        // throws SocketException, which reaches the caller of Send.
                        m_WebSock.SendData(ArrToSend);
                    }
                    else
                    {
                        RPCHostDnDLog.WriteLogFile("WEBSOCK: (send) Socket null");
                    }
                }
            }
        }
    }
}

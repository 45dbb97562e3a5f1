/*
 * Holds one process-wide pair of connections, a raw LAN socket and a websocket client, and routes
 * Receive and Send by App.connType: 1 or 3 use the LAN socket, 2, 4 or 5 the websocket, and any
 * other value does nothing. The SetSocketObject overloads must register a connection before it can
 * carry data; a null connection is logged and the call returns.
 */
using FileBrowser.cs;
using System.Net.Sockets;
using WebSocketClient;

namespace BranoVo
{
    public class SocketCommunication
    {
        /// <summary>
        /// Created lazily on first access to GetInstance.
        /// </summary>
        private static SocketCommunication instance;

        private Socket m_lanSock = null;
        private JALVERAWebSocketClient m_WebSock = null;

        private SocketCommunication()
        {
        }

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
        public void SetSocketObject(Socket sock)
        {
            m_lanSock = sock;
        }
        public void SetSocketObject(JALVERAWebSocketClient webSock)
        {
            m_WebSock = webSock;
        }
        /// <summary>
        /// True if either connection reports connected, whatever App.connType selects;
        /// Socket.Connected reflects the state as of the last operation.
        /// </summary>
        public bool CheckIfConnected()
        {
            bool isLANConnected = false;
            bool isWebsockConnected = false;
            if (m_lanSock != null && m_lanSock.Connected == true)
            {
                isLANConnected = true;
            }
            if (m_WebSock != null && m_WebSock.isConnected == true)
            {
                isWebsockConnected = true;
            }
            return (isLANConnected || isWebsockConnected);
        }
        /// <summary>
        /// For LAN the caller supplies a buffer of at least SizeToReceive bytes, and the loop fills
        /// it from offset 0 until that many arrive. For websocket the array is replaced by one
        /// received message, whatever its size. A negative size returns at once; zero skips the
        /// loop.
        /// </summary>
        public void Receive(ref byte[] ArrToReceive, int SizeToReceive, int timeOut = 0)
        {

            if (SizeToReceive < 0)
            {
                return;
            }
            int RecdTempLen = SizeToReceive;
            while (RecdTempLen > 0)
            {
                int actRecvLen, totRecLen;
                if (App.connType == 1 || App.connType == 3)
                {
                    if (m_lanSock == null)
                    {                     
                            RPCFTLog.WriteLogFile("LAN: Socket null");
                        return;
                    }
                    if (timeOut < 0)
                    {
                        m_lanSock.ReceiveTimeout = 0;
                    }
                    else
                    {
                        // A negative timeOut means no limit (0 is infinite for
                        // Socket.ReceiveTimeout); any other value, including 0, means 20 seconds,
                        // after which Receive throws SocketException.
                        m_lanSock.ReceiveTimeout = 20 * 1000;
                    }
                    // The offset equals bytes already received: with SizeToReceive 100, a first
                    // read of 60 leaves RecdTempLen 40, so the next read writes 40 bytes at offset
                    // 60.
                    actRecvLen = SizeToReceive - RecdTempLen;

                    if (actRecvLen < 0)
                    {
                        if (App.TestingLogEnable)
                            RPCFTLog.WriteLogFile("Error: Data Received More than Required");
                        break;
                    }
                  

                    totRecLen = m_lanSock.Receive(ArrToReceive, actRecvLen, RecdTempLen, SocketFlags.None);
                    // Zero bytes means the peer closed the connection; callers see this as
                    // ArrToReceive being null.
                    if (totRecLen == 0)
                    {
                        RPCFTLog.WriteLogFile("LAN: connection closed");
                        ArrToReceive = null;
                        return;
                    }



                    RecdTempLen = RecdTempLen - totRecLen;
                    
                }

                else if (App.connType == 2 || App.connType == 4 || App.connType == 5)
                {
                    if (m_WebSock == null)
                    {
                       RPCFTLog.WriteLogFile("WEBSOCK: Socket null");
                        return;
                    }
                    if (timeOut < 0)
                    {
                       

                        // A negative timeOut passes -1; any other value passes 0 in the call
                        // further down.
                        ArrToReceive = m_WebSock.RecieveDataAsBinary(-1);
                        if (ArrToReceive == null)
                        {
                            RPCFTLog.WriteLogFile("ArrToReceive is null");
                            return;
                        }
                  
                    }
                    else
                    {
                        

                        ArrToReceive = m_WebSock.RecieveDataAsBinary(0);
                        if (ArrToReceive == null)
                        {
                            RPCFTLog.WriteLogFile("ArrToReceive is null");
                            return;
                        }

                    }

                    // A websocket receive ends after one message, so SizeToReceive serves only as
                    // the entry check.
                    break;
                    
                }
                else
                {
                    break;
                }

               
            }

        }



        /// <summary>
        /// Sizes of zero or less send nothing. The LAN path sends the first SizeToSend bytes; the
        /// websocket path sends the whole array.
        /// </summary>
        public void Send(byte[] ArrToSend, int SizeToSend)
        {
            if (SizeToSend > 0)
            {
                if (App.connType == 1 || App.connType == 3)
                {
                    if (m_lanSock == null)
                    {                        
                            RPCFTLog.WriteLogFile("LAN: (send) Socket null");
                        return;
                    }
                    m_lanSock.Send(ArrToSend, SizeToSend, SocketFlags.None);

                }
                else if (App.connType == 2 || App.connType == 4 || App.connType == 5)
                {
                    if (m_WebSock == null)
                    {                        
                            RPCFTLog.WriteLogFile("WEBSOCK: (send) Socket null");
                        return;
                    }                    

                    System.Threading.Thread.Sleep(1);

                    m_WebSock.SendData(ArrToSend);
                }
            }
        }
    }
}

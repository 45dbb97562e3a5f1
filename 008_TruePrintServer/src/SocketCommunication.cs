using System;
using System.Net.Sockets;

namespace TruePrintServer
{
    /// <summary>
    /// Socket Connection Class Which have singleton instance for creating the 
    /// single connection by using that object, 
    /// and send request to RPCServer
    /// </summary>
    public class SocketCommunication
    {
        /// <summary>
        /// The instance is created lazily on first access and lives for the rest of the process.
        /// </summary>
        private static SocketCommunication instance = null;
        Socket m_lanSock;
        private SocketCommunication()
        {

        }
        /// <summary>
        /// instance of the communication to  
        /// create the socket communication object will created the singleton instance for Socket Communication Object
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

        /// <summary>
        /// Set the socket object for the connection to sent the data to the RPCServer
        /// </summary>
        /// <param name="sock"></param>
        public void SetSocketObject(Socket sock)
        {
            // A previously set socket is replaced without being closed.
            m_lanSock = sock;
        }

        /// <summary>
        /// Check whether the socket is set and connected
        /// </summary>
        public bool CheckIfConnected()
        {
            bool isConnected = false;
            if (m_lanSock != null)
            {
                // Connected reflects the state as of the last socket operation, not a live check.
                if (m_lanSock.Connected)
                    isConnected = true;                
            }
            return isConnected;
        }

        /// <summary>
        /// Send the data over the socket to the RPCServer
        /// </summary>
        /// <param name="ArrToSend">Buffer data to be send</param>
        /// <param name="SizeToSend">Size of the Data to be sent</param>
        public void Send(Byte[] ArrToSend,int SizeToSend)
        {
            // A size of zero or less, or a socket that was never set, sends nothing and reports no
            // error.
            if (SizeToSend > 0)
            {
                if(m_lanSock != null)
                    m_lanSock.Send(ArrToSend, SizeToSend, SocketFlags.None);                              
            }
        }
    }
}

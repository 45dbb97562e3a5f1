using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using WebSocketSharp;

namespace ObriTo
{
    /// <summary>
    /// Wraps a websocket-sharp connection and splits incoming frames into a binary queue and a text
    /// queue that callers poll. isConnected is set only by server text replies, close and error,
    /// never by opening the socket. ObriTo's copy of 010's class, writing to ObriTo's log; the host
    /// list refresh reads its text side only.
    /// </summary>
    public class RPCWebSocketClient
    {
        public event EventHandler onDisconnected;
        private WebSocket ws;
        private Object _handle;
        private ConcurrentQueue<byte[]> _binaryMessageQueue;
        private ConcurrentQueue<string> _textMessageQueue;

        public bool isConnected;
  
        public RPCWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy)
        {
            // The casts let Tls11 and Tls12 be requested through the SslProtocols type by their
            // numeric flag values; they are ORed so any of the three versions may be negotiated.
            SslProtocols sslTlsVersions =
                            (SslProtocols)SslProtocolsHack.Tls
                            | (SslProtocols)SslProtocolsHack.Tls11
                            | (SslProtocols)SslProtocolsHack.Tls12
                            ;

            // This replaces the process-wide callback, so every HTTPS or TLS connection in the
            // process accepts a certificate only when there are no policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            ws = new WebSocketSharp.WebSocket(url);
            if (ws != null)
            {
                _handle = new Object();
                ws.OnOpen += new EventHandler(ws_OnOpen);
                ws.OnMessage += new EventHandler<MessageEventArgs>(ws_OnMessage);
                ws.OnError += new EventHandler<ErrorEventArgs>(ws_OnError);
                ws.OnClose += new EventHandler<CloseEventArgs>(ws_OnClose);
                ws.SslConfiguration.EnabledSslProtocols = sslTlsVersions;
                _binaryMessageQueue = new ConcurrentQueue<byte[]>();
                _textMessageQueue = new ConcurrentQueue<string>();
                // A null proxy URL means a direct connection; the proxy must be set before
                // Connect.
                if (urlProxy != null)
                {
                    ws.SetProxy(urlProxy, usernameProxy, passwordProxy);
                }
                // Connect returns without setting isConnected; it becomes true only once the
                // server sends a text reply holding success_code 201.
                ws.Connect();
            }
            else
            {
                this.isConnected = false;
            }
        }

        void ws_OnClose(object sender, CloseEventArgs e)
        {
            this.isConnected = false;
        }

        void ws_OnError(object sender, ErrorEventArgs e)
        {
            this.isConnected = false;
         }

        /// <summary>
        /// Runs on the websocket-sharp receive thread. Binary frames are queued in arrival order;
        /// text frames are either status replies or queued for RecieveDataAsString.
        /// </summary>
        void ws_OnMessage(object sender, MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                lock (_handle)
                {
                    try
                    {
                        if (e.RawData != null)
                        {
                            _binaryMessageQueue.Enqueue(e.RawData);
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("e.Rawdata is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("exception: " + ex.ToString());
                    }
                }
            }
            else if (e.IsText)
            {
                // Status replies are matched by substring, so the exact quoting and spacing must
                // match or the message falls through to the text queue.
                if (e.Data.Contains("\"success_code\":\"201\""))
                {
                    this.isConnected = true;
                }
                else if (e.Data.Contains("\"error_code\":\"405\""))
                {
                    this.isConnected = false;
                    try
                    {
                        // With no subscriber onDisconnected is null and the call throws; the empty
                        // catch absorbs that along with any handler exception.
                        onDisconnected(null, null);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    _textMessageQueue.Enqueue(e.Data);
                }
            }
        }

        void ws_OnOpen(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// nTimeout is ignored; this blocks until a text frame is queued or the connection is lost
        /// (then it gives null).
        /// </summary>
        public string RecieveDataAsString(int nTimeout = 0)
        {
            string textData = string.Empty;
            while (_textMessageQueue.Count <= 0 && isConnected)
                Thread.Sleep(100);

            _textMessageQueue.TryDequeue(out textData);
            
            return textData;
        }

        /// <summary>
        /// Returns false only for null input. A failed send is retried once after 10 ms, and a
        /// second failure throws SocketException instead of returning false.
        /// </summary>
        public bool SendData(string strData)
        {
            if (strData == null)
            {
                RPCSuiteLog.WriteLogFile("Send: strData is null");
                return false;
            }
            bool success = Send(() => ws.Send(strData));
            if(success == false)
            {
                Thread.Sleep(10);
                success = Send(() => ws.Send(strData));
                if(success == false)
                {
                    RPCSuiteLog.WriteLogFile("Send Failed... readyState of socket is " + ws.ReadyState);
                    throw new SocketException();
                }
            }
            return true;
        }

        // The package's Send returns nothing and throws when the socket is not open: a send counts
        // as done when the socket was open before it and still is after it.
        private bool Send(Action send)
        {
            if (ws.ReadyState != WebSocketState.Open)
                return false;
            send();
            return ws.ReadyState == WebSocketState.Open;
        }

        public void CloseConnection()
        {
            ws.Close();
            this.isConnected = false;
        }
    }

    enum SslProtocolsHack
    {
        /// <summary>
        /// Numeric values of the TLS 1.0, 1.1 and 1.2 flags, kept here so they can be cast to
        /// SslProtocols.
        /// </summary>
        Tls = 192,
        Tls11 = 768,
        Tls12 = 3072
    }
}

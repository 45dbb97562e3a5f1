using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using WebSocketSharp;
using FileBrowser.cs;
using BranoVo;

namespace WebSocketClient
{
    /// <summary>
    /// BranoVo's copy of the suite's relay websocket client.
    /// Wraps a websocket-sharp connection and queues incoming binary frames for callers to poll;
    /// text frames are read only as status replies. isConnected is set only by those replies,
    /// close and error, never by opening the socket.
    /// </summary>
    public class JALVERAWebSocketClient
    {
        public event EventHandler onDisconnected;
        private WebSocket ws;
        private Object _handle;
        private ConcurrentQueue<byte[]> _binaryMessageQueue;

        public bool isConnected;
  
        public JALVERAWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy)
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
        /// text frames other than the status replies are dropped.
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
                            RPCFTLog.WriteLogFile("e.Rawdata is null");
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("exception: " + ex.ToString());
                    }
                }
            }
            else if (e.IsText)
            {
                // Status replies are matched by substring, so the exact quoting and spacing must
                // match or the message is dropped.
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
            }
        }

        void ws_OnOpen(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A negative timeout skips the wait limit and blocks until data arrives. Otherwise the
        /// timeout counts 50 ms ticks: values above 2000 ms become nTimeout / 50 ticks, for example
        /// 5000 becomes 100 ticks or about 5 s, and anything up to 2000, including the default 0,
        /// becomes 400 ticks or about 20 s.
        /// </summary>
        public byte[] RecieveDataAsBinary(int nTimeout = 0)
        {
            byte[] rawData = null;

            if(nTimeout > -1)
            {
                int waitCount = 0;

                nTimeout = nTimeout > 2000 ? (nTimeout / 50) : 400;
                
                while(_binaryMessageQueue.Count <= 0)
                {
                    waitCount++;
                    Thread.Sleep(50);

                    // On timeout the process is killed outright; the steps that follow run only if
                    // Kill throws.
                    if(waitCount > nTimeout)
                    {
                        RPCFTLog.WriteLogFile("timeout exception in RDAB " + waitCount + " > " + nTimeout);
                        try
                        {
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                            System.Windows.Application.Current.MainWindow.Close();
                            Environment.Exit(0);
                            System.Windows.Application.Current.Shutdown();
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Exception @ RecieveDataAsBinary [" + ex.ToString() + "]");
                        }

                        if (App.bCopyPaste || App.isDragAndDrop)
                        {
                            Thread.Sleep(5000);
                            Environment.Exit(0);
                            System.Windows.Application.Current.Shutdown();
                        }
                        else
                        {
                            throw new SocketException();
                        }
                    }
                }
            }

            // Reached after the wait loop or directly when nTimeout is negative; it polls every
            // 100 ms with no limit.
            while (_binaryMessageQueue.Count <= 0)
                Thread.Sleep(100);

            _binaryMessageQueue.TryDequeue(out rawData);
            return rawData;
        }

        /// <summary>
        /// Returns false only for null input. A failed send is retried once after 10 ms, and a
        /// second failure throws SocketException instead of returning false.
        /// </summary>
        public bool SendData(Byte[] byteData)
        {
            if (byteData == null)
            {
                RPCFTLog.WriteLogFile("Send: byteData is null");
                return false;
            }
            bool success = Send(() => ws.Send(byteData));
            if(success == false)
            {
                Thread.Sleep(10);
                success = Send(() => ws.Send(byteData));
                if (success == false)
                {
                    RPCFTLog.WriteLogFile("Send Failed... readyState of socket is " + ws.ReadyState);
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

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using FileBrowser.cs;
using WebSocketClient;

namespace BranoVo
{
    /// <summary>
    /// Host window of the file transfer: connects to the viewer as App.connType says, starts the
    /// control pipe and serves the viewer's commands through CFileTransfer and CFTSubSet.
    /// </summary>
    public partial class MainWindow : Window
    {
        private Socket senderSock;
        private Socket listenSock;
        private JALVERAWebSocketClient webSockClient;
        private Thread ReceiveThread;
        private NamedPipeServer pipeServer;
        private CFileTransfer HostFT;
        private FileTransferPopup ftPopup;

        public MainWindow()
        {
            RPCFTLog.WriteLogFile("BranoVo host: start, connType " + App.connType);
            InitializeComponent();
            if (App.NoOfArguements == 2)
            {
                // One-time access registration; it ends the process when it is done.
                new ConfigureOnetimeAccess();
                return;
            }
            ftPopup = new FileTransferPopup();
            StartServerPipe();
            Reconnection(false);
        }

        /// <summary>
        /// Control pipe for the messages 300-322, 901 and 902; NamedPipeServer calls this again
        /// when the pipe breaks.
        /// </summary>
        public void StartServerPipe()
        {
            pipeServer = new NamedPipeServer(this);
            pipeServer.PipeName = @"\\.\pipe\BRANOVO" + App.hostdesc;
            pipeServer.Start();
        }

        /// <summary>
        /// Drops the current connection (a pending accept or connect ends with it) and connects
        /// again with the App settings, off the calling thread; an open transfer set gets the new
        /// socket.
        /// </summary>
        public void Reconnection(bool reconnection)
        {
            CloseSockets();
            new Thread(() => Connect(reconnection)) { IsBackground = true }.Start();
        }

        private void Connect(bool reconnection)
        {
            lock (this)
            {
                if ((ReceiveThread != null) && ReceiveThread.IsAlive)
                {
                    ReceiveThread.Abort();
                }
                try
                {
                    if (App.connType == 1 || App.connType == 3)
                    {
                        ConnectLAN();
                    }
                    else if (App.connType == 2 || App.connType == 4 || App.connType == 5)
                    {
                        ConnectWebSocket();
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Connection failed: " + ex.Message);
                }
                if (!SocketCommunication.GetInstance.CheckIfConnected())
                {
                    UpdateUI("Not connected");
                    return;
                }
                if (reconnection && HostFT != null)
                {
                    HostFT.ResumeH2V(senderSock);
                }
                UpdateUI("Connected");
                ReceiveThread = new Thread(ReceiveCommands) { IsBackground = true };
                ReceiveThread.Start();
            }
        }

        private void ConnectLAN()
        {
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(App.IP), App.port);
            if (App.IsServer)
            {
                RPCFTLog.WriteLogFile("LAN: waiting for the viewer on port " + App.port);
                listenSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listenSock.Bind(endPoint);
                listenSock.Listen(1);
                senderSock = listenSock.Accept();
            }
            else
            {
                RPCFTLog.WriteLogFile("LAN: connecting to the viewer on port " + App.port);
                senderSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                senderSock.Connect(endPoint);
            }
            SocketCommunication.GetInstance.SetSocketObject(senderSock);
        }

        private void ConnectWebSocket()
        {
            if (App.proxyTopic == string.Empty)
            {
                RPCFTLog.WriteLogFile("WEBSOCK: no proxy topic");
                return;
            }
            IniFile pIni = new IniFile("RPCSettings.ini");
            string ownerTopicID = pIni.Read(pIni.Read("Username", "DesktopIconClick"), "AT");
            string owner = string.Empty;
            if (string.Compare(App.proxyTopic, App.hostdesc) != 0 && !string.IsNullOrEmpty(ownerTopicID) && string.Compare(ownerTopicID, App.proxyTopic) != 0)
            {
                owner = "&token_owner=" + ownerTopicID;
            }
            string websock_url = "wss://" + App.bestProxy + "/proxy/connect?username=" + App.proxyTopic + owner
                + "&action=start_host_machine&machine_id=" + Uri.EscapeDataString(App.hostdesc) + "_ft&auth=true&token=" + App.token;
            RPCFTLog.WriteLogFile("wss url :[" + websock_url.Substring(0, websock_url.LastIndexOf("&token=")) + "]");

            string proxypath = string.Empty;
            string pUname = string.Empty, pPwd = string.Empty;
            string proxytype = pIni.Read("proxytype", "Proxy Settings");
            if (proxytype == "1" || proxytype == "2")
            {
                string pIP = pIni.Read("proxyip", "Proxy Settings");
                pUname = pIni.Read("username", "Proxy Settings");
                pPwd = pIni.Read("password", "Proxy Settings");
                if (!string.IsNullOrEmpty(pIP))
                {
                    proxypath = string.Concat("http://", pIP, ":", pIni.Read("proxyport", "Proxy Settings"));
                }
            }
            webSockClient = new JALVERAWebSocketClient(websock_url, proxypath, pUname, pPwd);
            // The relay confirms the connection with a text reply; it gets 20 seconds.
            for (int i = 0; i < 100 && !webSockClient.isConnected; i++)
            {
                Thread.Sleep(200);
            }
            if (webSockClient.isConnected)
            {
                SocketCommunication.GetInstance.SetSocketObject(webSockClient);
                RPCFTLog.WriteLogFile("WebSocket Connection Success.");
            }
            else
            {
                RPCFTLog.WriteLogFile("WebSock Timeout");
                webSockClient.CloseConnection();
            }
        }

        private void CloseSockets()
        {
            try
            {
                if (senderSock != null)
                {
                    senderSock.Close();
                }
                if (listenSock != null)
                {
                    listenSock.Close();
                }
                if (webSockClient != null)
                {
                    webSockClient.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Closing the connection: " + ex.Message);
            }
        }

        /// <summary>
        /// The viewer's commands, one byte each: 21 lists the items the viewer names, 22 sends the
        /// listed files, 43 resumes the file the viewer names and sends the rest.
        /// </summary>
        private void ReceiveCommands()
        {
            try
            {
                while (SocketCommunication.GetInstance.CheckIfConnected())
                {
                    byte[] command = new byte[1];
                    SocketCommunication.GetInstance.Receive(ref command, 1, -1);
                    if (command == null)
                    {
                        break;
                    }
                    RPCFTLog.WriteLogFile("msg: " + command[0]);
                    switch (command[0])
                    {
                        case RPCConstants.RPC_HFT_CMD_BACKUP:
                            {
                                CArchiveList archiveList = new CArchiveList();
                                string path;
                                while ((path = ReceivePath()) != null)
                                {
                                    archiveList.add(path);
                                }
                                App.stopFT = false;
                                ShowPopup(true);
                                HostFT = new CFileTransfer(this);
                                HostFT.DoUpload(archiveList, senderSock);
                                if (App.stopFT)
                                {
                                    ShowPopup(false);
                                }
                                break;
                            }
                        case RPCConstants.RPC_HFT_CMD_FULL_BACKUP:
                        case 43:
                            if (HostFT == null)
                            {
                                RPCFTLog.WriteLogFile("No listing to send");
                                break;
                            }
                            ShowPopup(true);
                            HostFT.SendFiles(command[0] == 43);
                            UpdateUI(App.stopFT ? "File transfer stopped" : "File transfer successfully completed");
                            ShowPopup(false);
                            break;
                        default:
                            RPCFTLog.WriteLogFile("Unknown message type " + command[0]);
                            break;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                RPCFTLog.WriteLogFile("Receive stopped for reconnection");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("EXCEPTION : ReceiveCommands : " + ex.ToString());
                ShowPopup(false);
                UpdateUI("Connection lost");
            }
        }

        /// <summary>
        /// One length-prefixed UTF-8 path; null at the 0 (or -5) that ends the list.
        /// </summary>
        private string ReceivePath()
        {
            byte[] len = new byte[4];
            SocketCommunication.GetInstance.Receive(ref len, 4);
            int pathLen = BitConverter.ToInt32(len, 0);
            if (pathLen <= 0)
            {
                return null;
            }
            byte[] pathBytes = new byte[pathLen];
            SocketCommunication.GetInstance.Receive(ref pathBytes, pathLen);
            return WindowsPath(Encoding.UTF8.GetString(pathBytes, 0, pathLen));
        }

        private void ShowPopup(bool show)
        {
            Dispatcher.Invoke(() =>
            {
                ftPopup.ReceiveFileLabel.Visibility = Visibility.Collapsed;
                ftPopup.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            });
        }

        /// <summary>
        /// Changes a viewer path to a Windows one: '/' to '\', and a drive colon after the first
        /// part when it has none.
        /// </summary>
        public string WindowsPath(string filepath)
        {
            if (filepath.Contains('/'))
            {
                filepath = filepath.Replace("\\", "").Replace(":", "");
            }
            filepath = filepath.Replace('/', '\\');
            if (filepath != @"\")
            {
                filepath = filepath.TrimStart('\\');
                if (!filepath.Contains(':'))
                {
                    int indexOfChar = filepath.IndexOf('\\');
                    if (indexOfChar != -1)
                    {
                        filepath = filepath.Insert(indexOfChar, ":");
                    }
                    else if (filepath.Length == 1)
                    {
                        filepath = filepath.Insert(1, ":");
                    }
                }
            }
            return filepath;
        }

        public void UpdateUI(string status)
        {
            RPCFTLog.WriteLogFile(status);
            Dispatcher.Invoke(() => StatusText.Text = status);
        }

        /// <summary>
        /// Ends the host: the pipe and the connection are closed and the process exits.
        /// </summary>
        public void CloseFT()
        {
            RPCFTLog.WriteLogFile("Closing file transfer host");
            if (pipeServer != null)
            {
                pipeServer.ClosePipe();
            }
            CloseSockets();
            Environment.Exit(0);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            CloseFT();
        }
    }
}

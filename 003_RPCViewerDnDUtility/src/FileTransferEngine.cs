using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RPCViewerDnDUtility.CommonClasses;

namespace RPCViewerDnDUtility
{
    /// <summary>
    /// The viewer's half of a viewer-to-host drop or paste, paired with the host's commands: 60 lists
    /// the items (the host answers 18 with the ones it already has and 19 with its free-space flag,
    /// then reads the total size), 62 creates each folder (11 or 12 back), 17 sends each file in the
    /// chunk framing the host's RestoreItem reads, and 41 ends the transfer (the host answers 0 or -1).
    /// </summary>
    internal class FileTransferEngine
    {
        private const int ChunkSize = 51200;
        private MainWindow main;

        public FileTransferEngine(MainWindow mainWindow)
        {
            main = mainWindow;
        }

        public void DoUploadForDragAndDrop(CArchiveList list, Socket sock, RPCWebSocketClient webSock, bool bDragAndDrop)
        {
            App.abortFT = false;
            Stopwatch stopwatch = Stopwatch.StartNew();
            string source = string.Empty;
            List<string> items = new List<string>();
            string item = string.Empty;
            while (list.get(ref item) == 1)
            {
                if (string.IsNullOrEmpty(item))
                    continue;
                if (source == string.Empty)
                    source = item.Substring(0, item.TrimEnd('\\').LastIndexOf('\\') + 1);
                AddItem(items, item);
            }
            list.goto_beginning();

            //Item list: path, size and last modified time of each item; folders end in '\'
            SendByte(RPCConstants.RPC_DD_CMD_DROP);
            SendText(source);
            Dictionary<string, string> itemRecords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int sendCount = 0;
            foreach (string path in items)
            {
                if (++sendCount >= 100 && (App.connType == 2 || App.connType == 4))
                {
                    sendCount = 0;
                    Thread.Sleep(50);
                }
                long size = 0;
                string lmd = "0";
                if (!path.EndsWith("\\"))
                {
                    FileInfo fi = new FileInfo(path);
                    size = fi.Length;
                    lmd = fi.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                }
                itemRecords[path] = size + "|" + lmd;
                SendText(path);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(size), sizeof(long));
                SendText(lmd);
            }
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(App.stopFT ? -5 : 0), sizeof(Int32));

            //18: items the host already has; a file with the same size and time is not sent again
            HashSet<string> skipped = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            ReceiveInt();
            int len;
            while ((len = ReceiveInt()) > 0)
            {
                string path = main.WindowsPath(ReceiveText(len));
                byte[] sizeArr = new byte[8];
                SocketCommunication.GetInstance.Receive(ref sizeArr, sizeof(long), 0);
                string lmd = ReceiveText(ReceiveInt());
                string record;
                if (itemRecords.TryGetValue(path, out record) && record == BitConverter.ToInt64(sizeArr, 0) + "|" + lmd.Trim())
                {
                    skipped.Add(path);
                    RPCViewerDnDLog.WriteLogFile("Host already has [" + path + "]");
                }
            }

            //19: free space flag, then the total size to send
            ReceiveInt();
            byte[] spaceFlag = new byte[1];
            SocketCommunication.GetInstance.Receive(ref spaceFlag, sizeof(byte), 0);
            long total = 0;
            foreach (string path in items)
            {
                if (!path.EndsWith("\\") && !skipped.Contains(path))
                    total += new FileInfo(path).Length;
            }
            main.TotalBackupSetSize = total;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(total), sizeof(long));
            if (spaceFlag[0] == 0)
            {
                RPCViewerDnDLog.WriteLogFile("Low disk space in host machine");
                main.UpdateDnDnCnPErrorMessage("Low disk space in destination machine. Free up space and try again.");
                Thread.Sleep(5000);
                main.UserCloseForDragAndDrop();
                return;
            }

            bool partialFailure = false;
            foreach (string path in items)
            {
                if (App.stopFT || App.abortFT)
                    break;
                if (path.EndsWith("\\"))
                {
                    SendByte(RPCConstants.RPC_DD_CMD_DROP_FOLDER);
                    SendText(path.Substring(source.Length));
                    if (ReceiveInt() != RPCConstants.RPC_FT_CMD_CREATE_NEW_FOLDER_SUCCESS)
                    {
                        RPCViewerDnDLog.WriteLogFile("Host couldn't create folder [" + path + "]");
                        App.abortFT = true;
                    }
                }
                else if (!skipped.Contains(path))
                {
                    if (!SendFile(path, stopwatch))
                        partialFailure = true;
                }
            }

            //41: end of transfer, the host answers 0 when every file was written
            SendByte(RPCConstants.RPC_FT_CMD_FULL_BACKUP_COMPLETE);
            int result = ReceiveInt(-1);
            RPCViewerDnDLog.WriteLogFile("Transfer result from host: " + result);
            if (result != 0 || partialFailure || App.abortFT)
            {
                main.UpdateDnDnCnPErrorMessage("One or more file(s) didn't transfer sucessfully");
                Thread.Sleep(3000);
            }
            main.EndOfDragAndDrop();
        }

        private void AddItem(List<string> items, string path)
        {
            if (Directory.Exists(path))
            {
                items.Add(path.TrimEnd('\\') + "\\");
                foreach (string entry in Directory.GetFileSystemEntries(path))
                {
                    AddItem(items, entry);
                }
            }
            else if (File.Exists(path))
            {
                items.Add(path);
            }
            else
            {
                RPCViewerDnDLog.WriteLogFile("Item not found [" + path + "]");
            }
        }

        /// <summary>
        /// 17: path and size, then each chunk as its length, its compressed length (0 when sent as
        /// it is) and its bytes (encrypted, after their length, on a LAN connection), then 0.
        /// </summary>
        private bool SendFile(string path, Stopwatch stopwatch)
        {
            FileStream fs;
            try
            {
                fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("Couldn't read [" + path + "] " + e.Message);
                return false;
            }
            using (fs)
            {
                bool exclude = RPCConstants.EXCLUDE_EXTN.Contains(Path.GetExtension(path) + "|");
                SendByte(RPCConstants.RPC_FT_CMD_FULL_BACKUP);
                SendText(path);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(fs.Length), sizeof(long));
                byte[] buffer = new byte[ChunkSize];
                int read, chunkCount = 0;
                while ((read = fs.Read(buffer, 0, ChunkSize)) > 0)
                {
                    byte[] data = new byte[read];
                    Buffer.BlockCopy(buffer, 0, data, 0, read);
                    if (!exclude)
                        data = main.compressTool.compressData(data);
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(read), sizeof(Int32));
                    SocketCommunication.GetInstance.Send(BitConverter.GetBytes(exclude ? 0 : data.Length), sizeof(Int32));
                    if (App.connType != 2 && App.connType != 4)
                    {
                        data = main.encryptTool.EncryptData(data);
                        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(data.Length), sizeof(Int32));
                    }
                    SocketCommunication.GetInstance.Send(data, data.Length);
                    main.UpdateProgress(path, read, main.TotalBackupSetSize, stopwatch.Elapsed, false);
                    if (++chunkCount >= 100 && (App.connType == 2 || App.connType == 4))
                    {
                        chunkCount = 0;
                        Thread.Sleep(50);
                    }
                }
            }
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), sizeof(Int32));
            return true;
        }

        private void SendByte(int code)
        {
            SocketCommunication.GetInstance.Send(new byte[] { (byte)code }, sizeof(byte));
        }

        private void SendText(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(bytes.Length), sizeof(Int32));
            SocketCommunication.GetInstance.Send(bytes, bytes.Length);
        }

        private int ReceiveInt(int timeOut = 0)
        {
            byte[] arr = new byte[4];
            SocketCommunication.GetInstance.Receive(ref arr, sizeof(Int32), timeOut);
            return BitConverter.ToInt32(arr, 0);
        }

        private string ReceiveText(int len)
        {
            byte[] arr = new byte[len];
            SocketCommunication.GetInstance.Receive(ref arr, len, 0);
            return Encoding.UTF8.GetString(arr, 0, arr.Length);
        }
    }
}

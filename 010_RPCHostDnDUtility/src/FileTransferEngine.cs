using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RPCHostDnDUtility.CommonClasses;

namespace RPCHostDnDUtility
{
    /// <summary>
    /// Command 21, the host-to-viewer listing: walks the selected items breadth-first (the items
    /// first, then each folder's entries) and sends each one's record in batches of 1000: UTF-8 path
    /// (folders end in "\"), 8-byte size, 4-byte length and the local "MM/dd/yyyy HH:mm:ss" time
    /// (folders: size 0, time "0"). The list ends with 0 and the 8-byte total size.
    /// </summary>
    class FileTransferEngine
    {
        private MainWindow MInstance;
        private long TotalSize;

        public FileTransferEngine(MainWindow MainInstance)
        {
            MInstance = MainInstance;
        }

        public int DoUpload(CArchiveList m_SendInputList, Socket sock)
        {
            TotalSize = 0;
            long nItemCount = 0;

            Queue<string> folders = new Queue<string>();
            List<string> sList = new List<string>();
            string strPath = string.Empty;
            while (m_SendInputList.get(ref strPath) == 1)
            {
                sList.Add(strPath);
            }
            m_SendInputList.goto_beginning();

            while (sList.Count > 0)
            {
                foreach (string item in sList)
                {
                    if (Directory.Exists(item))
                    {
                        folders.Enqueue(item);
                    }
                }
                send_upload_list_info_to_Viewer(sList);
                nItemCount += sList.Count;
                sList = GetNextSet(folders, 1000);
            }

            // The 4-byte value 0 ends the list; the total size follows.
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(TotalSize), 8);
            MInstance.TotalBackupSetSize = TotalSize;
            RPCHostDnDLog.WriteLogFile("Total files to Transfer : [" + nItemCount + "] size [" + TotalSize + "]");
            return 1;
        }

        /// <summary>
        /// The entries of the queued folders, up to nSetMaxSize; a folder whose entries don't fit
        /// is listed whole in this set.
        /// </summary>
        private List<string> GetNextSet(Queue<string> folders, int nSetMaxSize)
        {
            List<string> set = new List<string>();
            while (set.Count < nSetMaxSize && folders.Count > 0)
            {
                string folder = folders.Dequeue();
                try
                {
                    set.AddRange(Directory.EnumerateFileSystemEntries(folder.TrimEnd('\\') + "\\"));
                }
                catch (Exception e)
                {
                    RPCHostDnDLog.WriteLogFile("Could not list folder [" + folder + "] " + e.Message);
                }
            }
            return set;
        }

        private void send_upload_list_info_to_Viewer(List<string> m_ftList)
        {
            int iIndex = 0;
            foreach (string strItem in m_ftList)
            {
                // After every 100 records on connection types 2 and 4 the loop sleeps 50 ms.
                if (iIndex >= 100)
                {
                    iIndex = 0;
                    if (App.connType == 2 || App.connType == 4)
                    {
                        Thread.Sleep(50);
                    }
                }

                string strSendPath = strItem;
                long lFileSize = 0;
                string strWriteTime = "0";
                if (Directory.Exists(strItem))
                {
                    strSendPath = strItem.TrimEnd('\\') + "\\";
                }
                else if (File.Exists(strItem))
                {
                    FileInfo fl = new FileInfo(strItem);
                    lFileSize = fl.Length;
                    strWriteTime = fl.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    TotalSize += lFileSize;
                }
                else
                {
                    RPCHostDnDLog.WriteLogFile("Item not found, not listed [" + strItem + "]");
                    continue;
                }

                byte[] bPath = Encoding.UTF8.GetBytes(strSendPath);
                byte[] bModTime = Encoding.UTF8.GetBytes(strWriteTime);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(bPath.Length), 4);
                SocketCommunication.GetInstance.Send(bPath, bPath.Length);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(lFileSize), 8);
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(bModTime.Length), 4);
                SocketCommunication.GetInstance.Send(bModTime, bModTime.Length);
                iIndex++;
            }
        }
    }
}

/*
 * Streams files to the viewer over the shared SocketCommunication connection. Each file goes as a
 * header, then encrypted chunks of at most 51,200 bytes, then a 4-byte zero; chunks are compressed
 * unless RPCConstants.EXCLUDE_EXTN lists the extension. send_upload_list_info_to_Viewer first
 * announces the paths in m_ftList, and get_upload_list_ack moves those the viewer reports as
 * existing into excludedFileList. StartFileTransfer sends a whole file, while
 * InitiateResumeBackupH2V serves a viewer request for a path in either list, starting from the
 * byte offset the viewer returns. Both drop the file from both lists after its last chunk.
 * Integers are BitConverter bytes in machine order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Linq;
using zlib;

using System.Text;

namespace RPCHostDnDUtility.CommonClasses
{
    public class CFTSubSet : CFTBase
    {
        /// <summary>
        /// Same list object the caller passed, so every path removed here is gone from the caller's
        /// list too; holds the paths still to send.
        /// </summary>
        List<string> m_ftList;
        Socket m_sock;
        private long sendSize;
        /// <summary>
        /// Set only by the second constructor; its WindowsPath converts paths received from the
        /// viewer before they are compared with the lists.
        /// </summary>
        private MainWindow MInstance = null;

        public AESEncryptionTool encryptTool = new AESEncryptionTool();
        public CompressionHelper compressTool = new CompressionHelper();

        /// <summary>
        /// Paths the viewer reported as already existing; cleared at the start of each
        /// get_upload_list_ack, and still accepted by a resume request.
        /// </summary>
        private List<string> excludedFileList = new List<string>();

        /// <summary>
        /// 51,200 bytes: the largest raw chunk read and sent in one frame.
        /// </summary>
        private int _bufferSize = 5120 * 10;

        /// <summary>
        /// Stores the paths and command type in members inherited from CFTBase and leaves MInstance
        /// null.
        /// </summary>
        public CFTSubSet(string strSource_parent_path, string strDest_parent_path, ft_type nCommandType, ref List<string> ftList)
        {
            m_strSource_parent_path = strSource_parent_path;
            m_strDest_parent_path = strDest_parent_path;
            m_nCommandType = nCommandType;
            m_ftList = ftList;
        }
        /// <summary>
        /// Used for transfers over a connection; keeps the window for path conversion.
        /// </summary>
        public CFTSubSet(MainWindow MainInstance, ft_type nCommandType, ref List<string> ftList, Socket sock, long TotalSize)
        {
            m_nCommandType = nCommandType;
            m_ftList = ftList;
            m_sock = sock;
            sendSize = TotalSize;
            this.MInstance = MainInstance;
        }

        /// <summary>
        /// Only the socket changes; both lists keep their contents.
        /// </summary>
        public void UpdateSocketAfterReconnectionH2V(Socket sock)
        {
            m_sock = sock;
        }


        ///--------------ResumeBackupChanges-----START

        private void InitiateResumeBackupH2V()
        {
            // Reads the viewer's request: a 4-byte path length, then that many UTF-8 bytes.
            byte[] ReceiveData = new byte[4];
            SocketCommunication.GetInstance.Receive(ref ReceiveData, 4, 0);

            int iRecLen = BitConverter.ToInt32(ReceiveData, 0);

            // A length of zero or less means no file is requested, and nothing is sent back.
            if (iRecLen < 1)
                return;
            byte[] recPathBuf = new byte[iRecLen];
            SocketCommunication.GetInstance.Receive(ref recPathBuf, iRecLen, 0);

            string filePath = Encoding.UTF8.GetString(recPathBuf, 0, iRecLen);
            filePath = MInstance.WindowsPath(filePath);

            // Only files still pending or reported as existing may be served; any other path is
            // logged and ignored without a reply.
            if (!m_ftList.Contains(filePath) && !excludedFileList.Contains(filePath))
            {
                RPCHostDnDLog.WriteLogFile("Resume requested for a file outside the transfer list: " + filePath);
                return;
            }

            bool excludeCompress = false;

            string fileExtn = Path.GetExtension(filePath);

            // The extension plus "|" is searched for in the pipe-ended list, case-sensitively; a
            // file with no extension gives just "|", which matches, so it goes uncompressed.
            excludeCompress = (RPCConstants.EXCLUDE_EXTN.Contains(fileExtn + "|")) ? true : false;

            FileInfo fileInfo = new FileInfo(filePath);

            long flen = fileInfo.Length;
            // Invariant culture keeps the timestamp text the same whatever the local culture:
            // always 19 ASCII characters, so 19 bytes.
            string strLastWriteTimeContent = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            byte[] strLFlenBufCont = BitConverter.GetBytes(flen);

            byte[] strlwtBufCont = System.Text.Encoding.UTF8.GetBytes(strLastWriteTimeContent);
            int lastWriteTimeLenCont = strlwtBufCont.Length;
            byte[] lwtlenBufCont = BitConverter.GetBytes(lastWriteTimeLenCont);

            // Reply order is file length (8 bytes), timestamp length (4), timestamp; the viewer
            // then answers with an 8-byte count of the bytes it already holds, used as the seek
            // offset.
            SocketCommunication.GetInstance.Send(strLFlenBufCont, 8);
            SocketCommunication.GetInstance.Send(lwtlenBufCont, 4);
            SocketCommunication.GetInstance.Send(strlwtBufCont, lastWriteTimeLenCont);

            byte[] offset = new byte[8];

            SocketCommunication.GetInstance.Receive(ref offset, 8, 0);
            long bytesWritten = BitConverter.ToInt64(offset, 0);

            FileStream stream = File.OpenRead(filePath);
            stream.Seek(bytesWritten, SeekOrigin.Begin);
            // Bytes left to send, capped at 51,200 and floored at 0: a 120,000-byte file at offset
            // 100,000 gives 20,000; an offset past the end gives 0.
            long bufferSize = Math.Min(_bufferSize, Math.Max(0, stream.Length - bytesWritten));

            byte[] fileContents = new byte[bufferSize];
            int bytesRead = 0;
            try
            {
                bytesRead = stream.Read(fileContents, 0, Convert.ToInt32(bufferSize));
            }
            catch (Exception ex)
            {
                // A read error is no end of file: the transfer fails and the file stays pending.
                stream.Dispose();
                throw;
            }

            // Nothing is left from the offset on, so only the terminator is sent and the file
            // counts as done.
            if (bytesRead == 0)
            {
                //send file end info
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
                stream.Dispose();
                m_ftList.Remove(filePath);
                excludedFileList.Remove(filePath);
                return;
            }
            // Same chunk loop as StartFileTransfer, but starting at the viewer's offset and
            // without a path header, since the viewer named the file.
            while (bytesRead > 0)
            {
                if (!excludeCompress)
                    SendChunkForProcessing(fileContents, fileContents.Length);
                else
                    SendChunkForProcessingWithoutCompression(fileContents, fileContents.Length);

                try
                {
                    bytesRead = stream.Read(fileContents, 0, fileContents.Length);
                }
                catch (Exception ex)
                {
                    stream.Dispose();
                    throw;
                }

                // A short read is the file's tail: it is copied into an exact-size array so no
                // stale bytes from the previous chunk go out, then sent, and the loop stops.
                if (bytesRead < _bufferSize && bytesRead > 0)
                {
                    byte[] fContents = new byte[bytesRead];
                    for (int i = 0; i < bytesRead; i++)
                        fContents[i] = fileContents[i];

                    if (!excludeCompress)
                        SendChunkForProcessing(fContents, fContents.Length);
                    else
                        SendChunkForProcessingWithoutCompression(fContents, fContents.Length);

                    break;
                }
            }
            stream.Dispose();

            // Removes the finished file from whichever list held it before the terminator goes
            // out.
            if(m_ftList.Contains(filePath))
                m_ftList.Remove(filePath);

            if (excludedFileList.Contains(filePath))
                excludedFileList.Remove(filePath);

            // A 4-byte zero where a chunk length would be marks the end of the file.
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
        }

        /// <summary>
        /// Sends each pending path as a 4-byte length plus UTF-8 bytes, then a zero length; an
        /// empty list sends only the zero. Always returns 1.
        /// </summary>
        public int send_upload_list_info_to_Viewer()
        {
            int ret = 1;

            int lenFName = 0;
            foreach (var item in m_ftList)
            {
                byte[] fileName = System.Text.Encoding.UTF8.GetBytes(item);
                lenFName = fileName.Length;
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(lenFName), 4);
                SocketCommunication.GetInstance.Send(fileName, lenFName);
            }

            lenFName = 0;
            SocketCommunication.GetInstance.Send(BitConverter.GetBytes(lenFName), 4);

            return ret;
        }

        /// <summary>
        /// Reads 4-byte codes until UPLOAD_ACK_END or STOPTRANSFER; any other code is skipped and
        /// the next one read. Always returns 1.
        /// </summary>
        public int get_upload_list_ack()
        {
            // Exclusions from an earlier list exchange are dropped before the new ones arrive.
            excludedFileList.Clear();
            int ret = 1;

            int recv_ack = 0;
            do
            {
                recv_ack = -1;
                byte[] len = new byte[4];
                SocketCommunication.GetInstance.Receive(ref len, 4, 0);
                recv_ack = BitConverter.ToInt32(len, 0);
                switch (recv_ack)
                {
                    // Followed by length-prefixed paths ending with a zero length; each is moved
                    // from the pending list to the exclusions, so it is no longer pending.
                    case RPCConstants.RPC_HFT_CMD_UPLOAD_ACK_ALREADY_EXISTS:
                        {
                            int iRecLen = 0;
                            byte[] recLen = new byte[4];
                            do
                            {
                                SocketCommunication.GetInstance.Receive(ref recLen, 4, 0);
                                iRecLen = BitConverter.ToInt32(recLen, 0);
                                if (iRecLen != 0)
                                {
                                    byte[] recPathBuf = new byte[iRecLen];
                                    SocketCommunication.GetInstance.Receive(ref recPathBuf, iRecLen, 0);

                                    string filePath = Encoding.UTF8.GetString(recPathBuf, 0, iRecLen);
                                    filePath = MInstance.WindowsPath(filePath);
                                    excludedFileList.Add(filePath);
                                    m_ftList.Remove(filePath);
                                }
                            } while (iRecLen > 0);

                            break;
                        }
                    case RPCConstants.RPC_HFT_CMD_STOPTRANSFER:
                        {
                            // A stop request ends the loop the same way as the end code.
                            recv_ack = RPCConstants.RPC_HFT_CMD_UPLOAD_ACK_END;
                            break;
                        }
                    case RPCConstants.RPC_HFT_CMD_UPLOAD_ACK_END:
                        {
                            break;
                        }
                }
            } while (recv_ack != RPCConstants.RPC_HFT_CMD_UPLOAD_ACK_END);

            return ret;
        }
        /// <summary>
        /// Sends the viewer the length-prefixed UTF-8 path, then the local file's 8-byte length.
        /// </summary>
        private void ResumeBackupV2H(string filePath)
        {
            RPCHostDnDLog.WriteLogFile("Started resume backup viewer to host....");

            //send file path
            byte[] filePathBytes = System.Text.Encoding.UTF8.GetBytes(filePath);
            int filePathLength = filePathBytes.Length;
            byte[] filePathLengthBytes = BitConverter.GetBytes(filePathLength);

            SocketCommunication.GetInstance.Send(filePathLengthBytes, 4);
            SocketCommunication.GetInstance.Send(filePathBytes, filePathLength);

            FileInfo fileInfo = new FileInfo(filePath);

            long flen = fileInfo.Length;
            string strLastWriteTimeContent = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            byte[] flenBufCont = BitConverter.GetBytes(flen);

            byte[] strlwtBufCont = System.Text.Encoding.UTF8.GetBytes(strLastWriteTimeContent);
            int lastWriteTimeLenCont = strlwtBufCont.Length;
            byte[] lastWriteTimeBufCont = BitConverter.GetBytes(lastWriteTimeLenCont);

            SocketCommunication.GetInstance.Send(flenBufCont, 8);
            
        }

        ///--------------ResumeBackupChanges-----STOP

        public void SendCallbackAsync(IAsyncResult ar)
        {
            // Completion callback for an asynchronous send whose state object is the socket, which
            // replaces m_sock; failures are only logged.
            try
            {
                m_sock = (Socket)ar.AsyncState; // retrieve the socket from the state object.
                m_sock.EndSend(ar); // Complete sending data to the remote device and return # of bytes sent 
            }
            catch (Exception e)
            {
                RPCHostDnDLog.WriteLogFile("Exception in SendCallbackAsync ...." + e.ToString());
            }
        }
       
        /// <summary>
        /// Sends one whole file: path length and UTF-8 path, 8-byte file length, timestamp length
        /// and text, then chunk frames and a zero terminator.
        /// </summary>
        private void StartFileTransfer(string strSourceFilePath)
        {
             bool excludeCompress = false;

            string fileExtn = Path.GetExtension(strSourceFilePath);

            // Same extension test as InitiateResumeBackupH2V.
            excludeCompress = (RPCConstants.EXCLUDE_EXTN.Contains(fileExtn + "|")) ? true : false;


            FileInfo fileInfo = new FileInfo(strSourceFilePath);

            long flen = fileInfo.Length;
            string strLastWriteTimeContent = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

            byte[] bufPathSrc = System.Text.Encoding.UTF8.GetBytes(strSourceFilePath);
            int pathlenSrc = bufPathSrc.Length;
            byte[] lenBufSrc = BitConverter.GetBytes(pathlenSrc);
            byte[] flenBufCont = BitConverter.GetBytes(flen);

            byte[] strlwtBufCont = System.Text.Encoding.UTF8.GetBytes(strLastWriteTimeContent);
            int lastWriteTimeLenCont = strlwtBufCont.Length;
            byte[] lastWriteTimeBufCont = BitConverter.GetBytes(lastWriteTimeLenCont);
           
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            FileStream stream = new FileStream(strSourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // First chunk size: 51,200 for large files, the whole length for smaller ones, 0 for
            // an empty file.
            long bufferSize = Math.Min(_bufferSize, stream.Length);

            byte[] fileContents = new byte[bufferSize];
            int bytesRead = 0;
            try
            {
                // The first read happens before the header is sent, so a read error throws before
                // anything for this file reaches the viewer.
                bytesRead = stream.Read(fileContents, 0, Convert.ToInt32(bufferSize));
            }
            catch (Exception ex)
            {
                // A read error is no end of file: the transfer fails and the file stays pending.
                stream.Dispose();
                throw;
            }

            SocketCommunication.GetInstance.Send(lenBufSrc, 4);
            SocketCommunication.GetInstance.Send(bufPathSrc, pathlenSrc);

            SocketCommunication.GetInstance.Send(flenBufCont, 8);

            SocketCommunication.GetInstance.Send(lastWriteTimeBufCont, 4);
            SocketCommunication.GetInstance.Send(strlwtBufCont, lastWriteTimeLenCont);

            // An empty file goes out as its header plus the terminator alone.
            if (bytesRead == 0)
            {
                //send file end info
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), 4);
                stream.Dispose();
                m_ftList.Remove(strSourceFilePath);
                excludedFileList.Remove(strSourceFilePath);
                return;
            }

            // E.g. 120,000 bytes: 51,200 sent, the next read of 51,200 loops again, then a
            // 17,600-byte read is sent as the tail and the loop breaks; a file of exactly 102,400
            // bytes ends when the third read returns 0.
            while (bytesRead > 0)
            {
                if (!excludeCompress)
                    SendChunkForProcessing(fileContents, fileContents.Length);
                else
                    SendChunkForProcessingWithoutCompression(fileContents, fileContents.Length);

                try
                {
                    bytesRead = stream.Read(fileContents, 0, fileContents.Length);
                }
                catch (Exception ex)
                {
                    stream.Dispose();
                    throw;
                }

                // Compares with the 51,200 constant, not bufferSize; for a smaller file the whole
                // content went in the first frame, the second read returns 0 and the loop ends
                // without a tail.
                if (bytesRead < _bufferSize && bytesRead > 0)
                {
                    byte[] fContents = new byte[bytesRead];
                    for (int i = 0; i < bytesRead; i++)
                        fContents[i] = fileContents[i];

                    if (!excludeCompress)
                        SendChunkForProcessing(fContents, fContents.Length);
                    else
                        SendChunkForProcessingWithoutCompression(fContents, fContents.Length);

                    break;
                }
            }
            stream.Dispose();

            if (m_ftList.Contains(strSourceFilePath))
                m_ftList.Remove(strSourceFilePath);

            if (excludedFileList.Contains(strSourceFilePath))
                excludedFileList.Remove(strSourceFilePath);

            byte[] lenBuf = BitConverter.GetBytes(0);
            SocketCommunication.GetInstance.Send(lenBuf, 4);
        }

        /// <summary>
        /// Frame: raw length, compressed length and encrypted length (4 bytes each), then the
        /// cipher; data is compressed before encryption, so the receiver must decrypt first and
        /// then inflate.
        /// </summary>
        public void SendChunkForProcessing(byte[] fileContents, long dataLength)
        {
            byte[] lenBuf = BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(lenBuf, 4);

            byte[] outDat = compressTool.compressData(fileContents);

            byte[] compressedLengthBuffer = BitConverter.GetBytes(outDat.Length);
            SocketCommunication.GetInstance.Send(compressedLengthBuffer, 4);

            byte[] cipher = encryptTool.EncryptData(outDat);
            byte[] encLength = BitConverter.GetBytes(cipher.Length);
            SocketCommunication.GetInstance.Send(encLength, 4);
            SocketCommunication.GetInstance.Send(cipher, cipher.Length);
        }

        /// <summary>
        /// Same frame, but with 0 in the compressed-length slot and the raw bytes encrypted
        /// directly.
        /// </summary>
        public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength)
        {
            byte[] lenBuf = BitConverter.GetBytes(fileContents.Length);
            SocketCommunication.GetInstance.Send(lenBuf, 4);

            byte[] zeroLength = BitConverter.GetBytes(0);
            SocketCommunication.GetInstance.Send(zeroLength, 4);

            byte[] cipher = encryptTool.EncryptData(fileContents);
            int encLen = cipher.Length;
            byte[] encLength = BitConverter.GetBytes(encLen);
            SocketCommunication.GetInstance.Send(encLength, 4);
            SocketCommunication.GetInstance.Send(cipher, encLen);
        }

    }
}

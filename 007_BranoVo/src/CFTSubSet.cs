/*
 * Sends a set of local files to a remote viewer through SocketCommunication.GetInstance. Each
 * chunk is compressed and encrypted, or only encrypted for extensions listed in
 * RPCConstants.EXCLUDE_EXTN. SendFiles drives it: a fresh run announces the total size, sends the
 * path list and reads the viewer's acks, which drop files the viewer already has; a resumed run
 * first lets the viewer name one file and an offset, and finishes that file. Then each path left
 * in the shared list goes out as a header, chunks and a closing 0 length, and is removed from the
 * list once sent. App.stopFT, set by a stop message, halts the loop between files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using FileBrowser.cs;
using BranoVo;

class CFTSubSet : CFTBase
{
    /// <summary>
    /// The caller's list, held by reference, so each path removed here also disappears from the
    /// caller's list. Paths leave it after being sent or when the viewer reports them as existing,
    /// so what remains has not gone out yet.
    /// </summary>
    private List<string> m_ftList;
    private Socket m_sock;
    /// <summary>
    /// Total byte count given by the caller; DoUpload sends it unchanged before the path list.
    /// </summary>
    private long sendSize;

    /// <summary>
    /// Used for path conversion and status text; only the second constructor sets it.
    /// </summary>
    private MainWindow MInstance;

    public FileBrowser.cs.AESEncryptionTool encryptTool = new AESEncryptionTool();
    public FileBrowser.cs.CompressionHelper compressTool = new CompressionHelper();
    /// <summary>
    /// Paths the viewer reported as already present; get_upload_list_ack clears and refills it, and
    /// sending a file removes its path again.
    /// </summary>
    private List<string> excludedFileList = new List<string>();
    /// <summary>
    /// Chunk size in bytes; a file shorter than this gets a buffer of its own length, so its single
    /// chunk is sent whole.
    /// </summary>
    private int _bufferSize = 51200;

    /// <summary>
    /// Sets only the paths, command type and list; the socket, total size and main window keep
    /// their default values.
    /// </summary>
    public CFTSubSet(string strSource_parent_path, string strDest_parent_path, ft_type nCommandType, ref List<string> ftList)
    {
        m_strSource_parent_path = strSource_parent_path;
        m_strDest_parent_path = strDest_parent_path;
        m_nCommandType = nCommandType;
        m_ftList = ftList;
    }

    /// <summary>
    /// Constructor for a transfer to the viewer: takes the shared list, the socket, the total size
    /// to announce and the window used for UI updates and path conversion.
    /// </summary>
    public CFTSubSet(MainWindow MainInstance, ft_type nCommandType, ref List<string> ftList, Socket sock, long TotalSize)
    {
        m_nCommandType = nCommandType;
        m_ftList = ftList;
        m_sock = sock;
        sendSize = TotalSize;
        MInstance = MainInstance;
    }

    /// <summary>
    /// Replaces the stored socket after a reconnection, so later uses of m_sock refer to the new
    /// connection.
    /// </summary>
    public void UpdateSocketAfterReconnectionH2V(Socket sock)
    {
        this.m_sock = sock;
    }
    private void InitiateResumeBackupH2V()
    {
        // Answers the viewer's resume request. It reads a length-prefixed path and replies with
        // the local file's length and UTC last-write time. It then reads back the offset the
        // viewer already holds and sends the rest from there, in the same chunk format as
        // StartFileTransfer.
        byte[] fileLengthArray = new byte[FileBrowser.cs.RPCConstants.INT_FIELD_SIZE];
        SocketCommunication.GetInstance.Receive(ref fileLengthArray, FileBrowser.cs.RPCConstants.INT_FIELD_SIZE, 0);
        int strSizeFile = BitConverter.ToInt32(fileLengthArray, 0);
        // A length below 1 means no file to resume; nothing is sent back, and SendFiles goes
        // straight on to the list.
        if (strSizeFile < 1)
            return;
        byte[] filepathName = new byte[strSizeFile];
        SocketCommunication.GetInstance.Receive(ref filepathName, strSizeFile, 0);
        string filePath = System.Text.Encoding.UTF8.GetString(filepathName, 0, strSizeFile);

        // The viewer's path is converted to a Windows path, and this converted form is what gets
        // removed from m_ftList below, so it has to match the list's entries for them to be
        // dropped.
        filePath = MInstance.WindowsPath(filePath);

        MInstance.UpdateUI("Resuming file transfer " + filePath);

        bool excludeLocalFile = false;
        string extn = Path.GetExtension(filePath);

        // The extension plus a '|' is looked up in EXCLUDE_EXTN; a match means chunks go out
        // encrypted but uncompressed.
        excludeLocalFile = FileBrowser.cs.RPCConstants.EXCLUDE_EXTN.Contains((extn + "|"));


        FileInfo fInfo = new FileInfo(filePath);
        long fileLenth = fInfo.Length;
        string fileLastModified = fInfo.LastWriteTimeUtc.ToString("MM/dd/yyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        byte[] sendfileLength = BitConverter.GetBytes(fileLenth);
        byte[] arrTime = Encoding.UTF8.GetBytes(fileLastModified);
        int nByteCountTime = arrTime.Length;
        byte[] arrLenghtTime = BitConverter.GetBytes(nByteCountTime);
        // Order on the wire: file length as a long, then the time string's byte count, then the
        // time bytes; the viewer replies with the offset only after all three.
        SocketCommunication.GetInstance.Send(sendfileLength, FileBrowser.cs.RPCConstants.LONG_FIELD_SIZE);
        SocketCommunication.GetInstance.Send(arrLenghtTime, FileBrowser.cs.RPCConstants.INT_FIELD_SIZE);
        SocketCommunication.GetInstance.Send(arrTime, nByteCountTime);

        byte[] seekLenghtArray = new byte[FileBrowser.cs.RPCConstants.LONG_FIELD_SIZE];
        SocketCommunication.GetInstance.Receive(ref seekLenghtArray, FileBrowser.cs.RPCConstants.LONG_FIELD_SIZE, 0);
        long seekLenght = BitConverter.ToInt64(seekLenghtArray, 0);
        using (FileStream SourceStream = System.IO.File.OpenRead(filePath))
        {
            SourceStream.Seek(seekLenght, System.IO.SeekOrigin.Begin);
            // The buffer is capped by the whole file length, not by what remains after the seek.
            // For example, 120000 bytes at offset 100000 give a 51200-byte buffer but a first read
            // of 20000.
            long tempBufferSize = System.Math.Min(_bufferSize, SourceStream.Length);
            byte[] buffer = new byte[tempBufferSize];
            int Bytesread = 0;

            try
            {
                Bytesread = SourceStream.Read(buffer, 0, Convert.ToInt32(tempBufferSize));
            }
            catch (Exception e1)
            {
                // A read error is no end of file: the transfer fails and the file stays pending.
                throw;
            }
            // A short first read shrinks the buffer so the loop sends exactly those bytes; in the
            // example above the buffer becomes 20000 bytes, the next read returns 0 and the loop
            // ends.
            if (Bytesread > 0 && Bytesread < buffer.Length)
            {
                Array.Resize(ref buffer, Bytesread);
            }
            // Offset at or past the end: only the closing 0 goes out and the path leaves both
            // lists, with no status update.
            if (Bytesread == 0)
            {
                SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), FileBrowser.cs.RPCConstants.INT_FIELD_SIZE);
                m_ftList.Remove(filePath);
                excludedFileList.Remove(filePath);
                return;
            }
            else
            {
                // Each pass sends the current buffer, then reads the next one. A full read loops
                // again, a short nonzero read is copied and sent as the last chunk, and a read of
                // 0 ends the loop.
                while (Bytesread > 0)
                {
                    if (!excludeLocalFile)
                    {
                        SendChunkForProcessing(buffer, buffer.Length);

                    }
                    else
                    {
                        SendChunkForProcessingWithoutCompression(buffer, buffer.Length);
                    }
                    try
                    {
                        Bytesread = SourceStream.Read(buffer, 0, buffer.Length);
                    }
                    catch (Exception e1)
                    {
                        throw;
                    }
                    // The test uses _bufferSize, so once the buffer has been shrunk below 51200,
                    // any nonzero read takes this branch and ends the loop.
                    if (Bytesread < (_bufferSize) && Bytesread > 0)
                    {
                        byte[] TempArray = new byte[Bytesread];
                        for (int i = 0; i < Bytesread; i++)
                        {
                            TempArray[i] = buffer[i];
                        }
                        if (!excludeLocalFile)
                        {
                            SendChunkForProcessing(TempArray, TempArray.Length);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(TempArray, TempArray.Length);
                        }

                        break;
                    }
                }
            }
        }
        // The path leaves both lists only here, after the last chunk has been handed to the
        // socket.
        if (m_ftList.Contains(filePath))
        {
            m_ftList.Remove(filePath);
        }
        if (excludedFileList.Contains(filePath))
        {
            excludedFileList.Remove(filePath);
        }
        // The resumed file ends with the same 0 length as a full one.
        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(0), FileBrowser.cs.RPCConstants.INT_FIELD_SIZE);
        MInstance.UpdateUI("File transfer successfully completed");
    }

    /// <summary>
    /// Sends the size and the list and takes the viewer's acks, or on resume finishes the file the
    /// viewer names; then sends each file left in the list until the viewer stops the transfer.
    /// </summary>
    public void SendFiles(bool resume)
    {
        // A resume skips the size, list and ack exchange and goes straight to the viewer's resume
        // request.
        if (resume)
        {
            InitiateResumeBackupH2V();
        }
        else
        {
            DoUpload();
            send_upload_list_info_to_Viewer();
            get_upload_list_ack();
        }
        // Iterates over a copy because StartFileTransfer removes each sent path from m_ftList, and
        // changing a List inside its own foreach throws InvalidOperationException.
        foreach (string filePath in m_ftList.ToList())
        {
            // Checked only before each file, so a stop takes effect between files, and a file in
            // progress is sent to its end.
            if (App.stopFT)
                break;
            StartFileTransfer(filePath);
        }
    }

    public void AfterResume()
    {

    }
    /// <summary>
    /// Sends the data Transfer starting for file transfer after determining the size of source
    /// </summary>
    public void DoUpload()
    {
        // Sends sendSize as a long; on a fresh transfer this is the first value the viewer
        // receives.
        byte[] arrSize = BitConverter.GetBytes(sendSize);
        SocketCommunication.GetInstance.Send(arrSize, RPCConstants.LONG_FIELD_SIZE);
    }
    /// <summary>
    /// Sends List of files need to be transferred
    /// </summary>
    public int send_upload_list_info_to_Viewer()
    {
        int nRet = 1;

        int nByteCount = 0;

        // Each path goes out as a 4-byte UTF-8 byte count followed by the bytes; for example
        // "C:\a.txt" is 8 bytes, so 8 is sent and then those 8 bytes.
        foreach (string filepath in m_ftList)
        {
            byte[] arrFile = Encoding.UTF8.GetBytes(filepath);
            nByteCount = arrFile.Length;
            byte[] arrBytesCnt = BitConverter.GetBytes(nByteCount);
            SocketCommunication.GetInstance.Send(arrBytesCnt, RPCConstants.INT_FIELD_SIZE);

            SocketCommunication.GetInstance.Send(arrFile, nByteCount);
        }
        //Send Stop message
        nByteCount = 0;
        byte[] nEndFile = BitConverter.GetBytes(nByteCount);
        SocketCommunication.GetInstance.Send(nEndFile, RPCConstants.INT_FIELD_SIZE);

        return nRet;
    }
    /// <summary>
    /// Removes files from list to be sent, Which are not transferring as they are already exists
    /// </summary>
    public int get_upload_list_ack()
    {
        // Reads int states until the ACK_END state, after dropping the excluded paths left from a
        // previous run.
        excludedFileList.Clear();

        int nRet = 1;
        int nCurrState = -1;

        do
        {
            nCurrState = -1;

            byte[] buff_int_4 = new byte[RPCConstants.INT_FIELD_SIZE];
            SocketCommunication.GetInstance.Receive(ref buff_int_4, RPCConstants.INT_FIELD_SIZE, 0);
            nCurrState = BitConverter.ToInt32(buff_int_4, 0);
            // A state other than the three handled ones matches no case, and the loop reads the
            // next int.
            switch (nCurrState)
            {
                case RPCConstants.RPC_HFT_CMD_UPLOAD_ACK_ALREADY_EXISTS:
                    {
                        int nStrSize = 0;

                        byte[] buff_nameCnt = new byte[RPCConstants.INT_FIELD_SIZE];

                        // Names arrive as length-prefixed UTF-8 strings until a length of 0. Each
                        // is converted to a Windows path, recorded as excluded and taken out of
                        // the list, so SendFiles skips it.
                        do
                        {
                            SocketCommunication.GetInstance.Receive(ref buff_nameCnt, RPCConstants.INT_FIELD_SIZE, 0);
                            nStrSize = BitConverter.ToInt32(buff_nameCnt, 0);

                            if (nStrSize != 0)
                            {
                                byte[] buff_name = new byte[nStrSize];
                                SocketCommunication.GetInstance.Receive(ref buff_name, nStrSize, 0);
                                string excludedFile = System.Text.Encoding.UTF8.GetString(buff_name, 0, nStrSize);

                                excludedFile = MInstance.WindowsPath(excludedFile);

                                excludedFileList.Add(excludedFile);
                                m_ftList.Remove(excludedFile);
                            }

                        }
                        while (nStrSize > 0);
                        break;
                    }
                // A stop from the viewer sets the global flag that SendFiles checks, and forces
                // the end state so this loop exits.
                case RPCConstants.RPC_HFT_CMD_STOPTRANSFER:
                    App.stopFT = true;
                    nCurrState = RPCConstants.RPC_HFT_CMD_UPLOAD_ACK_END;
                    break;
                case RPCConstants.RPC_HFT_CMD_UPLOAD_ACK_END:
                    break;
            }
        }
        while (nCurrState != RPCConstants.RPC_HFT_CMD_UPLOAD_ACK_END);
        return nRet;

    }
    /// <summary>
    /// Sends File name with its absolute path 
    /// </summary>
    private void ResumeBackupV2H(string filePath)
    {
        RPCFTLog.WriteLogFile("Started resume backup viewer to host....");

        // Sends the path's UTF-8 byte count and bytes, then the local file's length as a long.
        byte[] arrByte = Encoding.UTF8.GetBytes(filePath);


        int nByteCount = arrByte.Length;
        byte[] arrBytesCnt = BitConverter.GetBytes(nByteCount);
        SocketCommunication.GetInstance.Send(arrBytesCnt, RPCConstants.INT_FIELD_SIZE);

        SocketCommunication.GetInstance.Send(arrByte, nByteCount);

        FileInfo fInfo = new FileInfo(filePath);

        long fileLenth = fInfo.Length;
        string fileLastModified = fInfo.LastWriteTimeUtc.ToString("MM/dd/yyy HH:mm:ss", CultureInfo.InvariantCulture);


        byte[] arrLenght = BitConverter.GetBytes(fileLenth);
        byte[] arrTime = Encoding.UTF8.GetBytes(fileLastModified);
        int nByteCountTime = arrTime.Length;
        byte[] arrLenghtTime = BitConverter.GetBytes(nByteCountTime);

        
        SocketCommunication.GetInstance.Send(arrLenght, RPCConstants.LONG_FIELD_SIZE);
    }
    /// <summary>
    /// Sends a message for remote destination about creation of new folder
    /// </summary>
    private bool RemoteNewFolderForAsync(string folderName)
    {
        // Sends the code 26, the name's byte count and the UTF-8 name, then blocks for a 4-byte
        // reply; only a reply of 27 counts as success, and anything else is logged and returns
        // false.
        byte[] arrByte = Encoding.UTF8.GetBytes(folderName);
        int nByteCount = arrByte.Length;

        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(26), RPCConstants.INT_FIELD_SIZE);
        SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nByteCount), RPCConstants.INT_FIELD_SIZE);
        SocketCommunication.GetInstance.Send(arrByte, nByteCount);

        object[] objState = new object[3];
        byte[] buff_ret = new byte[RPCConstants.INT_FIELD_SIZE];
        objState[0] = buff_ret;
        objState[1] = m_sock;
        objState[2] = RPCConstants.INT_FIELD_SIZE;
        // Begin receiving data. 
        SocketCommunication.GetInstance.Receive(ref buff_ret, RPCConstants.INT_FIELD_SIZE, 0);

        if (BitConverter.ToInt32(buff_ret, 0) == 27)
            return true;
        else
            RPCFTLog.WriteLogFile("Folder creation failed for ...." + folderName);
        return false;
    }
    /// <summary>
    /// Callback function on file data send
    /// </summary>
    public void SendCallbackAsync(IAsyncResult ar)
    {
        try
        {
            // The socket is taken from the async state, so the BeginSend that schedules this
            // callback has to pass the socket as its state object; this also replaces m_sock.
            m_sock = (Socket)ar.AsyncState;

            // Complete sending data. 
            int bytesSent = m_sock.EndSend(ar);
        }
        catch (Exception e1)
        {
            // Send failures are only logged; nothing reaches the caller.
            RPCFTLog.WriteLogFile("Exception in SendCallbackAsync ...." + e1.ToString());
        }
    }
    /// <summary>
    /// Sends file meta data along with the chunks of the file 
    /// </summary>
    private void StartFileTransfer(string strSourceFilePath)
    {
        // Each file goes out as a header, then chunks, then a closing 4-byte 0. The header holds
        // the path's byte count and UTF-8 path, the file length as a long, and the time string's
        // byte count and bytes.
        bool excludeLocalFile = false;

        string extn = Path.GetExtension(strSourceFilePath);

        excludeLocalFile = FileBrowser.cs.RPCConstants.EXCLUDE_EXTN.Contains((extn + "|"));

        FileInfo fInfo = new FileInfo(strSourceFilePath);

        long fileLenth = fInfo.Length;
        string fileLastModified = fInfo.LastWriteTimeUtc.ToString("MM/dd/yyy HH:mm:ss", CultureInfo.InvariantCulture);

        byte[] arrByte = Encoding.UTF8.GetBytes(strSourceFilePath);


        int nByteCount = arrByte.Length;
        byte[] arrBytesCnt = BitConverter.GetBytes(nByteCount);

        byte[] arrLenght = BitConverter.GetBytes(fileLenth);
        byte[] arrTime = Encoding.UTF8.GetBytes(fileLastModified);
        int nByteCountTime = arrTime.Length;
        byte[] arrLenghtTime = BitConverter.GetBytes(nByteCountTime);

        //Open File
        using (FileStream SourceStream = System.IO.File.OpenRead(strSourceFilePath))
        {
            long tempBufferSize = System.Math.Min(_bufferSize, SourceStream.Length);
            byte[] buffer = new byte[tempBufferSize];
            int Bytesread = 0;

            try
            {
                // The file is opened and read once before any header byte is sent, so a file that
                // cannot be opened or read puts nothing on the wire for its path.
                Bytesread = SourceStream.Read(buffer, 0, Convert.ToInt32(tempBufferSize));
            }
            catch (Exception e1)
            {
                // A read error is no end of file: the transfer fails and the file stays pending.
                throw;
            }
            SocketCommunication.GetInstance.Send(arrBytesCnt, RPCConstants.INT_FIELD_SIZE);
            SocketCommunication.GetInstance.Send(arrByte, nByteCount);

            SocketCommunication.GetInstance.Send(arrLenght, RPCConstants.LONG_FIELD_SIZE);
            SocketCommunication.GetInstance.Send(arrLenghtTime, RPCConstants.INT_FIELD_SIZE);
            SocketCommunication.GetInstance.Send(arrTime, nByteCountTime);

            if (Bytesread == 0)
            {
                // An empty file goes out as its record and the end-of-file 0, like any other.
                byte[] nEndFile = BitConverter.GetBytes(0);
                SocketCommunication.GetInstance.Send(nEndFile, RPCConstants.INT_FIELD_SIZE);
                m_ftList.Remove(strSourceFilePath);
                excludedFileList.Remove(strSourceFilePath);
                return;
            }
            else
            {
                // Example with a 120000-byte file: two reads of 51200 each loop again, and the
                // third read of 17600 is copied into a 17600-byte array, sent, and ends the loop,
                // giving 51200 + 51200 + 17600 = 120000. A file of exactly 51200 bytes sends one
                // chunk and ends on a read of 0.
                while (Bytesread > 0)
                {
                    if (!excludeLocalFile)
                    {
                        SendChunkForProcessing(buffer, buffer.Length);
                    }
                    else
                    {
                        SendChunkForProcessingWithoutCompression(buffer, buffer.Length);

                    }

                    try
                    {
                        Bytesread = SourceStream.Read(buffer, 0, buffer.Length);
                    }

                    catch (Exception e1)
                    {
                        throw;
                    }
                    if (Bytesread < (_bufferSize) && Bytesread > 0)
                    {
                        byte[] TempArray = new byte[Bytesread];
                        for (int i = 0; i < Bytesread; i++)
                        {
                            TempArray[i] = buffer[i];
                        }

                        if (!excludeLocalFile)
                        {
                            SendChunkForProcessing(TempArray, TempArray.Length);
                        }
                        else
                        {
                            SendChunkForProcessingWithoutCompression(TempArray, TempArray.Length);
                        }

                        break;
                    }
                }
            }
        }
        if (m_ftList.Contains(strSourceFilePath))
        {
            m_ftList.Remove(strSourceFilePath);
        }
        if (excludedFileList.Contains(strSourceFilePath))
        {
            excludedFileList.Remove(strSourceFilePath);
        }
        // Here the status update comes before the closing 0, while the resume path sends its 0
        // first.
        MInstance.UpdateUI("File transfer complete");

        byte[] nResults = BitConverter.GetBytes(0);
        SocketCommunication.GetInstance.Send(nResults, RPCConstants.INT_FIELD_SIZE);
    }

    public void SendChunkForProcessing(byte[] fileContents, long dataLength)
    {
        // Chunk format: raw length, compressed length, length after encryption, then the encrypted
        // bytes, each length a 4-byte int. Compression runs first and encryption runs on its
        // output.
        byte[] lengthResult = BitConverter.GetBytes(fileContents.Length);
        SocketCommunication.GetInstance.Send(lengthResult, RPCConstants.INT_FIELD_SIZE);

        byte[] compressedDataArray = compressTool.compressData(fileContents);

        byte[] compressedLengthResult = BitConverter.GetBytes(compressedDataArray.Length);
        SocketCommunication.GetInstance.Send(compressedLengthResult, RPCConstants.INT_FIELD_SIZE);

        byte[] finalSourceData = encryptTool.EncryptData(compressedDataArray);
        int finalDataLength = finalSourceData.Length;
        byte[] finalDataLengthResult = BitConverter.GetBytes(finalDataLength);
        SocketCommunication.GetInstance.Send(finalDataLengthResult, RPCConstants.INT_FIELD_SIZE);

        SocketCommunication.GetInstance.Send(finalSourceData, finalDataLength);
    }

    public void SendChunkForProcessingWithoutCompression(byte[] fileContents, long dataLength)
    {
        // Same four fields, with 0 in the compressed-length slot to mark that the encrypted bytes
        // hold the raw data.
        byte[] lengthResult = BitConverter.GetBytes(fileContents.Length);
        SocketCommunication.GetInstance.Send(lengthResult, RPCConstants.INT_FIELD_SIZE);

        byte[] noCompressedLengthResult = BitConverter.GetBytes(0);
        SocketCommunication.GetInstance.Send(noCompressedLengthResult, RPCConstants.INT_FIELD_SIZE);
        byte[] finalSourceData = encryptTool.EncryptData(fileContents);
        int finalDataLength = finalSourceData.Length;
        byte[] finalDataLengthResult = BitConverter.GetBytes(finalDataLength);
        SocketCommunication.GetInstance.Send(finalDataLengthResult, RPCConstants.INT_FIELD_SIZE);

        SocketCommunication.GetInstance.Send(finalSourceData, finalDataLength);
    }

    public void SendChunkForReverseProcessing(byte[] finalSourceData, long dataLength)
    {
        // Reverses SendChunkForProcessing's order: decrypt first, then uncompress.
        byte[] decryptedFinalData = encryptTool.DecryptData(finalSourceData);
        compressTool.uncompressData(decryptedFinalData);
    }
}

/*
 * Runs the upload side of a transfer to the Viewer in two phases. DoUpload first totals the
 * selection's sizes with its own enumerator. It then walks the selection in batches of up to 1000
 * paths and sends one record per path through the shared socket singleton. It closes the list with
 * an end marker and the total size, and keeps every sent path in m_SentList. SendFiles later
 * builds a CFTSubSet from those paths that are still files and has it send the data. ResumeH2V
 * passes a new socket to that set after a reconnection. App.stopFT is checked before each record
 * and changes the end marker.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Globalization;
using FileBrowser.cs;

class CFileTransfer : CFTBase
{
    /// <summary>
    /// The selection. Its cursor is rewound after copying, so the totals pass can read it again.
    /// </summary>
    private CArchiveList m_InputList;
    private CFileListEnumerator m_file_lst_enum;
    private CProgressInfo m_progress_info;
    private CFTEventLog m_event_log;
    private Socket rpcSock;
    private CFTSubSet mainSet;
    private long TotalSize;
    /// <summary>
    /// Collects every path listed to the Viewer; SendFiles takes its file list from here.
    /// </summary>
    private List<string> m_SentList = new List<string>();
    private BranoVo.MainWindow MInstance;

    public CFileTransfer(BranoVo.MainWindow MainInstance)
    {
        m_InputList = new CArchiveList();
        m_file_lst_enum = new CFileListEnumerator();
        m_progress_info = new CProgressInfo();
        m_event_log = new CFTEventLog();
        MInstance = MainInstance;
        if (BranoVo.App.TestingLogEnable)
        {
            FileBrowser.cs.RPCFTLog.WriteLogFile("File transfer UI launched");
        }
    }

    //*******************************************/
    //*  CFileTransfer::ResumeH2V()             //*
    //*                                         //*
    //*  purpose: hands the new socket to the   //*
    //*  current set after a reconnection       //*
    //*******************************************/
    public void ResumeH2V(Socket NewSock)
    {
        // Does nothing until SendFiles has created a set.
        if (mainSet != null)
        {
            mainSet.UpdateSocketAfterReconnectionH2V(NewSock);
        }
    }


    //*******************************************/
    //*  CFileTransfer::send_upload_list_info_  //*
    //*              to_Viewer                  //*
    //*                                         //*
    //*  purpose: send lists of deque           //*
    //*******************************************/
    public int send_upload_list_info_to_Viewer(List<string> m_ftList) //-- uploads
    {
        // Returns 1 when every item was handled and 0 when stopFT was seen, which makes DoUpload
        // stop listing.
        int nResult = (1);
        int iIndex = (0);
        int nSizeItemPath;

        foreach (string strItem in m_ftList)
        {
            if (BranoVo.App.stopFT == false)
            {
                // Counts the records sent. After each 100 records it pauses 50 ms when connType is
                // 2 or 4.
                if (iIndex >= 100)
                {
                    iIndex = (0);
                    if (BranoVo.App.connType == 2 || BranoVo.App.connType == 4)
                    {
                        Thread.Sleep(50);
                    }
                }

                // Paths that already end in a backslash are skipped and not counted.
                if (!strItem.EndsWith("\\"))//6.2.1.1
                {
                    if (Directory.Exists(strItem) == false)
                    {//file
                        // The size is read before the path is sent; a file gone since the listing is
                        // left out, so no record is sent half.
                        FileInfo fl = new FileInfo(strItem);
                        if (!fl.Exists)
                        {
                            continue;
                        }
                        long lFileSize = fl.Length;
                        byte[] bPath = Encoding.UTF8.GetBytes(strItem);
                        nSizeItemPath = bPath.Length;
                        // A file record is an int path byte count, the UTF-8 path, a long size, an
                        // int byte count for the time, then the time text. The counts are in
                        // bytes, so "é" counts as 2. BitConverter writes the ints and longs in the
                        // machine's byte order.
                        BranoVo.SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nSizeItemPath), RPCConstants.INT_FIELD_SIZE);
                        BranoVo.SocketCommunication.GetInstance.Send(bPath, nSizeItemPath);
                        // Uses the UTC last-write time with the invariant culture, so the text
                        // does not depend on the local settings.
                        string strWriteTime = fl.LastWriteTimeUtc.ToString("MM/dd/yyy HH:mm:ss", CultureInfo.InvariantCulture);//2/11/2020
                        byte[] bFileSize = BitConverter.GetBytes(lFileSize);
                        byte[] bModTime = Encoding.UTF8.GetBytes(strWriteTime);//Added 2/11/2020
                        int modtimelen = bModTime.Length;//Added 2/11/2020
                        byte[] bModTimeLen = BitConverter.GetBytes(modtimelen);//Added 2/11/2020
                        BranoVo.SocketCommunication.GetInstance.Send(bFileSize, RPCConstants.LONG_FIELD_SIZE);
                        BranoVo.SocketCommunication.GetInstance.Send(bModTimeLen, RPCConstants.INT_FIELD_SIZE);//Added 2/11/2020
                        BranoVo.SocketCommunication.GetInstance.Send(bModTime, modtimelen);//Added 2/11/2020
                    }
                    else
                    {//it's a folder
                     //the Viewer folder control
                     // requires a trailing \ in the path strings
                        string strPtah = string.Empty;
                        // A folder record has the same layout as a file record, with the path
                        // ending in a backslash, a size of 0 and the time text "0".
                        strPtah = strItem;
                        if (!strItem.EndsWith("\\"))
                        {
                            strPtah += "\\";
                        }

                        byte[] bPath = Encoding.UTF8.GetBytes(strPtah);
                        nSizeItemPath = bPath.Length;
                        BranoVo.SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nSizeItemPath), RPCConstants.INT_FIELD_SIZE);
                        BranoVo.SocketCommunication.GetInstance.Send(bPath, nSizeItemPath);

                        long lFileSize = (0);
                        string strWriteTime = ("0");
                        byte[] bFileSize = BitConverter.GetBytes(lFileSize);
                        byte[] bModTime = Encoding.UTF8.GetBytes(strWriteTime);
                        int modtimelen = bModTime.Length;
                        byte[] bModTimeLen = BitConverter.GetBytes(modtimelen);
                        BranoVo.SocketCommunication.GetInstance.Send(bFileSize, RPCConstants.LONG_FIELD_SIZE);
                        BranoVo.SocketCommunication.GetInstance.Send(bModTimeLen, RPCConstants.INT_FIELD_SIZE);
                        BranoVo.SocketCommunication.GetInstance.Send(bModTime, modtimelen);
                    }

                    // Only records actually sent count toward the 100; a file skipped by the
                    // continue above does not.
                    iIndex++;
                }
            }
            else
            {
                nResult = (0);
                break;
            }
        }

        return nResult;
    }
    //*******************************************/
    //*  CFileTransfer::DoUpload()              //*
    //*                                         //*
    //*  purpose: upload files to the Viewer    //*
    //*  return:  int                           //*
    //*******************************************/
    public int DoUpload(CArchiveList m_SendInputList, Socket sock) //-- uploads
    {
        // abortFT is reset at the start of each upload.
        BranoVo.App.abortFT = false;
        m_InputList = m_SendInputList;
        rpcSock = sock;
        int nResult = (1);
        m_nCommandType = (ft_type.ft_upload);
        // Copying rewinds m_InputList, which calculate_total_progress_info needs because it reads
        // that list again. The totals are computed before any record is sent, so TotalSize is
        // ready when the list ends.
        m_file_lst_enum.Init_input_list(ref m_InputList);
        calculate_total_progress_info();
        List<string> sList = new List<string>();
        long nItemCout = (0);

        nResult = m_file_lst_enum.GetNextSet(ref sList, 1000);
        while (nResult > 0)
        {
            // A stop request ends the listing; the batch in progress is not added to m_SentList.
            if (send_upload_list_info_to_Viewer(sList) != 1)
            {
                break;
            }

            nItemCout += (sList.Count());
            m_SentList.AddRange(sList);
            sList.Clear();
            nResult = m_file_lst_enum.GetNextSet(ref sList, 1000);
        }

        // The end marker is an int sent after the last record: 0 normally, or -5 when stopFT is
        // set. The total size follows it only when the upload was not stopped.
        int nEndOfList = 0;
        if (BranoVo.App.stopFT == true)
        {
            nEndOfList = -5;//1/3/2020
        }
        BranoVo.SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nEndOfList), RPCConstants.INT_FIELD_SIZE);
        if (BranoVo.App.stopFT != true)
        {
            byte[] bSize = BitConverter.GetBytes(TotalSize);
            BranoVo.SocketCommunication.GetInstance.Send(bSize, RPCConstants.LONG_FIELD_SIZE);
        }
        FileBrowser.cs.RPCFTLog.WriteLogFile("Total files to Transfer : [" + nItemCout + "]");
        if (BranoVo.App.stopFT != true)
        {
            MInstance.UpdateUI("Transferring file(s)");
        }
        else
        {
            MInstance.UpdateUI("File transfer stopped");
        }
        // Returns 0 when every batch was listed and the last GetNextSet found nothing. When a stop
        // breaks the loop, it returns the size of the batch in progress.
        return nResult;
    }

    //*******************************************/
    //*  CFileTransfer::SendFiles()             //*
    //*                                         //*
    //*  purpose: sends the listed files        //*
    //*  through a set; on resume the set sends //*
    //*  the file the viewer names, then the    //*
    //*  rest                                   //*
    //*******************************************/
    public void SendFiles(bool resume)
    {
        // A new set is built for a fresh send or when none exists yet; on resume the existing set
        // is reused as it stands.
        if (mainSet == null || !resume)
        {
            // File.Exists is false for folders and for files removed since the listing, so only
            // existing files reach the set.
            List<string> files = m_SentList.Where(File.Exists).ToList();
            mainSet = new CFTSubSet(MInstance, ft_type.ft_upload, ref files, rpcSock, TotalSize);
        }
        mainSet.SendFiles(resume);
    }

    //*******************************************/
    //*  CFileTransfer::calculate_total_        //*
    //*           progress_info()               //*
    //*                                         //*
    //*  purpose: calculates progress info      //*
    //*******************************************/
    public void calculate_total_progress_info()
    {
        // A separate enumerator, so this walk leaves m_file_lst_enum's queue and find handle
        // untouched.
        CFileListEnumerator file_lst_enum = new CFileListEnumerator(ref m_InputList);
        long lSize = (0);
        long lFileCount = (0);
        int nResult = file_lst_enum.GetNextSetInfo(ref lFileCount, ref lSize, 1000);

        while (nResult > 0)
        {
            // Each batch's count and size are added to m_progress_info, and TotalSize is read from
            // it after the last batch.
            m_progress_info.inc_total_files(lFileCount);
            m_progress_info.add_to_total_size(lSize);

            nResult = file_lst_enum.GetNextSetInfo(ref lFileCount, ref lSize, 1000);

            // Pauses 10 ms between batches.
            Thread.Sleep(10);
        }
        //set total file size
        TotalSize = m_progress_info.get_total_size();
    }
}

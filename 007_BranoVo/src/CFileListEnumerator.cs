/*
 * Walks a selection of files and folders breadth-first and hands back paths, or item counts and
 * byte sizes, in batches of bounded size. The caller's selection is copied into m_filelst. Every
 * folder met, whether in the selection or in a listing, is appended to m_folder_queue, which is
 * read in order to list that folder's contents later. Listing goes through the Win32
 * FindFirstFile, FindNextFile and FindClose calls. One find handle and its folder stay open
 * between calls, so a batch that fills up partway through a folder resumes there on the next call.
 * GetFirstItem must start a listing before GetNextItem can continue it, and the Info variants pair
 * up the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using fs = System.IO.File;//10/29/2019
using FileBrowser.cs;

class CFileListEnumerator
{
    /// <summary>
    /// Folder being listed, with a trailing backslash; each found name is appended to it. It is
    /// emptied when a listing ends or fails to start.
    /// </summary>
    private string m_strParentPath;
    /// <summary>
    /// True only while a listing started by GetFirstItem or GetFirstItemInfo may still have
    /// entries; the GetNext methods return 0 while it is false.
    /// </summary>
    private bool m_bNextItem;
    private CArchiveList m_filelst;
    private CArchiveList m_folder_queue;//queue of folders. When I return a folder I also 
                                        // queue inside this. When I bring down a set I only 
                                        //drill into this queue if filelst is empty.

    //dir enumerator data
    private IntPtr m_hFindFile;
    /// <summary>
    /// Filled by each find call and read right after it, so the current entry's name and size are
    /// only valid until the next call.
    /// </summary>
    private Win32API.DirEnumerator.WIN32_FIND_DATA m_lpFindFileData;

    private void Init()
    {
        // -1 is the invalid-handle value that FindFirstFile returns on failure; it marks that no
        // listing is open.
        m_hFindFile = new IntPtr(-1);
        m_lpFindFileData = new Win32API.DirEnumerator.WIN32_FIND_DATA();
        m_strParentPath = string.Empty;
        m_bNextItem = false;
        // The folder queue is created only here; m_filelst is set by the constructors or by
        // Init_input_list.
        m_folder_queue = new CArchiveList();
    }

    private long Calculate_FileSize(ref Win32API.DirEnumerator.WIN32_FIND_DATA FindFileData)
    {
        long nResult = 0;

        // The size is split into two 32-bit halves; for example, high 1 and low 5 give (1 << 32) |
        // 5 = 4294967301.
        if (FindFileData.nFileSizeHigh == 0)
        {
            nResult = FindFileData.nFileSizeLow;
        }
        else
        {
            nResult = ((long)FindFileData.nFileSizeHigh << 32);
            nResult = nResult | ((FindFileData.nFileSizeLow));
        }

        return nResult;
    }

    /// <summary>
    /// Returns true for the "." and ".." entries, which every listing loop skips so a folder never
    /// queues itself or its parent.
    /// </summary>
    private bool BasicFilter(string strItem)
    {
        bool bResult = false;

        if (strItem == ".")
        {
            bResult = true;
        }
        else if (strItem == "..")
        {
            bResult = true;
        }

        return bResult;
    }

    //*******************************************/
    //*  CFileListEnumerator::GetFileSize()     //*
    //*                                         //*
    //*  purpose: given a file it returns the   //*
    //*  file size in bytes                     //*
    //*******************************************/
    private long GetFileSize(string strFilePath)
    {
        long lResult = 0;

        // Returns 0 when the path is not an existing file or when the find call fails.
        if (fs.Exists(strFilePath))//4/15/2019
        {
            IntPtr hFindFile = new IntPtr(-1);
            Win32API.DirEnumerator.WIN32_FIND_DATA lpFindFileData = new Win32API.DirEnumerator.WIN32_FIND_DATA();
            hFindFile = Win32API.DirEnumerator.FindFirstFile(strFilePath, ref lpFindFileData);

            if (hFindFile != new IntPtr(-1))
            {
                lResult = Calculate_FileSize(ref lpFindFileData);

                // The handle is local here and must be closed before returning; m_hFindFile is not
                // involved.
                if (Win32API.DirEnumerator.FindClose(hFindFile))
                {
                    hFindFile = new IntPtr(-1);
                }
            }
        }

        return lResult;
    }

    //*******************************************/
    //*  CFileListEnumerator::CFileListEnumerator //*
    //*                   ()                    //*
    //*  purpose: Constructor                   //*
    //*******************************************/
    public CFileListEnumerator(ref CArchiveList arcLst)
    {
        Init();
        // Takes a copy of arcLst rather than a reference, so later changes to the caller's list do
        // not reach the enumerator.
        Init_input_list(ref arcLst);
    }

    //*******************************************/
    //*  CFileListEnumerator::CFileListEnumerator //*
    //*                   ()                    //*
    //*  purpose: Constructor                   //*
    //*******************************************/
    public CFileListEnumerator()
    {
        Init();
        m_filelst = new CArchiveList();
    }


    //*******************************************/
    //*  CFileListEnumerator::~CFileListEnumerator //*
    //*                    ()                    //*
    //*  purpose: Destructor                    //*
    //*******************************************/
    ~CFileListEnumerator()
    {
        if (null != m_filelst)
        {
            m_filelst.clear_list();
        }

        if (null != m_folder_queue)
        {
            m_folder_queue.clear_list();
        }
    }

    //*******************************************/
    //*  CFileListEnumerator::Init_input_list() //*
    //*                                         //*
    //*  purpose: Initial intake of selections  //*
    //*******************************************/
    public void Init_input_list(ref CArchiveList arcLst)
    {
        //copy list for ourselves
        m_filelst = new CArchiveList();
        string strPath = string.Empty;
        // Copies from arcLst's current cursor to its end, then rewinds arcLst so the caller can
        // read the whole list again.
        while (arcLst.get(ref strPath) == 1)
        {
            m_filelst.add(strPath);
        }
        arcLst.goto_beginning();
    }


    //*******************************************/
    //*  CFileListEnumerator::GetFirstItem()    //*
    //*                                         //*
    //*  purpose: Starts dir enumeration given  //*
    //*  a folder                               //*
    //*  return: bool                           //*
    //*******************************************/
    public int GetFirstItem(string strParentPath, ref string strFirstIem) //out
    {
        int nResult = (1);

        // Last() throws on an empty string, so strParentPath must not be empty. "C:\Data" becomes
        // "C:\Data\" and then the pattern "C:\Data\*.*".
        if ('\\' != strParentPath.Last())
        {
            strParentPath = (strParentPath + ('\\'));
        }

        if (Directory.Exists(strParentPath))
        {
            m_strParentPath = strParentPath;
            strParentPath += "*.*";

            // The new handle replaces m_hFindFile, so a listing should be started only after the
            // previous one has ended. GetNextSet keeps to this because it calls GetFirstItem only
            // after GetNextItem has returned 0.
            m_hFindFile = Win32API.DirEnumerator.FindFirstFile(strParentPath, ref m_lpFindFileData);
            if (m_hFindFile != new IntPtr(-1))
            {
                bool bFile = false;
                bool bFirstRecord = true;

                // The record from FindFirstFile is read first; FindNextFile fetches the ones after it.
                while ((false == bFile) && (bFirstRecord || Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData)))
                {
                    bFirstRecord = false;
                    if (!BasicFilter(m_lpFindFileData.cFileName))
                    {
                        strFirstIem = (m_strParentPath + m_lpFindFileData.cFileName);
                        bFile = true;

                        // A folder entry is returned and also queued, so its contents are listed
                        // later, after the folders queued before it.
                        if (Directory.Exists(strFirstIem))
                        {
                            m_folder_queue.add(strFirstIem);
                        }
                    }
                }//we got one item 

                // Only "." and ".." were found, so the result is 0 and the handle is closed at
                // once.
                if (false == bFile) //no files in directory
                {
                    nResult=(0);
                    //if we didn't find any files we should close the file
                    if (true == Win32API.DirEnumerator.FindClose(m_hFindFile))
                    {
                        m_hFindFile = new IntPtr(-1);
                    }
                }
            }
            else //no files in directory or path doesn't exist
            {
                nResult=(0);
            }

        }
        else
        {
            nResult = (0);
        }

        // On success the flag lets GetNextItem continue this listing; on failure, the parent is
        // cleared.
        if (nResult == 1)
        {
            m_bNextItem = (true);
        }
        else
        {
            m_bNextItem = (false);
            m_strParentPath = string.Empty;
        }

        return nResult;
    }

    //*******************************************/
    //*  CFileListEnumerator::GetNextItem()    //*
    //*                                         //*
    //*  purpose: when this is called; it has   //*
    //*  a file-handle in dir enumeration       //*
    //*  return: true/false                     //*
    //*******************************************/
    public int GetNextItem(ref string strNextItem) //out
    {
        int nResult = (1);
        // The output string is emptied first, so it is empty whenever the result is 0.
        strNextItem = string.Empty;

        if (true == m_bNextItem)
        {
            if (m_hFindFile != new IntPtr(-1))
            {
                bool bFile = false;

                while ((false == bFile) && Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData))
                {
                    if (!BasicFilter(m_lpFindFileData.cFileName))
                    {
                        strNextItem = (m_strParentPath + m_lpFindFileData.cFileName);
                        bFile = true;

                        if (Directory.Exists(strNextItem))
                        {
                            m_folder_queue.add(strNextItem);
                        }
                    }
                }//we got one item 

                // The listing is exhausted: the handle is closed and the state is reset, so
                // GetNextItem keeps returning 0 until a new GetFirstItem.
                if (false == bFile)
                {
                    nResult=(0);
                    m_bNextItem = (false);
                    m_strParentPath = string.Empty;

                    if (true == Win32API.DirEnumerator.FindClose(m_hFindFile))
                    {
                        m_hFindFile = new IntPtr(-1);
                    }
                }
            }
            else
            {
                nResult=(0);
            }

        }
        else
        {
            nResult=(0);
        }

        return nResult;
    }

    //*******************************************/
    //*  CFileListEnumerator::GetNextSet()      //*
    //*                                         //*
    //*  purpose: retrieves next set of items   //*
    //*  return: int number of items in the set //*
    //*******************************************/
    public int GetNextSet(ref List<string> arrOutput, int nSetMaxSize = 1000)
    {
        // Paths are appended to arrOutput, which is not cleared here. The return value counts only
        // the paths added by this call.
        int nItemCout = (0);
        string strpath = string.Empty;
        string strItem = string.Empty;

        //empty file list first
        while ((nItemCout < nSetMaxSize) && (m_filelst.get(ref strpath) == 1))
        {
            // A folder in the selection is output as an item and also queued, so its contents
            // follow in later loops.
            arrOutput.Add(strpath);
            nItemCout++;

            if (Directory.Exists(strpath))
            {
                m_folder_queue.add(strpath);
            }
        }

        // Returning early leaves the rest of the selection for the next call; the selection is
        // always drained before any queued folder.
        if (nItemCout >= nSetMaxSize)
        {
            return (nItemCout);
        }

        //finish the enumeration in progress
        while ((nItemCout < nSetMaxSize) && (GetNextItem(ref strItem) == 1))
        {
            // Entries left in a folder that hit the limit on the previous call come before any new
            // queued folder.
            arrOutput.Add(strItem);
            nItemCout++;
        }

        //then drill into the queued folders
        while ((nItemCout < nSetMaxSize) && (m_folder_queue.get(ref strpath) == 1))
        {
            // A folder that is empty or no longer exists gives 0 and is passed over. With max
            // 1000: 300 selection items, then 500 left in an open listing, then a queued folder of
            // 400 entries gives 300 + 500 + 200 = 1000, and its last 200 entries come first next
            // call.
            if (GetFirstItem(strpath, ref strItem) == 1)
            {
                arrOutput.Add(strItem);
                nItemCout++;

                while ((nItemCout < nSetMaxSize) && (GetNextItem(ref strItem) == 1))
                {
                    arrOutput.Add(strItem);
                    nItemCout++;
                }
            }
        }

        // The result is 0 only when the selection, the open listing and the folder queue are all
        // exhausted; DoUpload loops until then.
        return (nItemCout);
    }

    //*******************************************/
    //*  CFileListEnumerator::GetNextSetInfo()  //*
    //*                                         //*
    //*  purpose: retrieves next set's info     //*
    //*         : # of files, total size (bytes)//*
    //*  return: int number of items in the set //*
    //*******************************************/
    public int GetNextSetInfo(ref long lFileCount, ref long lSetSize, int nSetMaxSize = 1000)
    {
        // The out values are reset, so they hold only this batch's totals.
        lFileCount = 0;
        lSetSize = 0;

        int nFileCount = (0);
        string strpath = string.Empty;
        long lNextSize = (0);

        //empty file list first
        while ((nFileCount < nSetMaxSize) && (m_filelst.get(ref strpath) == 1))
        {
            // Folders count as items too, but only non-folders add to the size in this loop.
            nFileCount++;

            if (Directory.Exists(strpath))
            {
                m_folder_queue.add(strpath);
            }
            else
            {
                lNextSize = GetFileSize(strpath);
                lSetSize = (lSetSize + (lNextSize));
            }
        }

        // On every return, lFileCount equals the returned count.
        if (nFileCount >= nSetMaxSize)
        {
            lFileCount = (nFileCount);
            return (nFileCount);
        }

        //finish the enumeration in progress
        while ((nFileCount < nSetMaxSize) && (GetNextItemInfo(ref lNextSize) == 1))
        {
            // The size comes from the find record for each entry, folders included.
            lSetSize = (lSetSize + (lNextSize));
            nFileCount++;
        }

        //then drill into the queued folders
        while ((nFileCount < nSetMaxSize) && (m_folder_queue.get(ref strpath) == 1))
        {
            // A queued folder that is empty or gone gives 0 and adds nothing.
            if (GetFirstItemInfo(strpath, ref lNextSize) == 1)
            {
                lSetSize = (lSetSize + (lNextSize));
                nFileCount++;

                while ((nFileCount < nSetMaxSize) && (GetNextItemInfo(ref lNextSize) == 1))
                {
                    lSetSize = (lSetSize + (lNextSize));
                    nFileCount++;
                }
            }
        }

        lFileCount = (nFileCount);
        return (nFileCount);
    }

    //*******************************************/
    //*  CFileListEnumerator::GetFirstItemInfo()//*
    //*                                         //*
    //*  purpose: Starts dir enumeration given  //*
    //*  a folder                               //*
    //*  args: strParentPath [In]               //*
    //*        lFileSize     [out]              //*
    //*  return: bool on succesful enumeration  //*
    //*******************************************/
    public int GetFirstItemInfo(string strParentPath, ref long lFileSize) //out
    {
        // Uses the same steps as GetFirstItem, but reports only the first entry's size. The path
        // is built only to test for a folder and queue it.
        int nResult = (1);
        string strFirstIem = string.Empty;//6.2.1.1
        lFileSize = 0;

        if ('\\' != strParentPath.Last())
        {
            strParentPath = (strParentPath + ('\\'));
        }

        if (Directory.Exists(strParentPath))
        {
            m_strParentPath = strParentPath;
            strParentPath += "*.*";

            m_hFindFile = Win32API.DirEnumerator.FindFirstFile(strParentPath, ref m_lpFindFileData);
            if (m_hFindFile != new IntPtr(-1))
            {
                bool bFile = false;
                bool bFirstRecord = true;

                while ((false == bFile) && (bFirstRecord || Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData)))
                {
                    bFirstRecord = false;
                    if (!BasicFilter(m_lpFindFileData.cFileName))
                    {
                        strFirstIem = (m_strParentPath + m_lpFindFileData.cFileName);
                        // The size comes from the record the find call already filled, with no
                        // second file lookup.
                        lFileSize = Calculate_FileSize(ref m_lpFindFileData);
                        bFile = true;

                        if (Directory.Exists(strFirstIem))
                        {
                            m_folder_queue.add(strFirstIem);
                        }
                    }
                }//we got one item 

                if (false == bFile) //no files in directory
                {
                    nResult=(0);
                    //if we didn't find any files we should close the file
                    if (true == Win32API.DirEnumerator.FindClose(m_hFindFile))
                    {
                        m_hFindFile = new IntPtr(-1);
                    }
                }
            }
            else //no files in directory or path doesn't exist
            {
                nResult=(0);
            }

        }
        else
        {
            nResult=(0);
        }

        if (nResult == 1)
        {
            m_bNextItem = (true);
        }
        else
        {
            m_bNextItem = (false);
            m_strParentPath = string.Empty;
        }

        return nResult;
    }

    //*******************************************/
    //*  CFileListEnumerator::GetNextItemInfo() //*
    //*                                         //*
    //*  purpose: when this is called; it has   //*
    //*  a file-handle in dir enumeration       //*
    //*  return:   bool on succesful enumeration//*
    //*******************************************/
    public int GetNextItemInfo(ref long lFileSize) //out
    {
        int nResult = (1);
        string strNextItem = string.Empty;//6.2.1.1
        // The size is reset so it reads 0 whenever no entry is found.
        lFileSize = 0;

        if (m_bNextItem == true)
        {
            if (m_hFindFile != new IntPtr(-1))
            {
                bool bFile = false;

                while ((false == bFile) && Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData))
                {
                    if (!BasicFilter(m_lpFindFileData.cFileName))
                    {
                        strNextItem = (m_strParentPath + m_lpFindFileData.cFileName);
                        lFileSize = Calculate_FileSize(ref m_lpFindFileData);
                        bFile = true;

                        if (Directory.Exists(strNextItem))
                        {
                            m_folder_queue.add(strNextItem);
                        }
                    }
                }//we got one item 

                // At the end of the listing the state is reset exactly as in GetNextItem.
                if (false == bFile)
                {
                    nResult=(0);
                    m_bNextItem = (false);
                    m_strParentPath = string.Empty;

                    if (true == Win32API.DirEnumerator.FindClose(m_hFindFile))
                    {
                        m_hFindFile = new IntPtr(-1);
                    }
                }
            }
            else
            {
                nResult=(0);
            }

        }
        else
        {
            nResult=(0);
        }

        return nResult;
    }
}

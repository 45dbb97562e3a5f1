/*
 * Keeps an ordered list of strings with a read cursor. add appends, get hands items back one per
 * call in insertion order and advances the cursor, goto_beginning rewinds it, and clear_list
 * empties the list and rewinds. Because get never removes items, a list that is appended to while
 * it is read works as a first-in, first-out queue. The path and mode are only stored, and the
 * finalizer uses the mode to pick which stream to close.
 */
using System;
using System.IO;
using System.Collections.Generic;



class CArchiveList
{
    /// <summary>
    /// Public, so changes made straight through this list skip the m_bListUsed check and do not
    /// move m_nIndex.
    /// </summary>
    public List<string> m_strList = new List<string>();

    private string m_strPath;
    private StreamWriter m_swriter;
    private StreamReader m_sreader;
    private arcList_mode m_fmode;
    /// <summary>
    /// Gates add, get, clear_list and goto_beginning; both constructors set it to true and nothing
    /// here clears it.
    /// </summary>
    private bool m_bListUsed;
    /// <summary>
    /// Position of the next item get returns; it moves from 0 up to Count and goes back to 0 only
    /// on rewind or clear.
    /// </summary>
    private int m_nIndex;


    public CArchiveList()
    {
        m_strPath = string.Empty;
        m_fmode = arcList_mode.arc_none;
        m_bListUsed = true;
        m_nIndex = 0;
        m_strList = new List<string>();
    }

    public CArchiveList(string strPath, arcList_mode fmode)
    {
        m_strPath = strPath;
        m_fmode = fmode;
        m_bListUsed = true;
        m_nIndex = 0;
        m_strList = new List<string>();
    }

    //*******************************************/
    //*  CArchiveList::~CArchiveList()          //*
    //*                                         //*
    //*  purpose: destructor                    //*
    //*  return : none                          //*
    //*******************************************/
    ~CArchiveList()
    {
        // Only the stream that matches the mode is closed, so with arc_none neither one is
        // touched.
        if (m_fmode == arcList_mode.arc_read)
        {
            if (m_sreader != null)
            {
                m_sreader.Close();
            }
        }
        else if (m_fmode == arcList_mode.arc_write)
        {
            if (m_swriter != null)
            {
                m_swriter.Close();
            }
        }

        Console.WriteLine("I am in `CArchiveList()");
    }

    //*******************************************/
    //*  CArchiveList::add()                    //*
    //*                                         //*
    //*  purpose: add string to vector          //*
    //*  return: 1                              //*
    //*******************************************/
    public int add(string strItem)
    {
        // Returns 1 whether or not the item was added.
        if (m_bListUsed == true)
        {
            m_strList.Add(strItem);
        }

        return (1);
    }


    //*******************************************/
    //*  CArchiveList::clear_list()             //*
    //*                                         //*
    //*  purpose: clears vector                 //*
    //*  return: 1                              //*
    //*******************************************/
    public int clear_list()
    {
        // An empty list is left as it is, index included; after a clear, get returns 0 until new
        // items are added.
        if ((m_bListUsed == true) && (m_strList.Count > 0))
        {
            m_strList.Clear();
            m_nIndex = 0;
        }

        return (1);
    }

    //*******************************************/
    //*  CArchiveList::get()                    //*
    //*                                         //*
    //*  purpose: retrieves a string from the   //*
    //*  vector                                 //*
    //*  return: 1 if a string was retrieved    //*
    //*******************************************/
    public int get(ref string strPath)
    {
        // Returns 1 and writes the item into strPath, or returns 0 and leaves strPath unchanged at
        // the end; for the list {"a","b"} the calls give "a", then "b", then 0.
        int nRet = (0);

        if ((true == m_bListUsed) && (m_nIndex < m_strList.Count))
        {
            strPath = m_strList[m_nIndex];
            m_nIndex++;
            nRet = (1);
        }

        return nRet;
    }

    public int goto_beginning()
    {
        if (true == m_bListUsed)
        {
            // Rewinding lets the same list be read again; CFileListEnumerator.Init_input_list does
            // this after copying so the caller can walk the list once more.
            m_nIndex = (0);
        }

        return (1);
    }

    public int SetPath(string strPath)
    {
        m_strPath = strPath;
        return (1);
    }

    public int set_mode(arcList_mode fmode)
    {
        m_fmode = fmode;
        return (1);
    }


}

enum arcList_mode
{
    arc_none = 0,
    arc_read = 1,
    arc_write = 2
}

/*
 * Collects event strings from any thread and hands them to a consumer in batches. Add appends
 * under a lock on the instance and raises a flag, Wait_for_event polls that flag, and GetEventList
 * moves every stored item into the caller's list and lowers the flag again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

class CFTEventLog
{
    /// <summary>
    /// Raised by Add and lowered by GetEventList; Wait_for_event only reads it.
    /// </summary>
    private bool m_bevent_flag;
    private List<string> m_strList;

    public CFTEventLog()
    {
        m_bevent_flag = false;

        m_strList = new List<string>();
    }

    ~CFTEventLog()
    {
        if (m_strList != null)
        {
            m_strList.Clear();
            m_strList = null;
        }
    }

    //*******************************************/
    //*  CFTEventLog::Add()                     //*
    //*                                         //*
    //*  purpose: add item to log               //*
    //*******************************************/
    public void Add(string strItem)
    {
        lock (this)
        {
            m_strList.Add(strItem);
            m_bevent_flag = true;
        }
    }

    public bool Wait_for_event()
    {
        while (false == m_bevent_flag)
        {
            // The flag is checked every 2000 ms, so the waiter can return up to about two seconds
            // after an Add.
            Thread.Sleep(2000);
        }

        return (true);
    }

    //*******************************************/
    //*  CFTEventLog::GetEventList()            //*
    //*                                         //*
    //*  purpose: retrieves set of events to    //*
    //*  process                                //*
    //*******************************************/
    public int GetEventList(ref List<string> evtOutLst) //out
    {
        int nResult = (1);
        // The caller's list is cleared before anything else, so it comes back empty when the
        // result is -1.
        evtOutLst.Clear();

        lock (this)
        {
            if (m_strList != null)
            {
                if (m_strList.Count() > 0)
                {
                    foreach (var item in m_strList)
                    {
                        evtOutLst.Add(item);
                    }

                    m_strList.Clear();
                }
                else
                {
                    nResult = (-1);
                }
            }
            else
            {
                nResult = (-1);
            }

            // The flag is lowered on every path, so the next Wait_for_event blocks until a new
            // Add.
            m_bevent_flag = false;
        }

        return nResult;
    }
}

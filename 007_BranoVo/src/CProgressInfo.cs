/// <summary>
/// Running totals of an upload: number of files and their size in bytes.
/// </summary>
class CProgressInfo
{
    private long m_lTotalFiles;
    private long m_lTotalSize;

    public void inc_total_files(long lCount)
    {
        m_lTotalFiles += lCount;
    }

    public void add_to_total_size(long lSize)
    {
        m_lTotalSize += lSize;
    }

    public long get_total_size()
    {
        return m_lTotalSize;
    }
}

/// <summary>
/// Base holding source and destination parent paths and transfer direction.
/// </summary>
public class CFTBase
{
    protected string m_strSource_parent_path;
    protected string m_strDest_parent_path;
    protected ft_type m_nCommandType;

    public CFTBase()
    {

    }
}

public enum ft_type { ft_upload, ft_download }

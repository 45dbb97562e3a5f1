/// <summary>
/// Holds the source/destination paths and the command type that derived transfers set.
/// </summary>
class CFTBase
{
    protected string m_strSource_parent_path;
    protected string m_strDest_parent_path;
    protected ft_type m_nCommandType;

    public CFTBase()
    {

    }
}

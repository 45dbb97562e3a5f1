namespace FileBrowser.cs
{
    /// <summary>
    /// Field sizes of the transfer protocol; EXCLUDE_EXTN comes from the shared constants.
    /// </summary>
    public class RPCConstants : RPCHostDnDUtility.CommonClasses.RPCConstants
    {
        public const int INT_FIELD_SIZE = 4;
        public const int LONG_FIELD_SIZE = 8;
    }
}

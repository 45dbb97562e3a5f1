namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// The host's transfer constants (010's RPCConstants, linked in) and the viewer's current
    /// transfer paths: LeftSourcePath is the viewer folder that host items are copied into,
    /// RightSourcePath the host folder they come from.
    /// </summary>
    public class RPCConstants : RPCHostDnDUtility.CommonClasses.RPCConstants
    {
        public static string LeftSourcePath = string.Empty;
        public static string RightSourcePath = string.Empty;
    }
}

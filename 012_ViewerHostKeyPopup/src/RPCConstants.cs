namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Constants used in the ViewerHostKeyPopup project. Contains file constants and ini file constants from RPCSettings.ini
    /// </summary>
    internal static class RPCConstants
    {
        /// <summary>
        /// RPC ini file name
        /// </summary>
        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";

        /// <summary>
        /// Ini key that denotes the user name
        /// </summary>
        public const string RPC_USERNAME = "Username";

        /// <summary>
        /// Desktop click section name
        /// </summary>
        public const string RPC_INI_SEC_Desktop_Click = "DesktopIconClick";

        /// <summary>
        /// Ini key that denotes if the Remember Key is enabled
        /// </summary>
        public const string RPC_INI_SET_RK = "RememberKey";

        /// <summary>
        /// RPC ini Advanced Settings section
        /// </summary>
        public const string RPC_INI_SEC_ADV = "Advanced Settings";
    }
}

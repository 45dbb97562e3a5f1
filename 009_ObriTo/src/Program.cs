namespace ObriTo
{
    /// <summary>The state of this computer's unattended access, shared by the window's parts.</summary>
    public static class Program
    {
        public const int UACCESS_SUCCESS = 1;
        public const int UACCESS_INVALID = 2;
        public const int UACCESS_ERROR = 3;
        public const int UACCESS_UPGRADE = 4;

        /// <summary>How many computers the account may set up; below 1 until the service says.</summary>
        public static int g_allowedHosts = 0;
        /// <summary>The outcome of the last attempt to set this computer up (UACCESS_*).</summary>
        public static int g_uAccessStatus = 0;
    }
}

namespace ObriTo
{
    /// <summary>Suite-wide values the tray icon reads.</summary>
    public static class CalvaBex_Suite
    {
        /// <summary>The unattended-access state the tray icon shows.</summary>
        public enum RPC_STATE
        {
            ERROR = 0,
            LOGGED_IN = 1,
            IN_SESSION = 2,
            NOT_IN_SESSION = 3,
            DISABLED = 4
        }
    }
}

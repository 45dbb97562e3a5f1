namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// The host's AES tool (010's AESEncryptionTool, linked in) under the name MainWindow reaches it by.
    /// </summary>
    public class AESEncryptionTool : RPCHostDnDUtility.CommonClasses.AESEncryptionTool
    {
    }
}

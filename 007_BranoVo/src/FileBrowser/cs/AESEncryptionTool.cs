namespace FileBrowser.cs
{
    /// <summary>
    /// The shared AES encryption of transferred data under this program's name.
    /// </summary>
    public class AESEncryptionTool : RPCHostDnDUtility.CommonClasses.AESEncryptionTool
    {
    }
}

namespace RPCHostDnDUtility.CommonClasses
{
    /// <summary>
    /// The shared IniFile under the name App.cs reaches it by.
    /// </summary>
    public class IniFile : global::IniFile
    {
        public IniFile(string fileName) : base(fileName)
        {
        }
    }
}

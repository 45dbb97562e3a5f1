using System;
using System.IO;

namespace FileBrowser.cs
{
    /// <summary>
    /// Log of the file transfer host: BranoVologfile.txt in App.dataPath, one dated line a call.
    /// </summary>
    public class RPCFTLog
    {
        public static void WriteLogFile(string sExceptionName)
        {
            try
            {
                using (FileStream fileStr = new FileStream(BranoVo.App.dataPath + "BranoVologfile.txt", FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter log = new StreamWriter(fileStr))
                {
                    log.WriteLine("Data Time:" + DateTime.Now + "-->" + sExceptionName);
                }
            }
            catch (Exception)
            {
                // the log may be in use; the message is dropped
            }
        }
    }
}

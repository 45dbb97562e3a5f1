using System;
using System.IO;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// LogFile Class.
    /// </summary>
    public class RPCViewerDnDLog
    {
        /// <summary>
        /// WriteLogFile Method.
        /// </summary>
        public static void WriteLogFile(string sExceptionName)
        {
            try
            {
                if (!File.Exists(App.AppDataPath + "RPCViewerDnDlogfile.txt"))
                {
                    using (StreamWriter log = new StreamWriter(App.AppDataPath + "RPCViewerDnDlogfile.txt"))
                    {
                        log.WriteLine("Data Time:" + DateTime.Now + "-->" + sExceptionName);

                        if (log != null)
                        {
                            log.Flush();
                            log.Close();
                        }
                    }
                }
                else
                {
                    try
                    {
                        using (FileStream fileStr = new FileStream(App.AppDataPath + "RPCViewerDnDlogfile.txt",
                         FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            if (fileStr != null)
                            {
                                if (fileStr.Length > (1024 * 1024))
                                {
                                    int bytestoKeep = 512 * 1024;

                                    using (MemoryStream memStream = new MemoryStream(bytestoKeep))
                                    {
                                        fileStr.Seek(-bytestoKeep, SeekOrigin.End);
                                        byte[] bytes = new byte[bytestoKeep];
                                        fileStr.Read(bytes, 0, bytestoKeep);
                                        memStream.Write(bytes, 0, bytestoKeep);
                                        memStream.Position = 0;

                                        fileStr.SetLength(bytestoKeep);
                                        fileStr.Position = 0;
                                        memStream.CopyTo(fileStr);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //it may be possible that the file is in use
                        //do nothing
                    }
                    using (StreamWriter log = File.AppendText(App.AppDataPath + "RPCViewerDnDlogfile.txt"))
                    {
                        log.WriteLine("Data Time:" + DateTime.Now + "-->" + sExceptionName);

                        if (log != null)
                        {
                            log.Flush();
                            log.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            { 
            }
        }
    }
   
}

using System;
using System.Collections.Generic;
using System.Management;
using System.ServiceProcess;
using System.IO;
namespace ObriTo
{
    public class RPCSuiteLog
    {

        public static void WriteLogFile(string logToBeWritten)
        {
#if !PRODUCT
            try
            {

                StreamWriter log = null;

                try
                {
                    if (!File.Exists(App.dataPath + "RPCSuite.log"))
                    {
                        log = new StreamWriter(App.dataPath + "RPCSuite.log");
                    }  
                    //if logfile size exceeds 1MB, keep only its last 512KB
                    else
                    {
                        try
                        {
                            using (FileStream f = new FileStream(App.dataPath + "RPCSuite.log", FileMode.Open, FileAccess.ReadWrite ,FileShare.ReadWrite))
                            {
                                if (f != null && f.Length > 1048576)
                                {
                                    int size = 524288;
                                    using (MemoryStream ms = new MemoryStream(size))
                                    {
                                        f.Seek(-size, SeekOrigin.End);
                                        byte[] bytes = new byte[size];

                                        f.Read(bytes, 0, size);

                                        ms.Write(bytes, 0, size);
                                        ms.Position = 0;

                                        f.SetLength(size);
                                        f.Position = 0;
                                        ms.CopyTo(f);
                                    }
                                }
                            }
                        }
                        catch(Exception e)
                        { 

                        }
                        log = File.AppendText(App.dataPath + "RPCSuite.log");
                    }
                    log.WriteLine("Data Time: " + DateTime.Now + " --> " + logToBeWritten);
                }
                catch (Exception exp)
                {

                }
                if(log!=null)
                    log.Close();

            }
            catch (Exception exp)
            {

            }
#endif
        }
    }
}

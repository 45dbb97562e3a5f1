/*
 * Builds a feedback report from settings, machine details, the feedback form's fields and the
 * tails of many log files, then posts it as a URL-encoded form over HTTP and reports the outcome
 * with a toast; it also switches which panel of the main window is shown. SendFeedbackMail
 * assembles the text, encodes it into the shared field m_fullData and then calls SendMailThread,
 * which reads that field, so the field must be set first. SendMailThread passes true or false
 * through Dispatcher.Invoke to SentMailResult, which hides the feedback grid and shows a toast for
 * seven seconds. FetchSuiteLogs and FetchSystemServiceLog each read roughly the last 20 KB of one
 * log, starting on a line boundary. The MouseDown handlers and GeneralRefreshForXaml show one main
 * grid, collapse the rest, choose the sign-up or configure banner from the login state and role
 * flags, and set the host list's bottom margin to 70 while a banner is visible.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;


using WebSocketSharp;
using Point = System.Windows.Point;
using Label = System.Windows.Controls.Label;
namespace ObriTo
{
    /// <summary>
    /// Main Application Window
    /// </summary>
public partial class CalvaBexSuit : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Writes the report as plain "Label: value" lines in a fixed order: release, OS, machine
        /// and monitor details, user and role flags, service state, the user's message, then one
        /// section per log file between Starts and Ends marker lines. It reads fbUsername and
        /// fbContactNo directly, so it must run on the window's UI thread. It ends by storing the
        /// encoded form in m_fullData and calling SendMailThread, which runs on this same thread
        /// because it is called directly.
        /// </summary>
        private void SendFeedbackMail(int feedbackFor)
        {
            StringBuilder body = new StringBuilder();
            // If the ReleaseDate key is missing or empty, a fixed fallback string goes into the
            // report instead.
            string FTReleaseDate = ini.Read("ReleaseDate", "General Settings");
            if (String.IsNullOrEmpty(FTReleaseDate))
            {
                FTReleaseDate = "17th May 2018";
            }
            body.Append("CalvaBex Release Date: " + FTReleaseDate + "\n");
            body.Append("Operating System: ");
            // The service status is fetched here but only written near the end of the report, and
            // only when it is not empty.
            string os = GetOSName();
            string serviceStatus = CheckRPCServiceStatus();
            // If GetOSName returns null or an empty string, GetCustomOSName supplies the name.
            if (string.IsNullOrEmpty(os))
            {
                os = GetCustomOSName();
            }
            string bit = ini.Read("Is64Bit", "General Settings");
            // Is64Bit is "1" or "0". Any other value, including a missing key, adds the OS name
            // with no bitness.
            if (bit == "1")
            {
                body.Append(os + "(64 bit)");
            }
            else if (bit == "0")
            {
                body.Append(os + "(32 bit)");
            }
            else
            {
                body.Append(os);
            }
            body.Append("\n");
            // The MAC-ID line is written only when the trimmed ID is not empty.
            string macID = ini.Read("ID", "General Settings").Trim();
            if (!string.IsNullOrEmpty(macID))
            {
                body.Append("MAC-ID: ");
                body.Append(macID);
                body.Append("\n");
            }
            string proc = GetProcessorDetail();
            // The blank test trims the value, but the untrimmed processor text is what gets
            // appended.
            if (!string.IsNullOrEmpty(proc.Trim()))
            {
                body.Append("Processor: ");
                body.Append(proc);
                body.Append("\n");
            }
            // The HW and KeyC lines are written every time, with an empty value if the key is
            // absent.
            string thisPCHW = ini.Read("HostHW", "Advanced Settings");
            body.Append("HW: ");
            body.Append(thisPCHW);
            body.Append("\n");
            string keyC = ini.Read("KeyC", "General Settings");
            body.Append("SendKeyCombinationsEnabled: ");
            body.Append(keyC);
            body.Append("\n");
            // Sizes are gathered in a separate builder, so if enumeration throws, no monitor lines
            // reach the body and only a log entry is written. For example, screens of 1920x1080
            // and 1280x1024 give "No Of Monitors: 2" and "System Resolutions:
            // 1920*1080;1280*1024;".
            try
            {
                int monitorCount = 0;
                StringBuilder monitorResolutions = new StringBuilder();
                foreach (var monitor in Monitor.AllMonitors)
                {
                    monitorResolutions.Append(monitor.Bounds.Width);
                    monitorResolutions.Append("*");
                    monitorResolutions.Append(monitor.Bounds.Height);
                    monitorResolutions.Append(";");
                    monitorCount++;
                }
                body.Append("No Of Monitors: ");
                body.Append(monitorCount);
                body.Append("\n");
                if (monitorCount > 0)
                {
                    body.Append("System Resolutions: ");
                    body.Append(monitorResolutions);
                    body.Append("\n");
                }
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Unable to fetch System Resolutions");
            }
            body.Append("Installed Version : ");
            body.Append(ini.Read("ProductVersion", "General Settings"));
            body.Append("\n");
            body.Append("Username: ");
            // No newline follows the username; each following branch begins its own line with
            // "\n".
            body.Append(fbUsername.Text);
            // The role block is written only when the Login flag is exactly "true". The extra
            // "Logged-in Username" line appears only when the stored name differs from the form's
            // name after lowercasing and trimming, so " User1 " and "user1" count as the same and
            // add nothing.
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                if (ini.Read("Username", "DesktopIconClick").ToLower().Trim() != fbUsername.Text.ToLower().Trim())
                {
                    body.Append("\n");
                    body.Append("Logged-in Username: ");
                    body.Append(ini.Read("Username", "DesktopIconClick").ToLower().Trim());
                }
                body.Append("\n");
                body.Append("User : ");
                if (App.IsUser)
                {
                    body.Append("Yes");
                }
                else
                {
                    body.Append("No");
                }
                body.Append("\n");
                body.Append("Sub User : ");
                if (App.IsSubUser)
                {
                    body.Append("Yes");
                }
                else
                {
                    body.Append("No");
                }
                body.Append("\n");
                body.Append("Sub Admin : ");
                if (App.IsSubAdmin)
                {
                    body.Append("Yes");
                }
                else
                {
                    body.Append("No");
                }
                body.Append("\n");
                body.Append("Super Admin : ");
                if (App.IsSuperAdmin)
                {
                    body.Append("Yes");
                }
                else
                {
                    body.Append("No");
                }
            }
            else
            {
                body.Append("\n");
                body.Append("Logged-in: No");
            }
            body.Append("\n");
            body.Append("User Contact: ");
            body.Append(fbContactNo.Text);
            body.Append("\n");
            body.Append("Date-Time: ");
            // Local time, formatted by DateTime.ToString in the current culture.
            body.Append(DateTime.Now.ToString());
            if (!string.IsNullOrEmpty(serviceStatus))
            {
                body.Append("\n");
                body.Append("Service Status: ");
                body.Append(serviceStatus);
            }
            // ServiceStarted must trim to "1". ServiceType "2" adds the unattended description
            // from RegSettings, "1" adds the instant description from "RegSettings Instant", "3"
            // adds both, and any other value is written as "Unknown: <value>". For example, type
            // "3" with InSession "1" gives "Enabled: Yes - Unattended <desc> - Instant <desc> - In
            // Session".
            if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
            {
                string serviceType = ini.Read("ServiceType", "General Settings").Trim();
                string inSession = ini.Read("InSession", "General Settings").Trim();
                string instantInSession = ini.Read("InstantInSession", "General Settings").Trim();
                body.Append("\n");
                body.Append("Enabled: Yes - ");
                if (serviceType == "2")
                {
                    body.Append("Unattended");
                    string thisPCDescription = ini.Read("Host Description", "RegSettings").Trim();
                    body.Append(" " + thisPCDescription);
                }
                else if (serviceType == "1")
                {
                    body.Append("Instant");
                    string thisPCDescription1 = ini.Read("Host Description", "RegSettings Instant").Trim();
                    body.Append(" " + thisPCDescription1);
                }
                else if (serviceType == "3")
                {
                    body.Append("Unattended");
                    string thisPCDescription = ini.Read("Host Description", "RegSettings").Trim();
                    body.Append(" " + thisPCDescription);
                    body.Append(" - Instant");
                    thisPCDescription = ini.Read("Host Description", "RegSettings Instant").Trim();
                    body.Append(" " + thisPCDescription);
                }
                else
                {
                    body.Append("Unknown: " + serviceType);
                }
                if (inSession == "1")
                {
                    body.Append(" - In Session");
                }
                if (instantInSession == "1")
                {
                    body.Append(" - Instant In Session");
                }
            }
            else
            {
                body.Append("\n");
                body.Append("Enabled: No");
            }

            // The RTT line is written only when the trimmed value is not empty.
            string proxyRTT = ini.Read("ProxyRtt", "General Settings");
            if (!string.IsNullOrEmpty(proxyRTT.Trim()))
            {
                body.Append("\n");
                body.Append("Proxy RTT: ");
                body.Append(proxyRTT);
            }
            // The host list gets a blank line before it to set it apart from the status lines.
            if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
            {
                body.Append("\n");
                body.Append("\n");
                body.Append("Latest Host List: ");
                body.Append(App.LastReadHostList.Trim());
                body.Append("\n");
            }
            body.Append("\n");
            body.Append("Suggestion/Issue: ");
            // The user's message is written after all the system details and before the printer
            // and log sections.
            body.Append(FbMsgText);
            body.Append("\n");
            string localPrinterData;
            body.Append("\n************Local Printer details************\n");
            localPrinterData = ini.Read("LP", "General Settings");
            body.Append(localPrinterData);
            body.Append("\n");
            // Each log section is capped at about 20 * 1024 = 20480 bytes. The read may start a
            // little earlier so that it begins on a whole line.
            const int readFileSize = 20; // in KB
            string suiteData;

            body.Append("\n************Service Log Starts************\n");
            suiteData = "";
            // The service log is read first from the data folder. If that yields empty or
            // whitespace text, which includes a missing file because FetchSuiteLogs turns errors
            // into "", the copy in the system folder is tried instead.
            FetchSuiteLogs(ref suiteData, "CalvaBexService.txt", readFileSize); // fetch service logs
            body.Append(suiteData);
            body.Append("\n************Service Log Ends************\n");
            if (string.IsNullOrEmpty(suiteData.Trim()))
            {
                body.Append("\n************System Service Log Starts************\n");
                FetchSystemServiceLog(ref suiteData, "CalvaBexService.txt", readFileSize); // fetch system service logs
                body.Append(suiteData);
                body.Append("\n************System Service Log Ends************\n");
            }
            body.Append("\n************Desktop Log Starts************\n");
            // suiteData is reset here because FetchSuiteLogs only overwrites it when the read
            // reaches the assignment or the catch.
            suiteData = "";
            FetchSuiteLogs(ref suiteData, "CalvaBexDesktop.txt", readFileSize);
            body.Append(suiteData);
            body.Append("\n************Desktop Log Ends************\n");

            //Viewer logs
            string fileName = "CalvaBexViewer";
            DirectoryInfo dataDirInfo = new DirectoryInfo(App.dataPath);
            // The wildcard matches every file whose name contains "CalvaBexViewer", so each viewer
            // log gets its own section. If App.dataPath does not exist, this call throws outside
            // the try below.
            FileInfo[] viewerLogsFiles = dataDirInfo.GetFiles("*" + fileName + "*.*");
            // FetchSuiteLogs catches its own errors, so this catch only covers failures outside
            // those calls. It writes one notice line in place of the viewer sections.
            try
            {
                if (viewerLogsFiles.Length == 0)
                {
                    body.Append("\n Couldn't find any viewer logs \n");
                }
                else
                {
                    foreach (var viewer in viewerLogsFiles)
                    {
                        body.Append("\n************" + viewer.Name + " Log Starts************\n");
                        string viewerLogData = "";
                        // Only the bare file name is passed, and FetchSuiteLogs rebuilds the path
                        // from App.dataPath. This works because GetFiles listed that same folder.
                        FetchSuiteLogs(ref viewerLogData, viewer.Name, readFileSize); // fetch viewer logs
                        body.Append(viewerLogData);
                        body.Append("\n************" + viewer.Name + " Log Ends************\n");
                    }
                }
            }
            catch (Exception)
            {
                body.Append("\n Couldn't fetch viewer logs \n");
            }
            
            // Each remaining log has a fixed name and always gets its marker lines; a missing or
            // unreadable file leaves an empty section between them.
            string ftViewerLogData;
            body.Append("\n************FT Viewer Log Starts************\n");
            ftViewerLogData = "";
            FetchSuiteLogs(ref ftViewerLogData, "RPCFTlogfile.txt", readFileSize);
            body.Append(ftViewerLogData);
            body.Append("\n************FT Viewer Log Ends************\n");
            string ftHostLogData;
            body.Append("\n************FT Host Log Starts************\n");
            ftHostLogData = "";
            FetchSuiteLogs(ref ftHostLogData, "BranoVologfile.txt", readFileSize);
            body.Append(ftHostLogData);
            body.Append("\n************FT Host Log Ends************\n");
            string downloaderLogData;
            body.Append("\n************Downloader Log Starts************\n");
            downloaderLogData = "";
            FetchSuiteLogs(ref downloaderLogData, "RPCDownloaderLogFile.txt", readFileSize);
            body.Append(downloaderLogData);
            body.Append("\n************Downloader Log Ends************\n");

            string printTraceLogData;
            body.Append("\n************Print Trace Starts************\n");
            printTraceLogData = "";
            FetchSuiteLogs(ref printTraceLogData, "RPCPrintTrace.txt", readFileSize);
            body.Append(printTraceLogData);
            body.Append("\n************Print Trace Log Ends************\n");

            string preInstallerLogData;
            body.Append("\n************Pre-Installer Log Starts************\n");
            preInstallerLogData = "";
            FetchSuiteLogs(ref preInstallerLogData, "RPCPreUninstall.log", readFileSize);
            body.Append(preInstallerLogData);
            body.Append("\n************Pre-Installer Log Ends************\n");


            string pingLogData;
            body.Append("\n************Ping Log Starts************\n");
            pingLogData = "";
            FetchSuiteLogs(ref pingLogData, "RPCPing.txt", readFileSize);
            body.Append(pingLogData);
            body.Append("\n************Ping Log Ends************\n");

            string suiteLogData;
            body.Append("\n************Suite Log Starts************\n");
            suiteLogData = "";
            FetchSuiteLogs(ref suiteLogData, "RPCSuite.log", readFileSize);
            body.Append(suiteLogData);
            body.Append("\n************Suite Log Ends************\n");

            string dndConsoleData;
            body.Append("\n************RPC_DND_CONSOLE Log Starts************\n");
            dndConsoleData = "";
            FetchSuiteLogs(ref dndConsoleData, "RPC_DND_CONSOLE_Logs.txt", readFileSize);
            body.Append(dndConsoleData);
            body.Append("\n************RPC_DND_CONSOLE Log Ends************\n");

            string hostDnDlog;
            body.Append("\n************RPCHostDnDlogfile Log Starts************\n");
            hostDnDlog = "";
            FetchSuiteLogs(ref hostDnDlog, "RPCHostDnDlogfile.txt", readFileSize);
            body.Append(hostDnDlog);
            body.Append("\n************RPCHostDnDlogfile Log Ends************\n");

            string viewerDnDlog;
            body.Append("\n************RPCViewerDnDlogfile Log Starts************\n");
            viewerDnDlog = "";
            FetchSuiteLogs(ref viewerDnDlog, "RPCViewerDnDlogfile.txt", readFileSize);
            body.Append(viewerDnDlog);
            body.Append("\n************RPCViewerDnDlogfile Log Ends************\n");

            string rpcDnDlog;
            body.Append("\n************RPCDnD Log Starts************\n");
            rpcDnDlog = "";
            FetchSuiteLogs(ref rpcDnDlog, "RPCDnD.log", readFileSize);
            body.Append(rpcDnDlog);
            body.Append("\n************RPCDnD Log Ends************\n");


            // The form has four fields (EMAIL, SUBJECT, CONTENT and user_email), each value
            // URL-encoded, with pairs joined by "\r\n&" and one more "\r\n&" after the last pair.
            // URL encoding turns every non-ASCII character into %XX escapes, so the whole string
            // is ASCII, and the ASCII byte conversion in SendMailThread gives one byte per
            // character.
            const string emailParameter = "EMAIL=";
            const string subjectParameter = "SUBJECT=";
            const string contentParameter = "CONTENT=";
            string feedbackMail = emailParameter;
            feedbackMail += HttpUtility.UrlEncode("support@helpdesk.example");
            feedbackMail += "\r\n&";
            feedbackMail += subjectParameter;
            feedbackMail += HttpUtility.UrlEncode("CalvaBex : Windows User Feedback");
            feedbackMail += "\r\n&";
            feedbackMail += contentParameter;
            feedbackMail += HttpUtility.UrlEncode(body.ToString());
            feedbackMail += "\r\n&";
            feedbackMail += "user_email=";
            feedbackMail += HttpUtility.UrlEncode(fbUsername.Text);
            feedbackMail += "\r\n&";
            // m_fullData is the only channel to SendMailThread, which takes no arguments, so this
            // assignment must come before the call.
            m_fullData = feedbackMail;
            SendMailThread();
        }
        /// <summary>
        /// Must run on the UI thread because it sets FeedbackGrid directly; SendMailThread reaches
        /// it through Dispatcher.Invoke. The two branches differ only in the toast text. Each
        /// branch starts a worker thread that opens the toast on the UI thread, waits, and closes
        /// it on the UI thread again.
        /// </summary>
        public void SentMailResult(bool result)
        {
            FeedbackGrid.Visibility = Visibility.Collapsed;
            if (result)
            {
                System.Threading.Thread th1 = new System.Threading.Thread(delegate ()
                {
                    ToastPopUp_New popUp = null;
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        popUp = new ToastPopUp_New("", "Error report sent successfully.", NotificationType.Information, true);
                        popUp.Show();
                    }));
                    // The seven-second wait is on the worker thread, so the window keeps
                    // responding while the toast is shown.
                    Thread.Sleep(7000);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        popUp.Close();
                        popUp = null;
                    }));
                });
                th1.Start();
            }
            else
            {
                System.Threading.Thread th1 = new System.Threading.Thread(delegate ()
                {
                    ToastPopUp_New popUp = null;
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        popUp = new ToastPopUp_New("", "Unable to send error report. Try again.", NotificationType.Information, true);
                        popUp.Show();
                    }));
                    // Same timing as the success branch: the toast opens, stays for 7000 ms, then
                    // closes through the dispatcher.
                    Thread.Sleep(7000);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        popUp.Close();
                        popUp = null;
                    }));
                });
                th1.Start();
            }
        }
        /// <summary>
        /// Posts m_fullData and passes true to SentMailResult only when a response arrives with
        /// status 200. Any other status, or any exception from building, writing or reading the
        /// request, passes false. HttpWebRequest.GetResponse throws WebException for error
        /// statuses, so most failures reach the catch rather than the else branch.
        /// </summary>
        private void SendMailThread()
        {
            // Dispatcher.Invoke runs this delegate synchronously on the window's thread, so
            // SentMailResult has finished before this method returns.
            OnSentMail handle = new OnSentMail(SentMailResult);
            try
            {
                HttpWebRequest httpWebRequest1 = (HttpWebRequest)WebRequest.Create("https://feedback.example/cgi-bin/Notify_unicode");
                if (httpWebRequest1 != null)
                {
                    httpWebRequest1.Method = "POST";
                    // The content length is the string's character count. This matches the byte
                    // count only because m_fullData is pure ASCII, as built in SendFeedbackMail.
                    httpWebRequest1.ContentLength = m_fullData.Length;
                    httpWebRequest1.ContentType = "application/x-www-form-urlencoded";
                    // The user agent is AGENT followed by App.Version, with nothing in between.
                    httpWebRequest1.UserAgent = AGENT + App.Version;
                    Stream requestStream = httpWebRequest1.GetRequestStream();
                    byte[] bytes = Encoding.ASCII.GetBytes(m_fullData);
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                    HttpWebResponse WebResponse = (HttpWebResponse)httpWebRequest1.GetResponse();
                    if (WebResponse != null && WebResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string statusDescription = WebResponse.StatusDescription;
                        // The response body is read to the end before the response is closed, but
                        // only the status code decides the result.
                        StreamReader sr1 = new StreamReader(WebResponse.GetResponseStream());
                        string result = sr1.ReadToEnd();
                        WebResponse.Close();
                        sr1.Close();
                        this.Dispatcher.Invoke(handle, new object[] { true });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(handle, new object[] { false });
                    }
                }
            }
            catch (Exception e)
            {
                this.Dispatcher.Invoke(handle, new object[] { false });
            }
        }
        /// <summary>
        /// Writes roughly the last readLenInKB kilobytes of App.dataPath + fileName into logsData.
        /// The path is a plain concatenation, so App.dataPath must end with a path separator.
        /// FileShare.ReadWrite lets it open a log that another process is still writing. Any error,
        /// including a missing file, sets logsData to "" and writes an entry to the suite log.
        /// </summary>
        void FetchSuiteLogs(ref string logsData, string fileName, int readLenInKB = 20)
        {
            string filePath = App.dataPath + fileName;
            try
            {
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (fs != null)
                {
                    long fileLen = fs.Length;
                    long seekPoint = 0;
                    // Files no larger than the limit are read whole from offset 0.
                    if (fileLen - readLenInKB * 1024 > 0)
                    {
                        // For example, a 50000-byte file with the default 20 gives a start of
                        // 50000 - 20480 = 29520.
                        seekPoint = fileLen - readLenInKB * 1024;
                        fs.Seek(-readLenInKB * 1024, SeekOrigin.End);
                        char ch = Convert.ToChar(fs.ReadByte());
                        // Each pass moves back one byte in net terms: seek back one, read one
                        // (which moves forward one), then seek back one again. It stops with the
                        // position on the nearest '\n' or '\r' at or before the start. With "\r\n"
                        // endings, the scan meets '\n' first. Bytes of multi-byte UTF-8 characters
                        // are 0x80 or higher, so they never match these two.
                        while (ch != '\n' && ch != '\r')
                        {
                            fs.Seek(-1, SeekOrigin.Current);
                            ch = Convert.ToChar(fs.ReadByte());
                            fs.Seek(-1, SeekOrigin.Current);
                        }
                        // Stepping one byte past the line break makes the text start on a fresh
                        // line, so the section can run slightly over the limit.
                        seekPoint = fs.Seek(1, SeekOrigin.Current);
                    }
                    // The length is fileLen - seekPoint, which is the whole file when seekPoint
                    // stayed 0, and the read is cast to int for FileStream.Read.
                    byte[] Logs = new byte[fileLen - seekPoint];
                    if (Logs != null)
                    {
                        fs.Read(Logs, 0, (int)(fileLen - seekPoint));
                        // The bytes are decoded as UTF-8; invalid sequences become replacement
                        // characters instead of throwing.
                        logsData = Encoding.UTF8.GetString(Logs);
                    }
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                logsData = "";
                RPCSuiteLog.WriteLogFile("error fetching log file for feedback: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the same tail-reading steps as FetchSuiteLogs, but opens the file in
        /// Environment.SpecialFolder.SystemX86 (SysWOW64 on 64-bit Windows, System32 on 32-bit) and
        /// logs failures with a different message.
        /// </summary>
        void FetchSystemServiceLog(ref string logsData, string fileName, int readLenInKB = 20)
        {
            try
            {
                FileStream fs = new FileStream(Environment.GetFolderPath(System.Environment.SpecialFolder.SystemX86) + "\\" + fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (fs != null)
                {
                    long fileLen = fs.Length;
                    long seekPoint = 0;
                    if (fileLen - readLenInKB * 1024 > 0)
                    {
                        seekPoint = fileLen - readLenInKB * 1024;
                        fs.Seek(-readLenInKB * 1024, SeekOrigin.End);
                        char ch = Convert.ToChar(fs.ReadByte());
                        while (ch != '\n' && ch != '\r')
                        {
                            fs.Seek(-1, SeekOrigin.Current);
                            ch = Convert.ToChar(fs.ReadByte());
                            fs.Seek(-1, SeekOrigin.Current);
                        }
                        seekPoint = fs.Seek(1, SeekOrigin.Current);
                    }
                    byte[] Logs = new byte[fileLen - seekPoint];
                    if (Logs != null)
                    {
                        fs.Read(Logs, 0, (int)(fileLen - seekPoint));
                        logsData = Encoding.UTF8.GetString(Logs);
                    }
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                logsData = "";
                RPCSuiteLog.WriteLogFile("error fetching system log file for feedback: " + ex.Message);
            }
        }
        /// <summary>
        /// Shows the login form and sign-up banner and collapses every other panel. Because
        /// SignUpNowGrid was just made visible, the margin test always takes the 70 branch here.
        /// Focus then moves to the username box.
        /// </summary>
        private void LoginLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LoginGrid.Visibility = Visibility.Visible;
            SignUpNowGrid.Visibility = Visibility.Visible;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;
            ConfigureNowGrid.Visibility = Visibility.Collapsed;
            // This banner check and margin rule repeat in each panel switch: a zero bottom margin
            // when neither banner shows, and 70 when either one does.
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
            {
                HostListView.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                HostListView.Margin = new Thickness(0, 0, 0, 70);
            }
            username.Focus();
        }
        /// <summary>
        /// Shows the instant-access panel and sets the banners from the login state. When logged
        /// in, the configure banner is shown for IsUser or IsSuperAdmin unless ServiceType is "2"
        /// or "3" and the service has started. When logged out, the sign-up banner is shown and any
        /// open trusted prompt is collapsed. It then picks the Refresh or End Session button and
        /// focuses whichever one is visible.
        /// </summary>
        private void InstantLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ProvideInstantAccessGrid.Visibility = Visibility.Visible;
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                if (App.IsUser || App.IsSuperAdmin)
                {
                    ConfigureNowGrid.Visibility = Visibility.Visible;
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                LoggedInLabel.Visibility = Visibility.Collapsed;
                LoginLabel.Visibility = Visibility.Visible;
                SignUpNowGrid.Visibility = Visibility.Visible;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                {
                    CollapseTrustedPrompt();
                }

            }
            LoginGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
            {
                HostListView.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                HostListView.Margin = new Thickness(0, 0, 0, 70);
            }
            // End Session applies only when the instant service (type "1" or "3") is running. If
            // the session ID or host key box is blank, it shows End Session and calls
            // instantAccessButton_Click with null arguments to fill them in.
            if (ini.Read("ServiceType", "General Settings").Trim() == "1" || ini.Read("ServiceType", "General Settings").Trim() == "3")
            {
                if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                {
                    // When both boxes already hold text, the buttons keep whatever visibility they
                    // had before.
                    if (!string.IsNullOrEmpty(sessionIDBox.Text.Trim()) && !string.IsNullOrEmpty(sessionHostKeyBox.Text.Trim()))
                    {
                    }
                    else
                    {
                        EndSessionBtn.Visibility = Visibility.Visible;
                        RefreshInstantAccessBtn.Visibility = Visibility.Collapsed;
                        instantAccessButton_Click(null, null);
                    }
                }
                else
                {
                    RefreshInstantAccessBtn.Visibility = Visibility.Visible;
                    EndSessionBtn.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                RefreshInstantAccessBtn.Visibility = Visibility.Visible;
                EndSessionBtn.Visibility = Visibility.Collapsed;
            }
            if (RefreshInstantAccessBtn.Visibility == Visibility.Visible)
            {
                RefreshInstantAccessBtn.Focus();
            }
            else if (EndSessionBtn.Visibility == Visibility.Visible)
            {
                EndSessionBtn.Focus();
            }
        }
        /// <summary>
        /// Same banner logic as InstantLabel_MouseDown, but it shows the remote-access panel, hides
        /// the session-ID suggestion list first, and focuses the session ID box.
        /// </summary>
        private void AccessInstantlabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SessionIDIntellisense.Visibility = Visibility.Collapsed;
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                if (App.IsUser || App.IsSuperAdmin)
                {
                    ConfigureNowGrid.Visibility = Visibility.Visible;
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                LoggedInLabel.Visibility = Visibility.Collapsed;
                LoginLabel.Visibility = Visibility.Visible;
                SignUpNowGrid.Visibility = Visibility.Visible;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
                if (Trustedwindow_Grid.Visibility == Visibility.Visible)
                {
                    CollapseTrustedPrompt();
                }
            }
            AccessRemoteComputerGrid.Visibility = Visibility.Visible;
            LoginGrid.Visibility = Visibility.Collapsed;
            LoggedInGrid.Visibility = Visibility.Collapsed;
            ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
            {
                HostListView.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                HostListView.Margin = new Thickness(0, 0, 0, 70);
            }
            SessionIdBox.Focus();
        }
        /// <summary>
        /// The panel swap runs only when LoggedInGrid is not already visible. If
        /// App.HasPasswordChanged, PasswordChangedGrid is shown and LoggedInGrid stays collapsed,
        /// so a later click runs the swap again. The margin is recomputed on every click.
        /// </summary>
        private void LoggedInLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (LoggedInGrid.Visibility != Visibility.Visible)
            {
                if (!App.HasPasswordChanged)
                {
                    LoggedInGrid.Visibility = Visibility.Visible;
                    PasswordChangedGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LoggedInGrid.Visibility = Visibility.Collapsed;
                    PasswordChangedGrid.Visibility = Visibility.Visible;
                }
                if (App.IsUser || App.IsSuperAdmin)
                {
                    ConfigureNowGrid.Visibility = Visibility.Visible;
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                LoginGrid.Visibility = Visibility.Collapsed;
                ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
                AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
                ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
                PreferenceGrid.Visibility = Visibility.Collapsed;
                FeedbackGrid.Visibility = Visibility.Collapsed;
                // Text that is only whitespace also counts as leftover search text, because the
                // test trims it before clearing.
                if (treeSearchBox.Text.Trim() != "")
                {
                    treeSearchBox.Text = "";
                }
            }
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
            {
                HostListView.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                HostListView.Margin = new Thickness(0, 0, 0, 70);
            }
        }
        private void LoggedInListViewSelect_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void MainScreen_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
        /// <summary>
        /// Resets the window to the default panel for the current login state. Logged in shows
        /// LoggedInGrid, or PasswordChangedGrid after a password change, with the configure-banner
        /// rule used by the other handlers. Logged out shows the login form with the sign-up
        /// banner. All task panels are collapsed.
        /// </summary>
        void GeneralRefreshForXaml()
        {
            if (ini.Read("Login", "DesktopIconClick") == "true")
            {
                LoggedInLabel.Visibility = Visibility.Visible;
                LoginLabel.Visibility = Visibility.Collapsed;
                if (!App.HasPasswordChanged)
                {
                    LoggedInGrid.Visibility = Visibility.Visible;
                    PasswordChangedGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    LoggedInGrid.Visibility = Visibility.Collapsed;
                    PasswordChangedGrid.Visibility = Visibility.Visible;
                }
                LoginGrid.Visibility = Visibility.Collapsed;
                SignUpNowGrid.Visibility = Visibility.Collapsed;
                if (App.IsUser || App.IsSuperAdmin)
                {
                    ConfigureNowGrid.Visibility = Visibility.Visible;
                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") && ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                    {
                        ConfigureNowGrid.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    ConfigureNowGrid.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                LoggedInLabel.Visibility = Visibility.Collapsed;
                LoginLabel.Visibility = Visibility.Visible;
                LoggedInGrid.Visibility = Visibility.Collapsed;
                LoginGrid.Visibility = Visibility.Visible;
                SignUpNowGrid.Visibility = Visibility.Visible;
                ConfigureNowGrid.Visibility = Visibility.Collapsed;
            }
            AccessRemoteComputerGrid.Visibility = Visibility.Collapsed;
            ProvideInstantAccessGrid.Visibility = Visibility.Collapsed;
            ConfigureRemoteAccess.Visibility = Visibility.Collapsed;
            PreferenceGrid.Visibility = Visibility.Collapsed;
            FeedbackGrid.Visibility = Visibility.Collapsed;
            if (SignUpNowGrid.Visibility == Visibility.Collapsed && ConfigureNowGrid.Visibility == Visibility.Collapsed)
            {
                HostListView.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                HostListView.Margin = new Thickness(0, 0, 0, 70);
            }
        }
        /// <summary>
        /// Clears the three feedback form fields before opening the feedback window, so no earlier
        /// name, contact number or message carries over.
        /// </summary>
        private void helpToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            fbUsername.Text = "";
            fbContactNo.Text = "";
            fbMsg.Text = "";
            ShowFeedbackWindow();
        }
    }
}

/*
 * Builds and maintains the viewer's host lists and launches the viewer executable for a chosen
 * host. LoginAndDisplayHostList stores the credentials that RefreshHostList, AutoRefreshHostList
 * and ConnectToHost use later, so it has to run first; otherwise those calls send empty strings.
 * The refresh methods get host JSON from ServerCommunicator and pass it to
 * PopulateAndDisplayHostList or PopulateAndDisplayNewHostList. Those sort hosts into online,
 * in-session and offline lists, put this computer's own entry first, and rebuild the four public
 * viewer lists. PopulateAndDisplayHostList snapshots online and in-session hosts into
 * App.OldHostListData. PopulateAndDisplayNewHostList replays that snapshot and compares against
 * App.LastReadHostList to fill ChangeList with Online, Offline and Removed notices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Web;
using System.Web.Script.Serialization;
using System.Net;
using System.Windows.Forms;
using ObriTo.Common;

namespace ObriTo.RPC_Components
{
    /// <summary>
    /// Keeps the signed-in user's credentials between calls, plus viewer lists that mirror the last
    /// populate call. All list building writes into the caller's ref lists and then copies them
    /// into the public fields, so the fields are current only after a populate method has run.
    /// </summary>
    public class RPCViewer
    {
        /// <summary>
        /// Mirrors CompleteList after a populate call, in the order built there: own online entry,
        /// sorted online hosts, own in-session entry, sorted in-session hosts, then sorted offline
        /// hosts. Items already present are dropped through List.Contains.
        /// </summary>
        public List<HostListData> CompleteListViewer = new List<HostListData>();
        /// <summary>
        /// Mirrors onlineList after a populate call: this computer first, then the other online
        /// hosts sorted by name.
        /// </summary>
        public List<HostListData> OnlineListViewer = new List<HostListData>();
        /// <summary>
        /// Mirrors inSessionList after a populate call: this computer first when it is in session,
        /// then the other in-session hosts sorted by name.
        /// </summary>
        public List<HostListData> InsessionListViewer = new List<HostListData>();
        /// <summary>
        /// Mirrors offlineList after a populate call: offline hosts sorted by name.
        /// </summary>
        public List<HostListData> OfflineListViewer = new List<HostListData>();

        /// <summary>
        /// Settings store shared by ConnectToHost and both populate methods. Every own-computer
        /// test reads ServiceType and ServiceStarted under General Settings through it again for
        /// each host rather than keeping the values in locals.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini"); 
        /// <summary>
        /// Username and password from the last LoginAndDisplayHostList call. Both start empty.
        /// ConnectToHost quotes them into the viewer's command line, RefreshHostList posts them in
        /// the registration form, and both refresh methods hand them to ServerCommunicator.
        /// </summary>
        private String m_userName;
        private String m_password;
        /// <summary>
        /// Passed to the viewer as its fifth argument, "1" or "0". It starts true and changes only
        /// when LoginAndDisplayHostList gets a SUCCESS result; it then takes the value
        /// FetchHostList left in the caller's isNewUser.
        /// </summary>
        private bool m_isNewUser;
        /// <summary>
        /// Receives the noInternet and NoHostForUser flags after each refresh. Only the constructor
        /// that takes a suite sets it. With the parameterless constructor it stays null, and every
        /// flag update in the refresh methods is skipped.
        /// </summary>
        CalvaBexSuit m_suiteHolderObject;
        /// <summary>
        /// Creates a viewer with empty credentials and no suite object, so refreshes made through
        /// it update no suite flags.
        /// </summary>
        public RPCViewer()
        {
            // ServicePointManager.SecurityProtocol applies to the whole process, so this allows
            // TLS 1.0, 1.1 and 1.2 for every later HttpWebRequest, including the registration POST
            // in RefreshHostList. The suite constructor does not set it and keeps whatever value
            // the process already has.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            m_userName = "";
            m_password = "";
            m_isNewUser = true;
        }

        /// <summary>
        /// Same empty-credential start as the parameterless constructor, but it keeps the suite so
        /// refresh results can set its noInternet and NoHostForUser flags.
        /// </summary>
        public RPCViewer(CalvaBexSuit suite)
        {
            m_userName = "";
            m_password = "";
            m_isNewUser = true;
            m_suiteHolderObject = suite;
        }

        /// <summary>
        /// This method starts the application in viewer mode for the specified host description and p2pserveraddress 
        /// </summary>
        public void ConnectToHost(String hostDesc, String hostKey, String p2pServerAddr, bool hasLocalProxy)
        {
            String userId = "";
			userId = ini.Read("Username", "RegSettings");
            String hostName = ini.Read("Host Description", userId);

            /*this line creates the copy of the username,to distinguish properly with username of other
             host after the user has logged in */
            string stringToPass = string.Copy(QuoteArgument(m_userName));

            // The viewer's command line is seven space-separated arguments in a fixed order:
            // username, password, host key, host description, new-user flag, local-proxy flag,
            // peer server address. Each text value goes through QuoteArgument so that spaces or
            // quotes inside it stay within one argument. The two flags are the bare digits 1 or 0.
            stringToPass += " ";
            stringToPass += QuoteArgument(m_password);
            stringToPass += " ";
            stringToPass += QuoteArgument(hostKey);
            stringToPass += " ";
            stringToPass += QuoteArgument(hostDesc);
            stringToPass += " ";
            // m_isNewUser keeps its initial true unless a successful login replaced it, so a
            // viewer started before any successful login gets "1" here.
            if (m_isNewUser)
            {
                stringToPass += "1";
            }
            else
            {
                stringToPass += "0";
            }
            stringToPass += " ";

            /*add hasLocalProxy flag to command line*/
            if (hasLocalProxy)
            {
                // Local-proxy flag, the sixth argument; the viewer tells it from the new-user flag
                // only by position.
                stringToPass += "1";
            }
            else
            {
                stringToPass += "0";
            }
            stringToPass += " ";
            // The peer server address comes last. An empty address adds nothing after the trailing
            // space, because QuoteArgument returns empty input unchanged.
            stringToPass += QuoteArgument(p2pServerAddr);

            try
            {
                // Starts the viewer from App.InstallPath with the built arguments. Any exception
                // in this block, from the start itself or from reading the id and recording it,
                // switches to the impersonation launch in the catch block.
                Process processLocal = Process.Start(new System.Diagnostics.ProcessStartInfo(App.InstallPath + @"RPCCoreViewer.exe", stringToPass));

                /*Adding viewer Process id to dictionary for future access*/
                if (CalvaBexSuit.ViewerProcessIdForHostsDictionary.ContainsKey(hostDesc))
                {
                    // Dictionary.Add throws on an existing key, so an earlier viewer id for the
                    // same description is removed first. After this method the dictionary holds
                    // only the newest id for that description.
                    CalvaBexSuit.ViewerProcessIdForHostsDictionary.Remove(hostDesc);
                }
                // The id is stored under the host description, not the host key, so two hosts with
                // the same description share one slot.
                CalvaBexSuit.ViewerProcessIdForHostsDictionary.Add(hostDesc, processLocal.Id);
            }
            catch (Exception ex)
            {
                try
                {
                    // The first failure is logged before the second launch path is tried, so both
                    // failures appear in the log if the fallback also fails.
                    RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer [" + ex.ToString() + "], so going with Impersonation method  ");
                    // Fallback launch through ImpersonationUtils. It gets the executable name
                    // without App.InstallPath followed by the same argument string, plus the
                    // executable name on its own. The process id it returns is recorded exactly
                    // like Process.Id on the first path.
                    int processId = ObriTo.Common.ImpersonationUtils.LaunchAsCurrentUser(@"RPCCoreViewer.exe " + stringToPass, "RPCCoreViewer.exe");
                    /*Adding viewer Process id to dictionary for future access*/
                    if (CalvaBexSuit.ViewerProcessIdForHostsDictionary.ContainsKey(hostDesc))
                    {
                        CalvaBexSuit.ViewerProcessIdForHostsDictionary.Remove(hostDesc);
                    }
                    CalvaBexSuit.ViewerProcessIdForHostsDictionary.Add(hostDesc, processId);
                    // Logged only after the id is recorded, so this line marks a fallback launch
                    // that completed both steps.
                    RPCSuiteLog.WriteLogFile("RPC:  Viewer Launched in user mode after Impersonation.");
                }
                catch (Exception ex1)
                {
                    // If the fallback also throws, the error is only logged. No id is recorded for
                    // this attempt, and ConnectToHost returns normally whether or not a viewer
                    // started.
                    RPCSuiteLog.WriteLogFile("Exception while launching RPCViewer with Impersonation method  [" + ex1.ToString() + "]");
                }
            }            
        }

        /// <summary>
        /// Quotes a single command line argument so that it is read back as exactly one argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Null, empty, and values with no whitespace and no double quote are returned as they
            // are. Null and empty therefore add no token at all when concatenated. A value such as
            // C:\dir\ with no space passes unquoted, and its backslashes are then read literally.
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new char[] { ' ', '\t', '\n', '\v', '\r', '"' }) < 0)
            {
                return value;
            }

            // Follows the Windows command-line parsing rules (CommandLineToArgvW): backslashes are
            // literal unless they come before a double quote. A run of them is only counted here,
            // and it is written once the next character shows whether it needs doubling.
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Only a double quote changes how the counted backslashes are written; every other
                // character, including spaces, keeps them as counted.
                if (c == '"')
                {
                    // Before a quote, every preceding backslash is doubled and one more is added
                    // to escape the quote itself. For example a"b becomes a\"b. With one backslash
                    // before the quote, 1*2+1 = 3 backslashes are written, then the quote.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Before any other character the counted backslashes are literal and are
                    // written back unchanged.
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                // Resets the run so backslashes already written are not counted again for a later
                // quote.
                backslashes = 0;
            }
            // Trailing backslashes sit just before the closing quote, so they are doubled to keep
            // that quote from being escaped. For example the value my dir\ (it has a space)
            // becomes "my dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            // Full example: he said "hi" becomes "he said \"hi\"", which the viewer's parser reads
            // back as the single argument he said "hi".
            return sb.ToString();
        }

        /// <summary>
        /// Full refresh. It makes sure a viewer access token exists, fetches the host list, and on
        /// success rebuilds the lists through PopulateAndDisplayHostList. It returns false only
        /// when the server rejects the username and password, either at registration or in the host
        /// list status. Every other outcome, including no connection, returns true and is reported
        /// only through the suite flags.
        /// </summary>
        public bool RefreshHostList(String MACID, ref List<HostListData> onlineList, ref List<HostListData> inSessionList, ref List<HostListData> offlineList, ref List<HostListData> CompleteList, ref bool EnabledHost, ref Dictionary<string, string> ChangeList, ref bool bSelfCompterOnline)
        {
            bool result = true;

            // A fresh communicator is created for each call; nothing from it is kept on this
            // object.
            ServerCommunicator comm = new ServerCommunicator();
            if (comm != null)
            {
                string hostListStatus = "";
                string hostList = "";
                string hostDetails = "";
                string accessToken = "";

                // Accounts flagged by App.NewNewAccount skip the token check and registration and
                // go straight to GetHostList in the else branch.
                if (App.NewNewAccount == false)
                {
                    // accessToken receives the token from CheckIfATValid. It is passed into
                    // GetHostList below, either unchanged or replaced by a newly registered token.
                    if (!comm.CheckIfATValid(ref accessToken))
                    {
                        string code = "";
                        // The registration form carries MACID as id, plus the stored username and
                        // password. Each name and value is URL-encoded and joined with = and &.
                        code = HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(MACID) + "&" +
                       HttpUtility.UrlEncode("username") + "=" + HttpUtility.UrlEncode(m_userName) + "&" +
                       HttpUtility.UrlEncode("password") + "=" + HttpUtility.UrlEncode(m_password);

                        //submit to the server
                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://www1.viewer-service.example/cgi-bin/rpc/v1/register_user_client.cgi");
                        // Timeout is in milliseconds, so 12000 gives GetRequestStream and
                        // GetResponse twelve seconds each before they throw.
                        req.Timeout = 12000;   //12 sec timeout
                        req.Method = "POST";
                        // Lets ServerCommunicator apply its proxy settings to this request before
                        // anything is sent.
                        comm.CheckProxy(ref req);
                        // UrlEncode output is plain ASCII, so ASCII encoding keeps the body byte
                        // for byte, and the ContentLength set below matches the bytes written.
                        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(code);
                        req.ContentType = "application/x-www-form-urlencoded";
                        req.ContentLength = bytes.Length;
                        // The user agent is the communicator's AGENT text followed directly by
                        // App.Version, with no separator added here.
                        req.UserAgent = comm.AGENT + App.Version;

                        // The body has to be written and the stream closed before GetResponse.
                        // HttpWebRequest sends exactly ContentLength bytes, set from the same
                        // array.
                        System.IO.Stream os = req.GetRequestStream();
                        os.Write(bytes, 0, bytes.Length);
                        os.Close();
                        // GetResponse throws WebException on a timeout or a non-success HTTP
                        // status, and this method does not catch it.
                        HttpWebResponse webResponse = (HttpWebResponse)req.GetResponse();
                        if ((webResponse == null) || (webResponse.StatusCode != HttpStatusCode.OK))
                        {
                            accessToken = "NO INTERNET";
                        }

                        //get server response
                        string answer = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                        webResponse.Close();
                        string ViewerATKey = string.Empty;
                        // A successful reply starts with "Success:". After each colon one
                        // character is skipped, then the token follows the first colon and the key
                        // follows the next.
                        if (answer.Contains("Success:"))
                        {
                            int index = answer.IndexOf(":");
                            if (index != -1)
                            {
                                // The token is the 255 characters starting two past the first
                                // colon. The reply must therefore hold at least 255 characters
                                // after that point, or Substring throws
                                // ArgumentOutOfRangeException.
                                accessToken = answer.Substring(index + 2, 255);
                                // A separate IniFile on the same file stores the token as ViewerAT
                                // in the AT section; the ini field is not used for this write.
                                IniFile ini = new IniFile("RPCSettings.ini");
                                ini.Write("ViewerAT", accessToken, "AT");
                                // Searches for the next colon after the first. The key is
                                // everything from two characters past it to the end of the reply,
                                // saved under the username's own entry in the AT section.
                                int start1 = answer.IndexOf(":", index + 1);
                                if (start1 != -1)
                                {
                                    ViewerATKey = answer.Substring(start1 + 2);
                                    ini.Write(m_userName, ViewerATKey, "AT");
                                }
                            }
                        }
                        else
                        {

                            // This is the only authentication failure that also sets EnabledHost.
                            // Any other non-success reply continues to GetHostList with accessToken
                            // set to "AUTHENTICATION FAILED".
                            if (answer.Contains("Invalid combination of username and/or password"))
                            {
                                EnabledHost = true;
                                accessToken = "AUTHENTICATION FAILED";
                                result = false;
                                // Returns false before GetHostList is called, leaving the suite
                                // flags and all lists untouched.
                                return result;
                            }
                            accessToken = "AUTHENTICATION FAILED"; ;
                        }
                    }

                    // GetHostList sets hostListStatus to a status or error text, hostList
                    // to the JSON listing hosts, and hostDetails to the second JSON.
                    // PopulateAndDisplayHostList reads that second JSON as newHostList.
                    comm.GetHostList(accessToken, m_userName, m_password, ref hostListStatus, ref hostList, ref hostDetails);

                    // Checked first because this text also contains "Error" and would pass the
                    // broader test below. Without this order, an empty-account reply would be sent
                    // to PopulateAndDisplayHostList instead of setting NoHostForUser.
                    if (hostListStatus.Contains("Error: No hosts found for user"))
                    {
                        if (m_suiteHolderObject != null)
                        {
                            m_suiteHolderObject.noInternet = false;
                            m_suiteHolderObject.NoHostForUser = true;
                        }
                    }
                    else if (hostListStatus.Contains("Invalid combination of username and/or password"))
                    {
                        accessToken = "AUTHENTICATION FAILED";
                        // Rejected credentials in the host list reply end the refresh with false;
                        // neither the lists nor the suite flags change.
                        result = false;
                        return result;
                    }
                    else if (hostListStatus != "NO INTERNET" && hostListStatus != "AUTHENTICATION FAILED" && hostListStatus.Contains("Invalid Email address or Password") == false && hostListStatus.Contains("Invalid combination of username and/or password") == false)
                    {
                        // Any status other than the exact texts NO INTERNET and AUTHENTICATION
                        // FAILED and the two invalid-credential messages counts as success here
                        // and is parsed. The new-account branch below requires the exact text
                        // SUCCESS instead.
                        PopulateAndDisplayHostList(hostList, ref onlineList, ref inSessionList, ref offlineList, ref CompleteList, hostDetails, ref EnabledHost, ref ChangeList, ref bSelfCompterOnline);
                        if (m_suiteHolderObject != null)
                        {
                            m_suiteHolderObject.noInternet = false;
                            m_suiteHolderObject.NoHostForUser = false;
                        }
                    }
                    else
                    {
                        // The statuses left here (NO INTERNET, AUTHENTICATION FAILED or an invalid
                        // email/password message) all mark the suite as having no connection. Only
                        // those containing Error are logged.
                        if (hostListStatus.Contains("Error"))
                        {
                            RPCSuiteLog.WriteLogFile("SERVER OUTPUT: ERROR");
                        }
                        if (m_suiteHolderObject != null)
                        {
                            m_suiteHolderObject.noInternet = true;
                            m_suiteHolderObject.NoHostForUser = false;
                        }
                    }
                }
                else
                {
                    // Same fetch, without the token check. accessToken is still empty here.
                    comm.GetHostList(accessToken, m_userName, m_password, ref hostListStatus, ref hostList, ref hostDetails);

                    // Same no-hosts handling as the token branch: the suite shows no hosts and
                    // keeps noInternet false.
                    if (hostListStatus.Contains("Error: No hosts found for user"))
                    {
                        if (m_suiteHolderObject != null)
                        {
                            m_suiteHolderObject.noInternet = false;
                            m_suiteHolderObject.NoHostForUser = true;
                        }
                    }
                    else if (string.Equals(hostListStatus, "SUCCESS"))
                    {
                        // Only the exact status SUCCESS is parsed on this branch; anything else
                        // falls through to the error handling below.
                        PopulateAndDisplayHostList(hostList, ref onlineList, ref inSessionList, ref offlineList, ref CompleteList, hostDetails, ref EnabledHost, ref ChangeList, ref bSelfCompterOnline);
                        if (m_suiteHolderObject != null)
                        {
                            m_suiteHolderObject.noInternet = false;
                            m_suiteHolderObject.NoHostForUser = false;
                        }
                    }
                    else
                    {
                        // Statuses without Error are logged with their full text here, unlike the
                        // token branch, which logs nothing for them.
                        if (hostListStatus.Contains("Error"))
                        {
                            RPCSuiteLog.WriteLogFile("SERVER OUTPUT: ERROR");
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Refresh error: " + hostListStatus);
                        }

                        if (m_suiteHolderObject != null)
                        {
                            m_suiteHolderObject.noInternet = true;
                            m_suiteHolderObject.NoHostForUser = false;
                        }
                    }
                }
            }

            // Still true unless one of the credential rejections returned early.
            return result;
        }

        /// <summary>
        /// Lighter periodic refresh. It calls GetNewHostList and, on SUCCESS, runs
        /// PopulateAndDisplayNewHostList, which also reports per-host changes through ChangeList.
        /// It always returns true. Outcomes reach the caller only through the ref arguments and the
        /// suite flags.
        /// </summary>
        public bool AutoRefreshHostList(String MACID, ref List<HostListData> onlineList, ref List<HostListData> inSessionList, ref List<HostListData> offlineList, ref List<HostListData> CompleteList, ref bool EnabledHost, ref Dictionary<string, string> ChangeList, ref bool bSelfCompterOnline)
        {
            bool result = true;

            ServerCommunicator comm = new ServerCommunicator();
            if (comm != null)
            {
                string hostListStatus = "";
                string hostList = "";
                string hostDetails = "";
                string accessToken = "";

                // The token passed is always empty on this path; only the stored credentials
                // accompany it.
                comm.GetNewHostList(accessToken, m_userName, m_password, ref hostListStatus, ref hostList, ref hostDetails);

                // When the account now has no hosts, every host in the previous list,
                // App.LastReadHostList, is reported as Removed.
                if (hostListStatus.Contains("Error: No hosts found for user"))
                {
                    if (m_suiteHolderObject != null)
                    {
                        m_suiteHolderObject.noInternet = false;
                        m_suiteHolderObject.NoHostForUser = true;
                    }

                    /*Digging out hostname of the host[]s after deserialize*/
                    JavaScriptSerializer serialize2 = new JavaScriptSerializer();
                    // MaxJsonLength is raised to int.MaxValue so a long previous list does not
                    // exceed the serializer's default length limit.
                    serialize2.MaxJsonLength = int.MaxValue;
                    ICollection dictionary2 = serialize2.DeserializeObject(App.LastReadHostList) as ICollection;
                    object JSONentitity2 = new object();
                    if (dictionary2 != null)
                    {
                        // Finds the host_details array by a case-insensitive key match and stops
                        // at the first match.
                        foreach (KeyValuePair<string, object> hostEntity in dictionary2)
                        {
                            if (hostEntity.Key.ToLower() == "host_details")
                            {
                                JSONentitity2 = hostEntity.Value;
                                break;
                            }
                        }
                    }

                    if (dictionary2 != null)
                    {
                        foreach (var host in JSONentitity2 as object[])
                        {
                            object machineName = new object();
                            ((Dictionary<string, object>)host).TryGetValue("host_name", out machineName);

                            // Names are trimmed before use as keys. Dictionary.Add throws
                            // ArgumentException if ChangeList already holds a name, and nothing in
                            // this method catches it, so ChangeList must not already contain these
                            // hosts.
                            ChangeList.Add(machineName.ToString().Trim(), "Removed");
                        }
                    }
                }
                else if (hostListStatus == "Error: removed host")
                {
                    // Only this exact status clears EnabledHost. The lists, ChangeList and suite
                    // flags are left as they are.
                    EnabledHost = false;
                }
                else if (string.Equals(hostListStatus, "SUCCESS"))
                {
                    // hostList is passed but ignored by the callee. Only hostDetails,
                    // the newHostList argument, is parsed.
                    PopulateAndDisplayNewHostList(hostList, ref onlineList, ref inSessionList, ref offlineList, ref CompleteList, hostDetails, ref EnabledHost, ref ChangeList, ref bSelfCompterOnline);
                    if (m_suiteHolderObject != null)
                    {
                        m_suiteHolderObject.noInternet = false;
                        m_suiteHolderObject.NoHostForUser = false;
                    }
                }
                else
                {
                    // Any other status is shown as no connection. Error statuses log a fixed line,
                    // others their full text.
                    if (hostListStatus.Contains("Error"))
                    {
                        RPCSuiteLog.WriteLogFile("SERVER OUTPUT: ERROR");
                    }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("Refresh error: " + hostListStatus);
                    }

                    if (m_suiteHolderObject != null)
                    {
                        m_suiteHolderObject.noInternet = true;
                        m_suiteHolderObject.NoHostForUser = false;
                    }
                }
            }
            // Always true on this path.
            return result;
        }

        /// <summary>
        /// Stores the credentials, runs FetchHostList and turns its result text into a code: -1 no
        /// internet, 1 success, -5 OLD USER, -2 OLD, -3 no hosts, -4 authentication failed, -7
        /// CLOSE_2FA_WIN, -6 DISPLAY_TRUSTED_DEVICE_INFO. The tests are substring checks in that
        /// order, so the first match wins. A result that matches none also returns 1.
        /// </summary>
        public Int32 LoginAndDisplayHostList(String MacID, String username, String password, ref List<HostListData> onlineList, ref List<HostListData> inSessionList, ref List<HostListData> offlineList, ref bool isNewUser, ref String currentHostList, String Proxy_Uname, String Proxy_Upassword, bool b2FAEnable)
        {
            // Credentials are stored before the fetch, whatever its outcome, so even a failed
            // login replaces the ones ConnectToHost and the refresh methods use.
            m_userName = username;
            m_password = password;

            ServerCommunicator comm = new ServerCommunicator();
            string result = "", tempHostCount = string.Empty, username2FA = string.Empty;
            // isNewUser is passed by ref straight from the caller, so whatever FetchHostList
            // writes there reaches the caller on every outcome, not only on success.
            comm.FetchHostList(MacID, m_userName, m_password, ref result, ref isNewUser, ref tempHostCount, ref username2FA, Proxy_Uname, Proxy_Upassword, b2FAEnable);

            // NO INTERNET is tested first, so a result containing it returns -1 even if it also
            // contains SUCCESS.
            if (result.Contains("NO INTERNET"))
            {
                return -1;
            }
            else if (result.Contains("SUCCESS"))
            {
                // Only a successful login copies isNewUser into m_isNewUser for the viewer command
                // line.
                m_isNewUser = isNewUser;
                return 1;
            }
            else if (result.Contains("OLD USER"))
            {
                return -5;
            }
            else if (result.Contains("OLD"))
            {
                // Reached only when the text has OLD but not OLD USER, since OLD USER is tested
                // just above and also contains OLD.
                return -2;
            }
            else if (result.Contains("No hosts found for user"))
            {
                string.Format("No Hosts are configured, for the user: {0}", m_userName);
                return -3;
            }
            else if (result.Contains("AUTHENTICATION FAILED"))
            {
                // AUTHENTICATION FAILED is tested after the no-hosts text, so a result holding
                // both returns -3.
                return -4;
            }
            else if (result.Contains("CLOSE_2FA_WIN"))
            {
                return -7;
            }
            else if (result.Contains("DISPLAY_TRUSTED_DEVICE_INFO"))
            {
                // DISPLAY_TRUSTED_DEVICE_INFO is tested after CLOSE_2FA_WIN, so a result holding
                // both returns -7.
                return -6;
            }

            // Unrecognised result text is treated as success, but m_isNewUser is left unchanged on
            // this path.
            return 1;
        }

        private void InitHostList(List<HostListData> onlineList, List<HostListData> inSessionList, List<HostListData> offlineList)
        {
        }


        /// <summary>
        /// Appends to destTreeView a copy of each root node of srcTreeView, with its text and both
        /// image indexes. destTreeView is not cleared first, so repeated calls add the roots again.
        /// </summary>
        public void CopyTreeNodes(System.Windows.Forms.TreeView srcTreeView, System.Windows.Forms.TreeView destTreeView)
        {
            foreach (TreeNode thisNode in srcTreeView.Nodes)
            {
                TreeNode copyNode = new TreeNode(thisNode.Text, thisNode.ImageIndex, thisNode.SelectedImageIndex);
                CopyChildren(copyNode, thisNode);
                // The children are filled in before the copy is attached to the destination tree.
                destTreeView.Nodes.Add(copyNode);
            }
        }

        /// <summary>
        /// Adds to parent one new node for each direct child of original, copying the text, image
        /// index and selected image index. Children of those children are not copied, so a copy
        /// made through CopyTreeNodes is at most two levels deep.
        /// </summary>
        public void CopyChildren(TreeNode parent, TreeNode original)
        {
            foreach (TreeNode thisNode in original.Nodes)
            {
                TreeNode copyNode = new TreeNode(thisNode.Text, thisNode.ImageIndex, thisNode.SelectedImageIndex);
                parent.Nodes.Add(copyNode);
            }
        }

        /// <summary>
        /// Produces decPwd by Base64-decoding encPwd and reading the bytes as UTF-8; the matching
        /// encoding step is UTF-8 bytes, then Base64.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            // Invalid Base64 makes Convert.FromBase64String throw FormatException before decPwd is
            // assigned, so the caller's value stays as it was.
            byte[] b = Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// Parses a string containing date and time info
        /// and returns a formatted string containing Year Month day hour minute second in yyyyMMddHHmmss format.
        /// </summary>
        /// <param name="dateTimeString">String containing datetime info in format yyyy-MM-dd HH:mm:ss</param>
        /// <returns>Returns formatted DateTime String - Format: "yyyyMMddHHmmss"; or 00000000000000 in case of errors</returns>
        private string GetFormattedDateTime(string dateTimeString)
        {
            string result = string.Empty;
            
            // Whitespace-only input is treated like empty. dateTimeString is trimmed before this
            // check, so it must not be null.
            if (!string.IsNullOrEmpty(dateTimeString.Trim()))
            {
                try
                {
                    // ParseExact with the invariant culture accepts only this exact pattern with a
                    // 24-hour clock. For example, a missing seconds field or a T separator makes
                    // it throw, and the catch returns the zero string.
                    DateTime DT = DateTime.ParseExact(dateTimeString.Trim(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    // Same fields with the separators dropped: the 19-character input becomes 14
                    // digits in the same order, so the results sort as text in time order.
                    result = String.Format("{0:yyyyMMddHHmmss}", DT);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception parsing date and time for " + dateTimeString + " : Error: " + ex.Message);
                    // Parse failures are logged with the raw input and mapped to fourteen zeros,
                    // the same value used for empty input, so callers cannot tell the two apart.
                    result = "00000000000000";
                }
            }
            else
            {
                result = "00000000000000";
            }
            return result;
        }

        /// <summary>
        /// Rebuilds every list from the full host list. When App.NewNewAccount is false,
        /// finalHostList is read for its hosts array (status, host_description, os). newHostList is
        /// read for its host_details array, which carries the fuller fields. The caller's ref lists
        /// are only appended to, never cleared, so they should arrive empty. Own-computer entries
        /// go straight into onlineList or inSessionList; other hosts are collected in local lists,
        /// sorted by name and appended at the end.
        /// </summary>
        public void PopulateAndDisplayHostList(String finalHostList, ref List<HostListData> onlineList, ref List<HostListData> inSessionList, ref List<HostListData> offlineList, ref List<HostListData> CompleteList, String newHostList, ref bool EnableFound, ref Dictionary<string, string> ChangeList, ref bool bSelfCompterOnline)
        {
            // The snapshot of online and in-session hosts is rebuilt from scratch on each full
            // populate, and PopulateAndDisplayNewHostList replays it on later auto refreshes. On
            // the new-account branch nothing refills it, so it stays empty.
            App.OldHostListData.Clear();
            App.OldHostMachineTypeData.Clear();
            // OnlineHostList and InSessionHostList hold the badged copies for CompleteList. The
            // "…1" lists hold the plain copies appended to onlineList and inSessionList.
            List<HostListData> OnlineHostList = new List<HostListData>();
            List<HostListData> InSessionHostList = new List<HostListData>();
            List<HostListData> OnlineHostList1 = new List<HostListData>();
            List<HostListData> InSessionHostList1 = new List<HostListData>();
            // Offline hosts get a single copy, which ends up in both offlineList and CompleteList.
            List<HostListData> OfflineHostList = new List<HostListData>();

            // The own-computer test compares three ini values after trimming: Username under
            // RegSettings must equal Username under DesktopIconClick, and Host Description under
            // RegSettings must equal the host's name.
            String userId = "";
			userId = ini.Read("Username", "RegSettings");
            String hostName = ini.Read("Host Description", "RegSettings");

            String hostNameNow = ini.Read("Username", "DesktopIconClick");

            int num_online_hosts = 0, num_offline_hosts = 0, num_insession_hosts = 0;
            Dictionary<string, string> outData = new Dictionary<string, string>();
            // Maps host names to remembered host keys. An entry's HostKey is filled from it only
            // when RememberKey under Advanced Settings is "1".
            ObriTo.Common.CommonUtilityFunctions.ReadHostDescriptionsXML(out outData);

            // Existing accounts merge two sources, the hosts array first and then host_details.
            // New accounts read host_details only.
            if (App.NewNewAccount == false)
            {
                //Parse the JSON
                JavaScriptSerializer serialize = new JavaScriptSerializer();
                serialize.MaxJsonLength = int.MaxValue;
                // This parse is not inside a try, so a parse error propagates to the caller. If
                // the result is not a collection, no hosts are read from it.
                ICollection dictionary = serialize.DeserializeObject(finalHostList) as ICollection;

                object HostDictionaryEntity = new object();
                int HostCount = 0;

                if (dictionary != null)
                {
                    foreach (KeyValuePair<string, object> hostEntity in dictionary)
                    {
                        // Case-insensitive key match. If no hosts key exists, HostCount stays 0
                        // and the loop below does nothing.
                        if (hostEntity.Key.ToLower() == "hosts")
                        {
                            HostDictionaryEntity = hostEntity.Value;
                            // The hosts value must be a JSON array; its Length gives the loop
                            // count.
                            HostCount = ((object[])hostEntity.Value).Length;
                            break;
                        }
                    }
                }
                else
                {
                    HostCount = 0;
                }

                for (int i = 0; i < HostCount; i++)
                {
                    try
                    {
                        int sysImage = 0;
                        // Entries that are not JSON objects give null here. The next call then
                        // throws NullReferenceException, which the catch below logs as a skipped
                        // entry.
                        Dictionary<string, object> currObj = ((object[])HostDictionaryEntity)[i] as Dictionary<string, object>;
                        object Status = new object();
                        object HostDescription = new object();
                        object OperatingSys = new object();

                        string strStatus = string.Empty;
                        string strDescription = string.Empty;
                        string strOS = string.Empty;

                        // status and host_description are required. A missing key leaves the value
                        // null, ToString throws, and the entry is skipped. os is optional.
                        currObj.TryGetValue("status", out Status);
                        currObj.TryGetValue("host_description", out HostDescription);
                        currObj.TryGetValue("os", out OperatingSys);

                        strStatus = Status.ToString();
                        strDescription = HostDescription.ToString();

                        if (OperatingSys != null)
                            strOS = OperatingSys.ToString();

                        // Any os text containing mac, in any case, selects the Mac icon. MachineOS
                        // is then stored as sysImage + 1, which is 2 for these hosts and 1 for the
                        // rest.
                        if (strOS.ToLower().Contains("mac"))
                            sysImage = 1;

                        // Exact, case-sensitive match on Online; the in-session test below trims
                        // and ignores case. Any other status is ignored on this pass, so offline
                        // hosts come only from host_details.
                        if (strStatus.Equals("Online"))
                        {
                            // Skips the entry when it is this computer: local service type 2 or 3
                            // and started, same user, same description. Its own entry comes from
                            // host_details instead, so it is neither listed nor snapshotted here.
                            if (!((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                    && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strDescription.Trim()))
                            {
                                // Records the host as online (1) and stores its icon type plus
                                // one. A description already in the snapshot makes Add throw,
                                // which abandons the rest of this entry through the catch.
                                App.OldHostListData.Add(strDescription, 1);
                                App.OldHostMachineTypeData.Add(strDescription, sysImage + 1);
                                HostListData OnlineHost = new HostListData();
                                OnlineHost.MachineIcon = GetMachineIcon(sysImage, 1);
                                OnlineHost.GridBgColour = "#FFFFFF";
                                OnlineHost.MachineName = strDescription;
                                OnlineHost.IsOnline = true;
                                // The remembered key is looked up only when RememberKey is "1" and
                                // the descriptions map is not empty. A missing or empty key leaves
                                // HostKey unset.
                                if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                {
                                    string remPwd = string.Empty;
                                    if (outData.Count > 0)
                                    {
                                        outData.TryGetValue(strDescription, out remPwd);
                                        if (!string.IsNullOrEmpty(remPwd))
                                        {
                                            OnlineHost.HostKey = remPwd;
                                        }
                                    }
                                }
                                OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                OnlineHost.MachineStatus = 1;
                                OnlineHost.MachineOS = sysImage + 1;

                                // Each local list keeps the first entry added under a name. This
                                // pass runs before host_details, so a host present in both keeps
                                // this shorter entry in these lists and the host_details entry is
                                // dropped.
                                if (!OnlineHostList1.Any(a => a.MachineName == OnlineHost.MachineName))
                                {
                                    OnlineHostList1.Add(OnlineHost);
                                }

                                HostListData OnlineHost2 = new HostListData();
                                OnlineHost2.MachineIcon = GetMachineIcon(sysImage, 1);
                                OnlineHost2.GridBgColour = "#FFFFFF";
                                OnlineHost2.MachineName = strDescription;
                                OnlineHost2.IsOnline = true;
                                if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                {
                                    string remPwd = string.Empty;
                                    if (outData.Count > 0)
                                    {
                                        outData.TryGetValue(strDescription, out remPwd);
                                        if (!string.IsNullOrEmpty(remPwd))
                                        {
                                            OnlineHost2.HostKey = remPwd;
                                        }
                                    }
                                }
                                OnlineHost2.ArrowIcon = "/Resources/downarrow.png";
                                OnlineHost2.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                OnlineHost2.MachineStatus = 1;
                                OnlineHost2.MachineOS = sysImage + 1;
                                OnlineHost2.ShowState = System.Windows.Visibility.Visible;
                                OnlineHost2.StateColour = "#35ac19";
                                OnlineHost2.DisplayState = "Online";
                                if (!OnlineHostList.Any(a => a.MachineName == OnlineHost2.MachineName))
                                {
                                    OnlineHostList.Add(OnlineHost2);
                                }

                                num_online_hosts++;
                            }
                        }
                        else if (string.Compare(strStatus.Trim(), "In Session", true) == 0)
                        {
                            // Same own-computer skip as for online hosts.
                            if (!((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                    && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strDescription.Trim()))
                            {
                                // Snapshot value 2 marks a host in session; the replay in
                                // PopulateAndDisplayNewHostList builds in-session entries from it.
                                App.OldHostListData.Add(strDescription, 2);
                                App.OldHostMachineTypeData.Add(strDescription, sysImage + 1);

                                HostListData InsessionHost = new HostListData();
                                InsessionHost.MachineIcon = GetMachineIcon(sysImage, 2);
                                InsessionHost.GridBgColour = "#FFFFFF";
                                InsessionHost.MachineName = strDescription;
                                InsessionHost.IsOnline = false;
                                InsessionHost.EndSessionIcon = "/Resources/endsession.png";
                                InsessionHost.ArrowToolTip = "";
                                // The end-session control stays hidden for entries from this pass.
                                // Entries from host_details ask CheckForEndSession instead.
                                InsessionHost.ShowEndSession = System.Windows.Visibility.Collapsed;
                                InsessionHost.MachineStatus = 2;
                                InsessionHost.MachineOS = sysImage + 1;

                                if (!InSessionHostList1.Any(a => a.MachineName == InsessionHost.MachineName))
                                {
                                    InSessionHostList1.Add(InsessionHost);
                                }

                                HostListData InsessionHost2 = new HostListData();
                                InsessionHost2.MachineIcon = GetMachineIcon(sysImage, 2);
                                InsessionHost2.GridBgColour = "#FFFFFF";
                                InsessionHost2.MachineName = strDescription;
                                InsessionHost2.IsOnline = false;
                                InsessionHost2.EndSessionIcon = "/Resources/endsession.png";
                                InsessionHost2.ArrowToolTip = "";
                                InsessionHost2.ShowEndSession = System.Windows.Visibility.Collapsed;
                                InsessionHost2.MachineStatus = 2;
                                InsessionHost2.MachineOS = sysImage + 1;
                                InsessionHost2.ShowState = System.Windows.Visibility.Visible;
                                InsessionHost2.StateColour = "#3b90c8";
                                InsessionHost2.DisplayState = "In Session";
                                if (!InSessionHostList.Any(a => a.MachineName == InsessionHost2.MachineName))
                                {
                                    InSessionHostList.Add(InsessionHost2);
                                }
                                // Set after the Add; this still affects the listed item because
                                // the list holds the same object. If the name was a duplicate, the
                                // change lands on an object that is not listed.
                                InsessionHost2.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                num_insession_hosts++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing entry is skipped and logged; entries before and after it are
                        // still processed.
                        RPCSuiteLog.WriteLogFile("Host entry skipped: " + ex.Message);
                    }
                }

                // host_details is parsed even when the hosts pass found nothing. An empty
                // newHostList leaves only the entries from the hosts pass.
                if (!string.IsNullOrEmpty(newHostList))
                {
                    try
                    {
                        JavaScriptSerializer serialize1 = new JavaScriptSerializer();
                        serialize1.MaxJsonLength = int.MaxValue;
                        // Malformed JSON makes JavaScriptSerializer throw ArgumentException. The
                        // catch at the end of this block handles it and rewrites the cached host
                        // list file.
                        ICollection dictionary1 = serialize1.DeserializeObject(newHostList) as ICollection;
                        object JSONentitity1 = new object();
                        int count1 = 0;
                        foreach (KeyValuePair<string, object> hostEntity1 in dictionary1)
                        {
                            if (hostEntity1.Key.ToLower() == "host_details")
                            {
                                JSONentitity1 = hostEntity1.Value;
                                // A missing host_details key leaves count1 at 0, and the loop is
                                // skipped.
                                count1 = ((object[])hostEntity1.Value).Length;
                                break;
                            }
                        }

                        if (JSONentitity1 != null && count1 > 0)
                        {
                            for (int i = 0; i < count1; i++)
                            {
                                int sysImage = 0;
                                try
                                {
                                    Dictionary<string, object> currObj = ((object[])JSONentitity1)[i] as Dictionary<string, object>;
                                    object HostName = new object();
                                    string strHost = string.Empty;
                                    // host_name, username, host_os_version, version, machine_id,
                                    // host_os, host_status and wol are read without checking
                                    // TryGetValue, so each must be present and non-null; otherwise
                                    // ToString throws and the entry is skipped. host_ip, block,
                                    // proxy, both session times and flag1 are optional and default
                                    // to empty.
                                    currObj.TryGetValue("host_name", out HostName);
                                    strHost = HostName.ToString();

                                    object Username = new object();
                                    string strUsername = string.Empty;
                                    currObj.TryGetValue("username", out Username);
                                    strUsername = Username.ToString();

                                    object HostOS = new object();
                                    string strHostOSName = string.Empty;
                                    currObj.TryGetValue("host_os_version", out HostOS);
                                    strHostOSName = HostOS.ToString();

                                    object Version = new object();
                                    string strHostVersion = string.Empty;
                                    int intHostVersion = 0;
                                    currObj.TryGetValue("version", out Version);
                                    strHostVersion = Version.ToString();
                                    try
                                    {
                                        // Dots are removed and the rest is read as one integer, so
                                        // parts 7, 2 and 5 give 725. A value that does not convert
                                        // leaves intHostVersion at 0, which makes
                                        // CheckForSoundSupport, CheckForRenameSupport and
                                        // CheckForEndSession all report no support.
                                        intHostVersion = Convert.ToInt32(strHostVersion.Replace(".", ""));
                                    }
                                    catch (Exception exv)
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldnot convert version: " + exv.Message);
                                    }
                                    
                                    object MachineID = new object();
                                    string strMachineID = string.Empty;
                                    currObj.TryGetValue("machine_id", out MachineID);
                                    strMachineID = MachineID.ToString();

                                    object HostOSType = new object();
                                    string strHostOSType = string.Empty;
                                    // hostOSType defaults to 1 for any host_os other than "2", "3"
                                    // or "4". Only "2" switches sysImage to the Mac icon.
                                    int hostOSType = 1;
                                    currObj.TryGetValue("host_os", out HostOSType);
                                    strHostOSType = HostOSType.ToString();
                                    if (strHostOSType.Trim().Equals("2"))
                                    {
                                        hostOSType = 2;
                                        sysImage = 1;
                                    }
                                    else if (strHostOSType.Trim().Equals("3"))
                                    {
                                        hostOSType = 3;
                                    }
                                    else if (strHostOSType.Trim().Equals("4"))
                                    {
                                        hostOSType = 4;
                                    }

                                    object HostStatus = new object();
                                    string strHostStatus = string.Empty;
                                    currObj.TryGetValue("host_status", out HostStatus);
                                    strHostStatus = HostStatus.ToString();

                                    object wol = new object();
                                    string strWOL = string.Empty;
                                    currObj.TryGetValue("wol", out wol);
                                    // A non-blank wol value later makes an offline entry show the
                                    // WOL option, carrying this string.
                                    strWOL = wol.ToString();

                                    object hostIPAddress = new object();
                                    string strHostIPAddress = string.Empty;
                                    if (currObj.TryGetValue("host_ip", out hostIPAddress))
                                    {
                                        strHostIPAddress = hostIPAddress.ToString();
                                    }

                                    object block = new object();
                                    string strBlock = string.Empty;
                                    if (currObj.TryGetValue("block", out block))
                                    {
                                        strBlock = block.ToString();
                                    }

                                    object hostProxy = new object();
                                    string strHostProxy = string.Empty;
                                    if (currObj.TryGetValue("proxy", out hostProxy))
                                    {
                                        strHostProxy = hostProxy.ToString();
                                    }

                                    object sessionStartTime = new object();
                                    string strStartTime = string.Empty;
                                    if (currObj.TryGetValue("viewer_last_session_time", out sessionStartTime))
                                    {
                                        strStartTime = sessionStartTime.ToString();
                                    }

                                    object sessionEndTime = new object();
                                    string strEndTime = string.Empty;
                                    if (currObj.TryGetValue("viewer_session_close_time", out sessionEndTime))
                                    {
                                        strEndTime = sessionEndTime.ToString();
                                    }

                                    // flag1 sets AllowPasswordChange and decides whether the key
                                    // button is shown; only the exact text "1" shows it.
                                    object allowPasswordChange = new object();
                                    string flag1 = string.Empty;
                                    if (currObj.TryGetValue("flag1", out allowPasswordChange))
                                    {
                                        flag1 = allowPasswordChange.ToString();
                                    }

                                    // host_status "1" is online, "2" in session and "0" offline,
                                    // compared after trimming. Any other value adds nothing to the
                                    // lists.
                                    if (strHostStatus.Trim().Equals("1"))
                                    {
                                        // This computer is recognised as a host when the local
                                        // service runs (ServiceType 2 or 3, ServiceStarted "1"),
                                        // the same user is signed in, and the host name equals the
                                        // machine's registered description. Such an entry goes
                                        // straight into onlineList ahead of the sorted list, so
                                        // it appears first.
                                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                            && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            // This method only ever sets EnableFound to true, so
                                            // the caller's initial value survives when the own
                                            // computer is not found.
                                            EnableFound = true;

                                            HostListData OnlineHost = new HostListData();
                                            OnlineHost.MachineIcon = this.GetMachineIcon(sysImage, 1);
                                            OnlineHost.GridBgColour = "#FFFFFF";
                                            // The own entry uses a taller row, GridHeight 80, and
                                            // SelfComputer Visible; its ConnectionStatus text is
                                            // set but kept collapsed.
                                            OnlineHost.ConnectionStatus = "You’re on this computer!";
                                            OnlineHost.ConnectionStatusColor = "#145f8e";
                                            OnlineHost.GridHeight = 80;
                                            OnlineHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                            OnlineHost.SelfComputer = System.Windows.Visibility.Visible;
                                            // Capability flags come from the numeric version and
                                            // the OS type; CheckForSoundSupport and
                                            // CheckForRenameSupport hold the thresholds.
                                            OnlineHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            OnlineHost.HostVersion = strHostVersion;
                                            OnlineHost.UserTopic = strUsername;
                                            OnlineHost.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                            OnlineHost.MachineName = strHost;
                                            OnlineHost.HostOSDetail = strHostOSName;
                                            OnlineHost.IsOnline = true;
                                            OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                            OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            OnlineHost.MachineStatus = 1;
                                            OnlineHost.AllowPasswordChange = flag1;
                                            // The own computer uses ShowSelfKeyButton and other
                                            // hosts use ShowKeyButton; flag1 drives both.
                                            if (flag1 == "1")
                                            {
                                                OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Collapsed;
                                            }
                                            OnlineHost.ShowState = System.Windows.Visibility.Collapsed;
                                            OnlineHost.StateColour = "#35ac19";
                                            OnlineHost.DisplayState = "Online";
                                            OnlineHost.MachineID = strMachineID;
                                            OnlineHost.MachineOS = hostOSType;
                                            OnlineHost.HostIPAddress = strHostIPAddress;
                                            OnlineHost.BlockMessage = strBlock;
                                            OnlineHost.HostProxyAddress = strHostProxy;
                                            // Both session times are formatted to fourteen digits;
                                            // absent times become all zeros.
                                            OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            OnlineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                            // The own entry goes straight into onlineList, ahead
                                            // of the sorted hosts appended at the end. No
                                            // remembered HostKey is set on it.
                                            if (!onlineList.Any(a => a.MachineName == OnlineHost.MachineName))
                                            {
                                                onlineList.Add(OnlineHost);
                                            }

                                            num_online_hosts++;
                                            // bSelfCompterOnline becomes true only in the
                                            // own-online branches. The own in-session entry sets
                                            // it false, and an offline own entry leaves it
                                            // unchanged.
                                            bSelfCompterOnline = true;
                                        }
                                        else
                                        {
                                            // Two separate objects with mostly the same fields:
                                            // this one goes into onlineList without a state
                                            // badge. OnlineHost2 below carries
                                            // ShowState/DisplayState and goes into CompleteList.
                                            // Editing one copy does not change the other.
                                            HostListData OnlineHost = new HostListData();
                                            OnlineHost.MachineIcon = this.GetMachineIcon(sysImage, 1);
                                            OnlineHost.GridBgColour = "#FFFFFF";
                                            OnlineHost.MachineName = strHost;
                                            OnlineHost.IsOnline = true;
                                            OnlineHost.HostOSDetail = strHostOSName;
                                            // Remembered key lookup by host_name, under the same
                                            // rule as in the hosts pass.
                                            if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                            {
                                                string remPwd = string.Empty;
                                                if (outData.Count > 0)
                                                {
                                                    outData.TryGetValue(strHost, out remPwd);
                                                    if (!string.IsNullOrEmpty(remPwd))
                                                    {
                                                        OnlineHost.HostKey = remPwd;
                                                    }
                                                }
                                            }
                                            OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                            OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            OnlineHost.MachineStatus = 1;
                                            OnlineHost.AllowPasswordChange = flag1;
                                            if (flag1 == "1")
                                            {
                                                OnlineHost.ShowKeyButton = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                OnlineHost.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                            }
                                            OnlineHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            OnlineHost.HostVersion = strHostVersion;
                                            OnlineHost.UserTopic = strUsername;
                                            OnlineHost.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                            OnlineHost.MachineOS = hostOSType;
                                            OnlineHost.MachineID = strMachineID;
                                            OnlineHost.HostIPAddress = strHostIPAddress;
                                            OnlineHost.HostProxyAddress = strHostProxy;
                                            OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);


                                            // The plain copy goes to OnlineHostList1 only if no
                                            // entry with this name is there yet, including one
                                            // from the hosts pass.
                                            if (!OnlineHostList1.Any(a => a.MachineName == OnlineHost.MachineName))
                                            {
                                                OnlineHostList1.Add(OnlineHost);
                                            }

                                            HostListData OnlineHost2 = new HostListData();
                                            OnlineHost2.MachineIcon = this.GetMachineIcon(sysImage, 1);
                                            OnlineHost2.GridBgColour = "#FFFFFF";
                                            OnlineHost2.MachineName = strHost;
                                            OnlineHost2.IsOnline = true;
                                            if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                            {
                                                string remPwd = string.Empty;
                                                if (outData.Count > 0)
                                                {
                                                    outData.TryGetValue(strHost, out remPwd);
                                                    if (!string.IsNullOrEmpty(remPwd))
                                                    {
                                                        OnlineHost2.HostKey = remPwd;
                                                    }
                                                }
                                            }
                                            OnlineHost2.ArrowIcon = "/Resources/downarrow.png";
                                            OnlineHost2.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            OnlineHost2.MachineStatus = 1;
                                            OnlineHost2.AllowPasswordChange = flag1;
                                            if (flag1 == "1")
                                            {
                                                OnlineHost2.ShowKeyButton = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                OnlineHost2.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                            }

                                            OnlineHost2.MachineOS = hostOSType;
                                            OnlineHost2.MachineID = strMachineID;
                                            OnlineHost2.HostOSDetail = strHostOSName;
                                            OnlineHost2.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            OnlineHost2.HostVersion = strHostVersion;
                                            OnlineHost2.UserTopic = strUsername;
                                            OnlineHost2.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                            OnlineHost2.HostIPAddress = strHostIPAddress;

                                            // Only this copy carries the Online badge, because it
                                            // is the one that reaches CompleteList.
                                            OnlineHost2.ShowState = System.Windows.Visibility.Visible;
                                            OnlineHost2.StateColour = "#35ac19";
                                            OnlineHost2.DisplayState = "Online";
                                            OnlineHost2.BlockMessage = strBlock;
                                            OnlineHost2.HostProxyAddress = strHostProxy;
                                            OnlineHost2.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            OnlineHost2.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            if (!OnlineHostList.Any(a => a.MachineName == OnlineHost2.MachineName))
                                            {
                                                OnlineHostList.Add(OnlineHost2);
                                            }
                                        }
                                        num_online_hosts++;
                                    }
                                    else if (strHostStatus.Trim().Equals("2"))
                                    {
                                        // The same self-computer test for an in-session host. The
                                        // entry goes first in inSessionList and marks this
                                        // computer as not online.
                                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                            && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            EnableFound = true;

                                            HostListData InsessionHost = new HostListData();
                                            InsessionHost.MachineIcon = GetMachineIcon(sysImage, 2);
                                            InsessionHost.GridBgColour = "#FFFFFF";
                                            InsessionHost.ConnectionStatus = "You’re on this computer!";
                                            InsessionHost.ConnectionStatusColor = "#145f8e";
                                            InsessionHost.GridHeight = 80;
                                            InsessionHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                            InsessionHost.SelfComputer = System.Windows.Visibility.Visible;
                                            InsessionHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            InsessionHost.HostVersion = strHostVersion;
                                            InsessionHost.HostOSDetail = strHostOSName;
                                            InsessionHost.UserTopic = strUsername;
                                            InsessionHost.MachineName = strHost;
                                            InsessionHost.IsOnline = false;
                                            InsessionHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            InsessionHost.MachineStatus = 2;
                                            InsessionHost.MachineID = strMachineID;
                                            InsessionHost.MachineOS = hostOSType;
                                            InsessionHost.BlockMessage = strBlock;
                                            InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            InsessionHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                            InsessionHost.HostProxyAddress = strHostProxy;
                                            if (!inSessionList.Any(a => a.MachineName == InsessionHost.MachineName))
                                            {
                                                inSessionList.Add(InsessionHost);
                                            }

                                            num_insession_hosts++;
                                            // An own computer in session is reported as not
                                            // online, the opposite of the own-online branch.
                                            bSelfCompterOnline = false;
                                        }
                                        else
                                        {
                                            HostListData InsessionHost = new HostListData();
                                            InsessionHost.MachineIcon = GetMachineIcon(sysImage, 2);
                                            InsessionHost.GridBgColour = "#FFFFFF";
                                            InsessionHost.MachineName = strHost;
                                            InsessionHost.IsOnline = false;
                                            InsessionHost.EndSessionIcon = "/Resources/endsession.png";
                                            InsessionHost.ArrowToolTip = "End Session";
                                            // Visibility of the end-session control depends on
                                            // version, OS type and App.IsSubUser;
                                            // CheckForEndSession decides it.
                                            InsessionHost.ShowEndSession = CheckForEndSession(intHostVersion, hostOSType);

                                            InsessionHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            InsessionHost.HostVersion = strHostVersion;
                                            InsessionHost.HostOSDetail = strHostOSName;
                                            InsessionHost.UserTopic = strUsername;
                                            InsessionHost.MachineStatus = 2;
                                            InsessionHost.MachineOS = hostOSType;
                                            InsessionHost.MachineID = strMachineID;
                                            InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            if (!InSessionHostList1.Any(a => a.MachineName == InsessionHost.MachineName))
                                            {
                                                InSessionHostList1.Add(InsessionHost);
                                            }

                                            HostListData InsessionHost2 = new HostListData();
                                            InsessionHost2.MachineIcon = GetMachineIcon(sysImage, 2);
                                            InsessionHost2.GridBgColour = "#FFFFFF";
                                            InsessionHost2.MachineName = strHost;
                                            InsessionHost2.IsOnline = false;
                                            InsessionHost2.EndSessionIcon = "/Resources/endsession.png";
                                            InsessionHost2.ArrowToolTip = "End Session";
                                            InsessionHost2.ShowEndSession = CheckForEndSession(intHostVersion, hostOSType);
                                            InsessionHost2.MachineStatus = 2;
                                            InsessionHost2.HostOSDetail = strHostOSName;
                                            InsessionHost2.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            InsessionHost2.HostVersion = strHostVersion;
                                            InsessionHost2.UserTopic = strUsername;
                                            InsessionHost2.MachineOS = hostOSType;
                                            InsessionHost2.MachineID = strMachineID;
                                            
                                            InsessionHost2.ShowState = System.Windows.Visibility.Visible;
                                            InsessionHost2.StateColour = "#3b90c8";
                                            InsessionHost2.DisplayState = "In Session";
                                            InsessionHost2.BlockMessage = strBlock;
                                            InsessionHost2.HostProxyAddress = strHostProxy;
                                            InsessionHost2.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            InsessionHost2.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            if (!InSessionHostList.Any(a => a.MachineName == InsessionHost2.MachineName))
                                            {
                                                // In-session badged copy for CompleteList; the plain
                                                // copy above feeds inSessionList.
                                                InSessionHostList.Add(InsessionHost2);
                                            }
                                            InsessionHost2.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        }
                                        num_insession_hosts++;
                                    }
                                    else if (strHostStatus.Trim().Equals("0"))
                                    {
                                        // The offline own computer is recognised without the
                                        // service test; only the user and description comparisons
                                        // must match. It gets no special entry and sorts with the
                                        // other offline hosts.
                                        if (userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            EnableFound = true;
                                        }

                                        HostListData OfflineHost = new HostListData();
                                        OfflineHost.MachineIcon = GetMachineIcon(sysImage, 3);
                                        OfflineHost.GridBgColour = "#FFFFFF";
                                        OfflineHost.IsOnline = false;
                                        OfflineHost.MachineName = strHost;
                                        OfflineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                        
                                        OfflineHost.HostVersion = strHostVersion;
                                        OfflineHost.UserTopic = strUsername;
                                        OfflineHost.MachineStatus = 0;
                                        OfflineHost.HostOSDetail = strHostOSName;
                                        OfflineHost.MachineID = strMachineID;
                                        OfflineHost.MachineOS = hostOSType;
                                        OfflineHost.HDColour = "#5d5d5d";
                                        OfflineHost.HostProxyAddress = strHostProxy;
                                        OfflineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                        OfflineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                        OfflineHost.BlockMessage = strBlock;
                                        OfflineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        // A blank or whitespace-only wol leaves the WOL option in
                                        // its default state.
                                        if (!string.IsNullOrEmpty(strWOL.Trim()))
                                        {
                                            OfflineHost.WOLEnabled = System.Windows.Visibility.Visible;
                                            OfflineHost.WOLString = strWOL;
                                        }

                                        // When host_name values repeat, the first offline entry is
                                        // kept.
                                        if (!OfflineHostList.Any(a => a.MachineName == OfflineHost.MachineName))
                                        {
                                            OfflineHostList.Add(OfflineHost);
                                        }

                                        num_offline_hosts++;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // One bad host_details entry is logged and skipped without
                                    // affecting the others.
                                    RPCSuiteLog.WriteLogFile("Host entry skipped: " + ex.Message);
                                }
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        // A parse failure of newHostList sets EnableFound and rewrites the
                        // per-user cache file from App.LastReadHostList. The lists keep whatever
                        // the hosts pass added.
                        EnableFound = true;
                        RPCSuiteLog.WriteLogFile("CLEARING HOST LIST FILE - INCORRECT STRING");
                        string username = ini.Read("Username", "DesktopIconClick");
                        // The cache file name is App.dataPath, then the Base64 of the UTF-8
                        // DesktopIconClick username, then .rpc.
                        string usernameBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
                        // If the last read list has an empty host_details array, the file gets the
                        // line No Hosts; otherwise a non-blank last list is written as it is. With
                        // a blank last list the file is neither deleted nor written.
                        if (App.LastReadHostList.Contains("host_details\":[]"))
                        {
                            if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                            }

                            // The write holds CommonUtilityFunctions._lockObject, so it does not
                            // interleave with other code writing under the same lock.
                            lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                            {
                                using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                                {
                                    sw.WriteLine("No Hosts");
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                        {
                            if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                            }

                            lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                            {
                                using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                                {
                                    sw.WriteLine(App.LastReadHostList);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // New-account branch: only host_details is read, under the same per-entry rules,
                // and nothing is snapshotted into App.OldHostListData.
                if (!string.IsNullOrEmpty(newHostList))
                {
                    try
                    {
                        JavaScriptSerializer serialize1 = new JavaScriptSerializer();
                        serialize1.MaxJsonLength = int.MaxValue;
                        ICollection dictionary1 = serialize1.DeserializeObject(newHostList) as ICollection;
                        object JSONentitity1 = new object();
                        int count1 = 0;
                        // Same case-insensitive host_details lookup; a missing key leaves count1
                        // at 0.
                        foreach (KeyValuePair<string, object> hostEntity1 in dictionary1)
                        {
                            if (hostEntity1.Key.ToLower() == "host_details")
                            {
                                JSONentitity1 = hostEntity1.Value;
                                count1 = ((object[])hostEntity1.Value).Length;
                                break;
                            }
                        }

                        // Loop bound and array come from the same lookup; with no host_details
                        // nothing is added, and only the own-computer flags the caller passed
                        // survive.
                        if (JSONentitity1 != null && count1 > 0)
                        {
                            for (int i = 0; i < count1; i++)
                            {
                                int sysImage = 0;
                                try
                                {
                                    // Non-object entries give null here and are skipped through
                                    // the catch below.
                                    Dictionary<string, object> currObj = ((object[])JSONentitity1)[i] as Dictionary<string, object>;
                                    object HostName = new object();
                                    string strHost = string.Empty;
                                    currObj.TryGetValue("host_name", out HostName);
                                    strHost = HostName.ToString();
                                    object Version = new object();
                                    string strVersion = string.Empty;
                                    currObj.TryGetValue("version", out Version);
                                    strVersion = Version.ToString();

                                    int intHostVersion = 0;
                                    try
                                    {
                                        // Same dotted-version conversion; a failure leaves 0 and
                                        // disables every version-based feature for this host.
                                        intHostVersion = Convert.ToInt32(strVersion.Replace(".", ""));
                                    }
                                    catch (Exception exv)
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldnot convert version: " + exv.Message);
                                    }

                                    object MachineID = new object();
                                    string strMachineID = string.Empty;
                                    currObj.TryGetValue("machine_id", out MachineID);
                                    strMachineID = MachineID.ToString();

                                    object HostOSType = new object();
                                    string strHostOSType = string.Empty;
                                    int hostOSType = 1;
                                    currObj.TryGetValue("host_os", out HostOSType);
                                    strHostOSType = HostOSType.ToString();
                                    // Same host_os mapping as on the existing-account branch: "2"
                                    // gives the Mac icon, unknown values give type 1.
                                    if (strHostOSType.Trim().Equals("2"))
                                    {
                                        hostOSType = 2;
                                        sysImage = 1;
                                    }
                                    else if (strHostOSType.Trim().Equals("3"))
                                    {
                                        hostOSType = 3;
                                    }
                                    else if (strHostOSType.Trim().Equals("4"))
                                    {
                                        hostOSType = 4;
                                    }
                                

                                    object HostStatus = new object();
                                    string strHostStatus = string.Empty;
                                    currObj.TryGetValue("host_status", out HostStatus);
                                    strHostStatus = HostStatus.ToString();

                                    object Username = new object();
                                    string strUsername = string.Empty;
                                    currObj.TryGetValue("username", out Username);
                                    strUsername = Username.ToString();

                                    object HostOS = new object();
                                    string strOSType = string.Empty;
                                    currObj.TryGetValue("host_os_version", out HostOS);
                                    strOSType = HostOS.ToString();

                                    object wol = new object();
                                    string strWOL = string.Empty;
                                    currObj.TryGetValue("wol", out wol);
                                    // wol is read unchecked here too, so an entry without it is
                                    // skipped.
                                    strWOL = wol.ToString();

                                    object block = new object();
                                    string strBlock = string.Empty;
                                    // block is optional; without it BlockMessage is the empty
                                    // string.
                                    if (currObj.TryGetValue("block", out block))
                                    {
                                        strBlock = block.ToString();
                                    }

                                    object hostIPAddress = new object();
                                    string strHostIPAddress = string.Empty;
                                    if (currObj.TryGetValue("host_ip", out hostIPAddress))
                                    {
                                        strHostIPAddress = hostIPAddress.ToString();
                                    }

                                    object hostProxy = new object();
                                    string strHostProxy = string.Empty;
                                    if (currObj.TryGetValue("proxy", out hostProxy))
                                    {
                                        strHostProxy = hostProxy.ToString();
                                    }

                                    object sessionStartTime = new object();
                                    string strStartTime = string.Empty;
                                    if (currObj.TryGetValue("viewer_last_session_time", out sessionStartTime))
                                    {
                                        strStartTime = sessionStartTime.ToString();
                                    }

                                    object sessionEndTime = new object();
                                    string strEndTime = string.Empty;
                                    if (currObj.TryGetValue("viewer_session_close_time", out sessionEndTime))
                                    {
                                        strEndTime = sessionEndTime.ToString();
                                    }

                                    object allowPasswordChange = new object();
                                    string flag1 = string.Empty;
                                    if (currObj.TryGetValue("flag1", out allowPasswordChange))
                                    {
                                        flag1 = allowPasswordChange.ToString();
                                    }

                                    if (strHostStatus.Trim().Equals("1"))
                                    {
                                        // Same own-computer test as the existing-account branch,
                                        // including the service settings.
                                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            EnableFound = true;

                                            HostListData OnlineHost = new HostListData();
                                            OnlineHost.MachineIcon = GetMachineIcon(sysImage, 1);
                                            OnlineHost.GridBgColour = "#FFFFFF";
                                            OnlineHost.ConnectionStatus = "You’re on this computer!";
                                            OnlineHost.ConnectionStatusColor = "#145f8e";
                                            OnlineHost.GridHeight = 80;
                                            OnlineHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                            OnlineHost.SelfComputer = System.Windows.Visibility.Visible;
                                            OnlineHost.MachineName = strHost;
                                            OnlineHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            OnlineHost.HostVersion = strVersion;
                                            OnlineHost.UserTopic = strUsername;
                                            OnlineHost.HostOSDetail = strOSType;
                                            OnlineHost.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                            OnlineHost.IsOnline = true;
                                            OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                            OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            OnlineHost.MachineStatus = 1;
                                            OnlineHost.AllowPasswordChange = flag1;
                                            if (flag1 == "1")
                                            {
                                                OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Collapsed;
                                            }
                                            OnlineHost.MachineID = strMachineID;
                                            OnlineHost.MachineOS = hostOSType;
                                            OnlineHost.HostIPAddress = strHostIPAddress;
                                            OnlineHost.BlockMessage = strBlock;
                                            OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            OnlineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                            OnlineHost.HostProxyAddress = strHostProxy;
                                            // The own online entry goes first in onlineList,
                                            // without a remembered key.
                                            if (!onlineList.Any(a => a.MachineName == OnlineHost.MachineName))
                                            {
                                                onlineList.Add(OnlineHost);
                                            }

                                            num_online_hosts++;
                                            bSelfCompterOnline = true;
                                        }
                                        else
                                        {
                                            // Plain copy of another online host for onlineList;
                                            // the badged OnlineHost2 below goes to CompleteList.
                                            HostListData OnlineHost = new HostListData();
                                            OnlineHost.MachineIcon = GetMachineIcon(sysImage, 1);
                                            OnlineHost.GridBgColour = "#FFFFFF";
                                            OnlineHost.MachineName = strHost;
                                            OnlineHost.IsOnline = true;
                                            OnlineHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            OnlineHost.HostVersion = strVersion;
                                            OnlineHost.UserTopic = strUsername;
                                            OnlineHost.HostOSDetail = strOSType;
                                            OnlineHost.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                            // Remembered key only with RememberKey "1" and a
                                            // stored key for this name.
                                            if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                            {
                                                string remPwd = string.Empty;
                                                if (outData.Count > 0)
                                                {
                                                    outData.TryGetValue(strHost, out remPwd);
                                                    if (!string.IsNullOrEmpty(remPwd))
                                                    {
                                                        OnlineHost.HostKey = remPwd;
                                                    }
                                                }
                                            }
                                            OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                            OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            OnlineHost.MachineStatus = 1;
                                            OnlineHost.AllowPasswordChange = flag1;
                                            if (flag1 == "1")
                                            {
                                                OnlineHost.ShowKeyButton = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                OnlineHost.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                            }
                                            OnlineHost.MachineOS = hostOSType;
                                            OnlineHost.MachineID = strMachineID;
                                            OnlineHost.HostIPAddress = strHostIPAddress;
                                            OnlineHost.HostProxyAddress = strHostProxy;
                                            OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);

                                            // In each local list the first entry per name is kept.
                                            if (!OnlineHostList1.Any(a => a.MachineName == OnlineHost.MachineName))
                                            {
                                                OnlineHostList1.Add(OnlineHost);
                                            }

                                            HostListData OnlineHost2 = new HostListData();
                                            OnlineHost2.MachineIcon = GetMachineIcon(sysImage, 1);
                                            OnlineHost2.GridBgColour = "#FFFFFF";
                                            OnlineHost2.MachineName = strHost;
                                            OnlineHost2.IsOnline = true;
                                            OnlineHost2.BlockMessage = strBlock;
                                            if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                            {
                                                string remPwd = string.Empty;
                                                if (outData.Count > 0)
                                                {
                                                    outData.TryGetValue(strHost, out remPwd);
                                                    if (!string.IsNullOrEmpty(remPwd))
                                                    {
                                                        OnlineHost2.HostKey = remPwd;
                                                    }
                                                }
                                            }
                                            OnlineHost2.ArrowIcon = "/Resources/downarrow.png";
                                            OnlineHost2.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            OnlineHost2.MachineStatus = 1;
                                            OnlineHost2.AllowPasswordChange = flag1;
                                            if (flag1 == "1")
                                            {
                                                OnlineHost2.ShowKeyButton = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                OnlineHost2.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                            }

                                            OnlineHost2.MachineOS = hostOSType;
                                            OnlineHost2.MachineID = strMachineID;
                                            OnlineHost2.HostOSDetail = strOSType;
                                            OnlineHost2.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            OnlineHost2.HostVersion = strVersion;
                                            OnlineHost2.UserTopic = strUsername;
                                            OnlineHost2.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                            OnlineHost2.HostIPAddress = strHostIPAddress;

                                            // Online badge on the CompleteList copy only.
                                            OnlineHost2.ShowState = System.Windows.Visibility.Visible;
                                            OnlineHost2.StateColour = "#35ac19";
                                            OnlineHost2.DisplayState = "Online";
                                            OnlineHost2.HostProxyAddress = strHostProxy;
                                            OnlineHost2.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            OnlineHost2.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            if (!OnlineHostList.Any(a => a.MachineName == OnlineHost2.MachineName))
                                            {
                                                OnlineHostList.Add(OnlineHost2);
                                            }
                                        }
                                        num_online_hosts++;
                                    }
                                    else if (strHostStatus.Trim().Equals("2"))
                                    {
                                        // Own-computer test for an in-session host on the
                                        // new-account branch.
                                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            EnableFound = true;

                                            HostListData InsessionHost = new HostListData();
                                            InsessionHost.MachineIcon = GetMachineIcon(sysImage, 2);
                                            InsessionHost.GridBgColour = "#FFFFFF";
                                            InsessionHost.ConnectionStatus = "You’re on this computer!";
                                            InsessionHost.ConnectionStatusColor = "#145f8e";
                                            InsessionHost.GridHeight = 80;
                                            InsessionHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                            InsessionHost.SelfComputer = System.Windows.Visibility.Visible;
                                            InsessionHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            InsessionHost.HostVersion = strVersion;
                                            InsessionHost.HostOSDetail = strOSType;
                                            InsessionHost.UserTopic = strUsername;
                                            InsessionHost.MachineName = strHost;
                                            InsessionHost.IsOnline = false;
                                            InsessionHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            InsessionHost.MachineStatus = 2;
                                            InsessionHost.MachineID = strMachineID;
                                            InsessionHost.MachineOS = hostOSType;
                                            InsessionHost.BlockMessage = strBlock;
                                            InsessionHost.HostProxyAddress = strHostProxy;
                                            InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            InsessionHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                            if (!inSessionList.Any(a => a.MachineName == InsessionHost.MachineName))
                                            {
                                                inSessionList.Add(InsessionHost);
                                            }

                                            num_insession_hosts++;
                                            // Own computer in session: bSelfCompterOnline is set
                                            // false.
                                            bSelfCompterOnline = false;
                                        }
                                        else
                                        {
                                            HostListData InsessionHost = new HostListData();
                                            InsessionHost.MachineIcon = GetMachineIcon(sysImage, 2);
                                            InsessionHost.GridBgColour = "#FFFFFF";
                                            InsessionHost.MachineName = strHost;
                                            InsessionHost.IsOnline = false;
                                            InsessionHost.EndSessionIcon = "/Resources/endsession.png";
                                            InsessionHost.ArrowToolTip = "End Session";
                                            // Version and OS type decide the end-session control,
                                            // as on the other branch.
                                            InsessionHost.ShowEndSession = CheckForEndSession(intHostVersion, hostOSType);
                                            InsessionHost.MachineStatus = 2;
                                            InsessionHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            InsessionHost.HostVersion = strVersion;
                                            InsessionHost.HostOSDetail = strOSType;
                                            InsessionHost.UserTopic = strUsername;
                                            InsessionHost.MachineOS = hostOSType;
                                            InsessionHost.MachineID = strMachineID;
                                            InsessionHost.HostProxyAddress = strHostProxy;
                                            InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            if (!InSessionHostList1.Any(a => a.MachineName == InsessionHost.MachineName))
                                            {
                                                InSessionHostList1.Add(InsessionHost);
                                            }

                                            HostListData InsessionHost2 = new HostListData();
                                            InsessionHost2.MachineIcon = GetMachineIcon(sysImage, 2);
                                            InsessionHost2.GridBgColour = "#FFFFFF";
                                            InsessionHost2.MachineName = strHost;
                                            InsessionHost2.IsOnline = false;
                                            InsessionHost2.EndSessionIcon = "/Resources/endsession.png";
                                            InsessionHost2.ArrowToolTip = "End Session";
                                            InsessionHost2.ShowEndSession = CheckForEndSession(intHostVersion, hostOSType);
                                            InsessionHost2.MachineStatus = 2;
                                            InsessionHost2.HostOSDetail = strOSType;
                                            InsessionHost2.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            InsessionHost2.HostVersion = strVersion;
                                            InsessionHost2.UserTopic = strUsername;
                                            InsessionHost2.MachineOS = hostOSType;
                                            InsessionHost2.MachineID = strMachineID;

                                            InsessionHost2.ShowState = System.Windows.Visibility.Visible;
                                            InsessionHost2.StateColour = "#3b90c8";
                                            InsessionHost2.DisplayState = "In Session";
                                            InsessionHost2.HostProxyAddress = strHostProxy;
                                            InsessionHost2.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            InsessionHost2.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            InsessionHost2.BlockMessage = strBlock;
                                            // The badged in-session copy is added before
                                            // ShowConnectButton is set; the shared reference still
                                            // carries the later change.
                                            if (!InSessionHostList.Any(a => a.MachineName == InsessionHost2.MachineName))
                                            {
                                                InSessionHostList.Add(InsessionHost2);
                                            }
                                            InsessionHost2.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        }
                                        num_insession_hosts++;
                                    }
                                    else if (strHostStatus.Trim().Equals("0"))
                                    {
                                        // Offline own computer: user and description must match;
                                        // the service settings are not consulted.
                                        if (userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            EnableFound = true;
                                        }

                                        HostListData OfflineHost = new HostListData();
                                        OfflineHost.MachineIcon = GetMachineIcon(sysImage, 3);
                                        OfflineHost.HDColour = "#5d5d5d";
                                        OfflineHost.GridBgColour = "#FFFFFF";
                                        OfflineHost.IsOnline = false;
                                        OfflineHost.MachineName = strHost;
                                        OfflineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;

                                        OfflineHost.HostVersion = strVersion;
                                        OfflineHost.UserTopic = strUsername;
                                        OfflineHost.MachineStatus = 0;
                                        OfflineHost.HostOSDetail = strOSType;
                                        OfflineHost.MachineID = strMachineID;
                                        OfflineHost.MachineOS = hostOSType;
                                        OfflineHost.HostProxyAddress = strHostProxy;
                                        OfflineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                        OfflineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                        OfflineHost.BlockMessage = strBlock;
                                        OfflineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        // WOL option only for a non-blank wol value.
                                        if (!string.IsNullOrEmpty(strWOL.Trim()))
                                        {
                                            OfflineHost.WOLEnabled = System.Windows.Visibility.Visible;
                                            OfflineHost.WOLString = strWOL;
                                        }

                                        // First offline entry per name is kept.
                                        if (!OfflineHostList.Any(a => a.MachineName == OfflineHost.MachineName))
                                        {
                                            OfflineHostList.Add(OfflineHost);
                                        }

                                        num_offline_hosts++;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Logged and skipped; processing continues with the next
                                    // entry.
                                    RPCSuiteLog.WriteLogFile("Host entry skipped: " + ex.Message);
                                }
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        // Same recovery as on the existing-account branch when newHostList cannot
                        // be parsed.
                        EnableFound = true;
                        RPCSuiteLog.WriteLogFile("CLEARING HOST LIST FILE - INCORRECT STRING");
                        string username = ini.Read("Username", "DesktopIconClick");
                        string usernameBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
                        // "No Hosts" is written when the last list had an empty host_details
                        // array; otherwise a non-blank last list is written back unchanged.
                        if (App.LastReadHostList.Contains("host_details\":[]"))
                        {
                            if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                            }

                            lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                            {
                                using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                                {
                                    sw.WriteLine("No Hosts");
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                        {
                            if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                            }

                            // Same lock as every other write of this cache file.
                            lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                            {
                                using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                                {
                                    sw.WriteLine(App.LastReadHostList);
                                }
                            }
                        }
                    }
                }
            }

            // The order here decides the layout of CompleteList: self/online, online sorted,
            // self/in-session, in-session sorted, offline sorted. onlineList and inSessionList hold only the
            // self entry at this point, so they must be added to CompleteList before the plain
            // sorted copies are appended to them below. Otherwise CompleteList would get the
            // unbadged copies too.
            offlineList.AddRange(OfflineHostList.OrderBy(x => x.MachineName).ToList());

            CompleteList.AddRange(onlineList);
            CompleteList.AddRange(OnlineHostList.OrderBy(x => x.MachineName).ToList());
            CompleteList.AddRange(inSessionList);
            CompleteList.AddRange(InSessionHostList.OrderBy(x => x.MachineName).ToList());
            CompleteList.AddRange(offlineList);

            onlineList.AddRange(OnlineHostList1.OrderBy(x => x.MachineName).ToList());
            inSessionList.AddRange(InSessionHostList1.OrderBy(x => x.MachineName).ToList());

            // The public viewer lists are rebuilt from scratch on every populate call, after the
            // ref lists are complete.
            CompleteListViewer.Clear();
            OnlineListViewer.Clear();
            InsessionListViewer.Clear();
            OfflineListViewer.Clear();

            // List.Contains, using HostListData's Equals, drops a later item equal to one already
            // copied, so each viewer list holds each item once even if the ref list repeats it.
            for (int itr = 0; itr < CompleteList.Count; itr++)
            {
                if (!CompleteListViewer.Contains(CompleteList[itr]))
                {
                    CompleteListViewer.Add(CompleteList[itr]);
                }
            }

            for (int itr = 0; itr < onlineList.Count; itr++)
            {
                if (!OnlineListViewer.Contains(onlineList[itr]))
                {
                    OnlineListViewer.Add(onlineList[itr]);
                }
            }

            for (int itr = 0; itr < inSessionList.Count; itr++)
            {
                if (!InsessionListViewer.Contains(inSessionList[itr]))
                {
                    InsessionListViewer.Add(inSessionList[itr]);
                }
            }

            // offlineList was filled before CompleteList copied it, so OfflineListViewer and the
            // offline tail of CompleteListViewer refer to the same entries.
            for (int itr = 0; itr < offlineList.Count; itr++)
            {
                if (!OfflineListViewer.Contains(offlineList[itr]))
                {
                    OfflineListViewer.Add(offlineList[itr]);
                }
            }
        }

        /// <summary>
        /// Auto-refresh rebuild. On existing accounts it first replays App.OldHostListData, the
        /// snapshot from the last full populate. It then reads host_details from newHostList and
        /// compares each host with App.LastReadHostList to fill ChangeList with Online, Offline and
        /// Removed. An empty newHostList marks every host of the last list as Removed. Apart from
        /// the replay and the ChangeList work, entries are built and ordered as in
        /// PopulateAndDisplayHostList, and the caller's ref lists are likewise only appended to.
        /// </summary>
        public void PopulateAndDisplayNewHostList(String finalHostList, ref List<HostListData> onlineList, ref List<HostListData> inSessionList, ref List<HostListData> offlineList, ref List<HostListData> CompleteList, String newHostList, ref bool EnableFound, ref Dictionary<string, string> ChangeList, ref bool bSelfCompterOnline)
        {
            // Badged copies for CompleteList go in the first two lists and plain copies for
            // onlineList and inSessionList in the …1 lists, the same split as in
            // PopulateAndDisplayHostList.
            List<HostListData> OnlineHostList = new List<HostListData>();
            List<HostListData> InSessionHostList = new List<HostListData>();
            List<HostListData> OnlineHostList1 = new List<HostListData>();
            List<HostListData> InSessionHostList1 = new List<HostListData>();
            List<HostListData> OfflineHostList = new List<HostListData>();

            String userId = "";
			userId = ini.Read("Username", "RegSettings");
            String hostName = ini.Read("Host Description", "RegSettings");

            String hostNameNow = ini.Read("Username", "DesktopIconClick");

            int num_online_hosts = 0, num_offline_hosts = 0, num_insession_hosts = 0;
            Dictionary<string, string> outData = new Dictionary<string, string>();
            ObriTo.Common.CommonUtilityFunctions.ReadHostDescriptionsXML(out outData);
            // Existing accounts replay the snapshot and then compare; new accounts skip the
            // replay.
            if (App.NewNewAccount == false)
            {
                // Replays the snapshot of online (1) and in-session (2) hosts taken by the last
                // PopulateAndDisplayHostList, so those hosts get entries before host_details is
                // read. Because the local lists keep the first entry per name, a replayed host
                // keeps its replayed entry when host_details lists it in the same state.
                if (App.OldHostListData.Count > 0)
                {
                    foreach (var item in App.OldHostListData)
                    {
                        if (item.Value == 1)
                        {
                            int osImage = 0;
                            // The snapshot stores icon type plus one, and subtracting one restores
                            // it. A missing name leaves 0, giving -1, which is clamped to 0 and so
                            // shows the non-Mac icon. A stored 2 gives 1, the Mac icon.
                            App.OldHostMachineTypeData.TryGetValue(item.Key, out osImage);
                            osImage--;
                            if (osImage < 0)
                                osImage = 0;

                            // The snapshot skipped the own computer under this same test, so this
                            // branch is reached only when the ini values read now differ from
                            // those at snapshot time.
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3") 
                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == item.Key.Trim())
                            {
                                EnableFound = true;

                                HostListData OnlineHost = new HostListData();
                                OnlineHost.MachineIcon = this.GetMachineIcon(osImage, 1);
                                OnlineHost.GridBgColour = "#FFFFFF";
                                OnlineHost.ConnectionStatus = "You’re on this computer!";
                                OnlineHost.ConnectionStatusColor = "#145f8e";
                                OnlineHost.GridHeight = 80;
                                OnlineHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                OnlineHost.SelfComputer = System.Windows.Visibility.Visible;
                                OnlineHost.MachineName = item.Key;
                                OnlineHost.IsOnline = true;
                                OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                OnlineHost.MachineStatus = 1;
                                OnlineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                // MachineOS is the icon type plus one, matching what the hosts
                                // pass stored: 2 for Mac, 1 otherwise.
                                OnlineHost.MachineOS = osImage + 1;
                                if (!onlineList.Any(a => a.MachineName == OnlineHost.MachineName))
                                {
                                    onlineList.Add(OnlineHost);
                                }

                                num_online_hosts++;
                                // An own online entry from the replay marks this computer online,
                                // as the host_details branch does.
                                bSelfCompterOnline = true;
                            }
                            else
                            {
                                // The replayed plain copy carries only name, icon, status, OS and
                                // remembered key; version, IP and capability fields stay unset
                                // until a full populate.
                                HostListData OnlineHost = new HostListData();
                                OnlineHost.MachineIcon = this.GetMachineIcon(osImage, 1);
                                OnlineHost.GridBgColour = "#FFFFFF";
                                OnlineHost.MachineName = item.Key;
                                OnlineHost.IsOnline = true;
                                if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                {
                                    string remPwd = string.Empty;
                                    if (outData.Count > 0)
                                    {
                                        outData.TryGetValue(item.Key, out remPwd);
                                        if (!string.IsNullOrEmpty(remPwd))
                                        {
                                            OnlineHost.HostKey = remPwd;
                                        }
                                    }
                                }
                                OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                OnlineHost.MachineStatus = 1;
                                OnlineHost.MachineOS = osImage + 1;
                                // The first entry per name wins, so a matching online host from
                                // host_details later in this call is not added again.
                                if (!OnlineHostList1.Any(a => a.MachineName == OnlineHost.MachineName))
                                {
                                    OnlineHostList1.Add(OnlineHost);
                                }

                                HostListData OnlineHost2 = new HostListData();
                                OnlineHost2.MachineIcon = this.GetMachineIcon(osImage, 1);
                                OnlineHost2.GridBgColour = "#FFFFFF";
                                OnlineHost2.MachineName = item.Key;
                                OnlineHost2.IsOnline = true;
                                if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                {
                                    string remPwd = string.Empty;
                                    if (outData.Count > 0)
                                    {
                                        outData.TryGetValue(item.Key, out remPwd);
                                        if (!string.IsNullOrEmpty(remPwd))
                                        {
                                            OnlineHost2.HostKey = remPwd;
                                        }
                                    }
                                }
                                OnlineHost2.ArrowIcon = "/Resources/downarrow.png";
                                OnlineHost2.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                OnlineHost2.MachineStatus = 1;
                                OnlineHost2.MachineOS = osImage + 1;
                                // The Online badge goes on the CompleteList copy, as in the full
                                // populate.
                                OnlineHost2.ShowState = System.Windows.Visibility.Visible;
                                OnlineHost2.StateColour = "#35ac19";
                                OnlineHost2.DisplayState = "Online";
                                if (!OnlineHostList.Any(a => a.MachineName == OnlineHost2.MachineName))
                                {
                                    OnlineHostList.Add(OnlineHost2);
                                }
                            }

                            num_online_hosts++;
                        }
                        else if (item.Value == 2)
                        {
                            int osImage = 0;
                            App.OldHostMachineTypeData.TryGetValue(item.Key, out osImage);
                            osImage--;
                            if (osImage < 0)
                                osImage = 0;

                            // Same own-computer test for a replayed in-session host.
                            if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == item.Key.Trim())
                            {
                                EnableFound = true;

                                HostListData InsessionHost = new HostListData();
                                InsessionHost.MachineIcon = this.GetMachineIcon(osImage, 2);
                                InsessionHost.GridBgColour = "#FFFFFF";
                                InsessionHost.ConnectionStatus = "You’re on this computer!";
                                InsessionHost.ConnectionStatusColor = "#145f8e";
                                InsessionHost.GridHeight = 80;
                                InsessionHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                InsessionHost.SelfComputer = System.Windows.Visibility.Visible;
                                InsessionHost.MachineName = item.Key;
                                InsessionHost.IsOnline = false;
                                InsessionHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                InsessionHost.MachineStatus = 2;
                                InsessionHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                InsessionHost.MachineOS = osImage + 1;
                                if (!inSessionList.Any(a => a.MachineName == InsessionHost.MachineName))
                                {
                                    inSessionList.Add(InsessionHost);
                                }

                                num_insession_hosts++;
                                // Own computer in session from the replay: reported as not online.
                                bSelfCompterOnline = false;
                            }
                            else
                            {
                                HostListData InsessionHost = new HostListData();
                                InsessionHost.MachineIcon = GetMachineIcon(osImage, 2);
                                InsessionHost.GridBgColour = "#FFFFFF";
                                InsessionHost.MachineName = item.Key;
                                InsessionHost.IsOnline = false;
                                InsessionHost.EndSessionIcon = "/Resources/endsession.png";
                                InsessionHost.ArrowToolTip = "";
                                // Replayed in-session entries never show the end-session control,
                                // since no version is available for them here.
                                InsessionHost.ShowEndSession = System.Windows.Visibility.Collapsed;
                                InsessionHost.MachineStatus = 2;
                                InsessionHost.MachineOS = osImage + 1;
                                if (!InSessionHostList1.Any(a => a.MachineName == InsessionHost.MachineName))
                                {
                                    InSessionHostList1.Add(InsessionHost);
                                }

                                HostListData InsessionHost2 = new HostListData();
                                InsessionHost2.MachineIcon = GetMachineIcon(osImage, 2);
                                InsessionHost2.GridBgColour = "#FFFFFF";
                                InsessionHost2.MachineName = item.Key;
                                InsessionHost2.IsOnline = false;
                                InsessionHost2.EndSessionIcon = "/Resources/endsession.png";
                                InsessionHost2.ArrowToolTip = "";
                                InsessionHost2.ShowEndSession = System.Windows.Visibility.Collapsed;
                                InsessionHost2.MachineStatus = 2;
                                InsessionHost2.MachineOS = osImage + 1;
                                InsessionHost2.ShowState = System.Windows.Visibility.Visible;
                                InsessionHost2.StateColour = "#3b90c8";
                                InsessionHost2.DisplayState = "In Session";
                                InsessionHost2.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                // The badged replayed in-session copy already has
                                // ShowConnectButton collapsed before it is added.
                                if (!InSessionHostList.Any(a => a.MachineName == InsessionHost2.MachineName))
                                {
                                    InSessionHostList.Add(InsessionHost2);
                                }
                            }

                            num_insession_hosts++;
                        }
                    }
                }

                // Change detection needs a new list. Without one, the else branch below marks
                // every previously read host as Removed.
                if (!string.IsNullOrEmpty(newHostList))
                {
                    try
                    {
                        JavaScriptSerializer serialize1 = new JavaScriptSerializer();
                        serialize1.MaxJsonLength = int.MaxValue;
                        ICollection dictionary1 = serialize1.DeserializeObject(newHostList) as ICollection;
                        // App.LastReadHostList is the previous host_details JSON, the baseline for
                        // every Online, Offline and Removed notice. Either parse failing with
                        // ArgumentException goes to the recovery handler at the end of this block.
                        ICollection dictionary2 = serialize1.DeserializeObject(App.LastReadHostList) as ICollection;
                        object JSONentitity1 = new object();
                        int count1 = 0;
                        foreach (KeyValuePair<string, object> hostEntity1 in dictionary1)
                        {
                            if (hostEntity1.Key.ToLower() == "host_details")
                            {
                                JSONentitity1 = hostEntity1.Value;
                                count1 = ((object[])hostEntity1.Value).Length;
                                break;
                            }
                        }

                        object JSONentitity2 = new object();

                        // If the previous list does not parse to a collection, dictionary2 is
                        // null, and no change notices are produced on this pass.
                        if (dictionary2 != null)
                        {
                            foreach (KeyValuePair<string, object> hostEntity in dictionary2)
                            {
                                if (hostEntity.Key.ToLower() == "host_details")
                                {
                                    JSONentitity2 = hostEntity.Value;
                                    break;
                                }
                            }
                        }

                        if (JSONentitity1 != null && count1 > 0)
                        {
                            for (int i = 0; i < count1; i++)
                            {
                                int sysImage = 0;
                                try
                                {
                                    // Each new entry must be a JSON object; otherwise it is
                                    // skipped through the per-host catch.
                                    Dictionary<string, object> currObj = ((object[])JSONentitity1)[i] as Dictionary<string, object>;
                                    object HostName = new object();
                                    string strHost = string.Empty;
                                    currObj.TryGetValue("host_name", out HostName);
                                    strHost = HostName.ToString();

                                    object Username = new object();
                                    string strUsername = string.Empty;
                                    currObj.TryGetValue("username", out Username);
                                    strUsername = Username.ToString();

                                    object HostOS = new object();
                                    string strOSType = string.Empty;
                                    currObj.TryGetValue("host_os_version", out HostOS);
                                    strOSType = HostOS.ToString();

                                    object Version = new object();
                                    string strVersion = string.Empty;
                                    currObj.TryGetValue("version", out Version);
                                    strVersion = Version.ToString();
                                    int intHostVersion = 0;
                                    try
                                    {
                                        intHostVersion = Convert.ToInt32(strVersion.Replace(".", ""));
                                    }
                                    catch (Exception exv)
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldnot convert version: " + exv.Message);
                                    }

                                    object MachineID = new object();
                                    string strMachineID = string.Empty;
                                    currObj.TryGetValue("machine_id", out MachineID);
                                    strMachineID = MachineID.ToString();

                                    object HostOSType = new object();
                                    string strHostOSType = string.Empty;
                                    int hostOSType = 1;
                                    currObj.TryGetValue("host_os", out HostOSType);
                                    strHostOSType = HostOSType.ToString();
                                    if (strHostOSType.Trim().Equals("2"))
                                    {
                                        hostOSType = 2;
                                        sysImage = 1;
                                    }
                                    else if (strHostOSType.Trim().Equals("3"))
                                    {
                                        hostOSType = 3;
                                    }
                                    else if (strHostOSType.Trim().Equals("4"))
                                    {
                                        hostOSType = 4;
                                    }

                                    object HostStatus = new object();
                                    string strHostStatus = string.Empty;
                                    currObj.TryGetValue("host_status", out HostStatus);
                                    strHostStatus = HostStatus.ToString();

                                    object wol = new object();
                                    string strWOL = string.Empty;
                                    currObj.TryGetValue("wol", out wol);
                                    strWOL = wol.ToString();

                                    object block = new object();
                                    string strBlock = string.Empty;
                                    if (currObj.TryGetValue("block", out block))
                                    {
                                        strBlock = block.ToString();
                                    }

                                    object hostIPAddress = new object();
                                    string strHostIPAddress = string.Empty;
                                    if (currObj.TryGetValue("host_ip", out hostIPAddress))
                                    {
                                        strHostIPAddress = hostIPAddress.ToString();
                                    }

                                    object hostProxy = new object();
                                    string strHostProxy = string.Empty;
                                    if (currObj.TryGetValue("proxy", out hostProxy))
                                    {
                                        strHostProxy = hostProxy.ToString();
                                    }

                                    object sessionStartTime = new object();
                                    string strStartTime = string.Empty;
                                    if (currObj.TryGetValue("viewer_last_session_time", out sessionStartTime))
                                    {
                                        strStartTime = sessionStartTime.ToString();
                                    }

                                    object sessionEndTime = new object();
                                    string strEndTime = string.Empty;
                                    if (currObj.TryGetValue("viewer_session_close_time", out sessionEndTime))
                                    {
                                        strEndTime = sessionEndTime.ToString();
                                    }

                                    object allowPasswordChange = new object();
                                    string flag1 = string.Empty;
                                    if (currObj.TryGetValue("flag1", out allowPasswordChange))
                                    {
                                        flag1 = allowPasswordChange.ToString();
                                    }

                                    // The change check runs before the entry is built.
                                    // Dictionary.Add throws if ChangeList already has this name;
                                    // the per-host catch then skips the whole entry, so the host
                                    // is also missing from the lists for this pass.
                                    if (dictionary2 != null)
                                    {
                                        bool found = false;
                                        foreach (var host in JSONentitity2 as object[])
                                        {
                                            object machineName = new object();
                                            object machineStatus = new object();
                                            ((Dictionary<string, object>)host).TryGetValue("host_name", out machineName);
                                            ((Dictionary<string, object>)host).TryGetValue("host_status", out machineStatus);
                                            // Names are matched exactly here, without trimming,
                                            // while the removal pass after the loop trims both
                                            // sides.
                                            if (strHost == machineName.ToString())
                                            {
                                                found = true;
                                                // Only a change from 0 to 1 or from 1 to 0 is
                                                // reported; a move to or from in session (2)
                                                // produces no notice.
                                                if (strHostStatus == "1" && machineStatus.ToString() == "0")
                                                {
                                                    ChangeList.Add(strHost, "Online");
                                                }
                                                else if (strHostStatus == "0" && machineStatus.ToString() == "1")
                                                {
                                                    ChangeList.Add(strHost.ToString(), "Offline");
                                                }
                                                break;
                                            }
                                        }

                                        // A host missing from the previous list is reported by its
                                        // current state: 1 as Online, 0 as Offline. A new host in
                                        // session is not reported.
                                        if (!found)
                                        {
                                            if (strHostStatus == "1")
                                            {
                                                ChangeList.Add(strHost, "Online");
                                            }
                                            else if (strHostStatus == "0")
                                            {
                                                ChangeList.Add(strHost, "Offline");
                                            }
                                        }
                                    }

                                    if (strHostStatus.Trim().Equals("1"))
                                    {
                                        // Own-computer test, identical to the full populate.
                                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                            && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            // As in the full populate, EnableFound is only ever
                                            // set to true here.
                                            EnableFound = true;

                                            HostListData OnlineHost = new HostListData();
                                            OnlineHost.MachineIcon = this.GetMachineIcon(sysImage, 1);
                                            OnlineHost.GridBgColour = "#FFFFFF";
                                            OnlineHost.ConnectionStatus = "You’re on this computer!";
                                            OnlineHost.ConnectionStatusColor = "#145f8e";
                                            OnlineHost.GridHeight = 80;
                                            OnlineHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                            OnlineHost.SelfComputer = System.Windows.Visibility.Visible;
                                            OnlineHost.MachineName = strHost;
                                            OnlineHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            OnlineHost.HostVersion = strVersion;
                                            OnlineHost.HostOSDetail = strOSType;
                                            OnlineHost.UserTopic = strUsername;
                                            OnlineHost.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                            OnlineHost.IsOnline = true;
                                            OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                            OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            OnlineHost.MachineStatus = 1;                                            
                                            OnlineHost.AllowPasswordChange = flag1;
                                            if (flag1 == "1")
                                            {
                                                OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Collapsed;
                                            }
                                            OnlineHost.MachineID = strMachineID;
                                            OnlineHost.MachineOS = hostOSType;
                                            OnlineHost.HostIPAddress = strHostIPAddress;
                                            OnlineHost.BlockMessage = strBlock;
                                            OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            OnlineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                            OnlineHost.HostProxyAddress = strHostProxy;

                                            // The own online entry goes first in onlineList,
                                            // unless a replayed own entry with the same name is
                                            // already there.
                                            if (!onlineList.Any(a => a.MachineName == OnlineHost.MachineName))
                                            {
                                                onlineList.Add(OnlineHost);
                                            }

                                            num_online_hosts++;
                                            ChangeList.Remove(strHost);
                                            // Own computer online: its notice, if one was just
                                            // added, is taken back out before this flag is set, so
                                            // its coming online is never reported.
                                            bSelfCompterOnline = true;
                                        }
                                        else
                                        {
                                            // Plain copy for onlineList, with remembered key and
                                            // capability flags from this entry's version and OS
                                            // type.
                                            HostListData OnlineHost = new HostListData();
                                            OnlineHost.MachineIcon = this.GetMachineIcon(sysImage, 1);
                                            OnlineHost.GridBgColour = "#FFFFFF";
                                            OnlineHost.MachineName = strHost;
                                            OnlineHost.IsOnline = true;
                                            if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                            {
                                                string remPwd = string.Empty;
                                                if (outData.Count > 0)
                                                {
                                                    outData.TryGetValue(strHost, out remPwd);
                                                    if (!string.IsNullOrEmpty(remPwd))
                                                    {
                                                        OnlineHost.HostKey = remPwd;
                                                    }
                                                }
                                            }
                                            OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                            OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            OnlineHost.MachineStatus = 1;
                                            OnlineHost.AllowPasswordChange = flag1;
                                            if (flag1 == "1")
                                            {
                                                OnlineHost.ShowKeyButton = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                OnlineHost.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                            }
                                            OnlineHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            OnlineHost.HostVersion = strVersion;
                                            OnlineHost.HostOSDetail = strOSType;
                                            OnlineHost.UserTopic = strUsername;
                                            OnlineHost.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                            OnlineHost.MachineOS = hostOSType;
                                            OnlineHost.MachineID = strMachineID;
                                            OnlineHost.HostIPAddress = strHostIPAddress;
                                            OnlineHost.HostProxyAddress = strHostProxy;
                                            OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);

                                            // Dropped if a replayed online entry with the same
                                            // name is already in the list.
                                            if (!OnlineHostList1.Any(a => a.MachineName == OnlineHost.MachineName))
                                            {
                                                OnlineHostList1.Add(OnlineHost);
                                            }

                                            // Badged copy for CompleteList under the same
                                            // first-entry-per-name rule.
                                            HostListData OnlineHost2 = new HostListData();
                                            OnlineHost2.MachineIcon = this.GetMachineIcon(sysImage, 1);
                                            OnlineHost2.GridBgColour = "#FFFFFF";
                                            OnlineHost2.MachineName = strHost;
                                            OnlineHost2.IsOnline = true;
                                            if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                            {
                                                string remPwd = string.Empty;
                                                if (outData.Count > 0)
                                                {
                                                    outData.TryGetValue(strHost, out remPwd);
                                                    if (!string.IsNullOrEmpty(remPwd))
                                                    {
                                                        OnlineHost2.HostKey = remPwd;
                                                    }
                                                }
                                            }
                                            OnlineHost2.ArrowIcon = "/Resources/downarrow.png";
                                            OnlineHost2.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            OnlineHost2.MachineStatus = 1;
                                            OnlineHost2.AllowPasswordChange = flag1;
                                            if (flag1 == "1")
                                            {
                                                OnlineHost2.ShowKeyButton = System.Windows.Visibility.Visible;
                                            }
                                            else
                                            {
                                                OnlineHost2.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                            }

                                            OnlineHost2.MachineOS = hostOSType;
                                            OnlineHost2.MachineID = strMachineID;
                                            OnlineHost2.HostOSDetail = strOSType;
                                            OnlineHost2.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            OnlineHost2.HostVersion = strVersion;
                                            OnlineHost2.UserTopic = strUsername;
                                            OnlineHost2.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                            OnlineHost2.HostIPAddress = strHostIPAddress;
                                            OnlineHost2.ShowState = System.Windows.Visibility.Visible;
                                            OnlineHost2.StateColour = "#35ac19";
                                            OnlineHost2.DisplayState = "Online";
                                            OnlineHost2.BlockMessage = strBlock;
                                            OnlineHost2.HostProxyAddress = strHostProxy;
                                            OnlineHost2.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            OnlineHost2.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            if (!OnlineHostList.Any(a => a.MachineName == OnlineHost2.MachineName))
                                            {
                                                OnlineHostList.Add(OnlineHost2);
                                            }
                                        }

                                        num_online_hosts++;
                                    }
                                    else if (strHostStatus.Trim().Equals("2"))
                                    {
                                        // Own-computer test for an in-session host from
                                        // host_details.
                                        if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                           && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            EnableFound = true;

                                            HostListData InsessionHost = new HostListData();
                                            InsessionHost.MachineIcon = GetMachineIcon(sysImage, 2);
                                            InsessionHost.GridBgColour = "#FFFFFF";
                                            InsessionHost.ConnectionStatus = "You’re on this computer!";
                                            InsessionHost.ConnectionStatusColor = "#145f8e";
                                            InsessionHost.GridHeight = 80;
                                            InsessionHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                            InsessionHost.SelfComputer = System.Windows.Visibility.Visible;
                                            InsessionHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            InsessionHost.HostVersion = strVersion;
                                            InsessionHost.HostOSDetail = strOSType;
                                            InsessionHost.UserTopic = strUsername;                                            
                                            InsessionHost.MachineName = strHost;
                                            InsessionHost.IsOnline = false;
                                            InsessionHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                            InsessionHost.MachineStatus = 2;
                                            InsessionHost.MachineID = strMachineID;
                                            InsessionHost.MachineOS = hostOSType;
                                            InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            InsessionHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                            InsessionHost.HostProxyAddress = strHostProxy;
                                            InsessionHost.BlockMessage = strBlock;
                                            if (!inSessionList.Any(a => a.MachineName == InsessionHost.MachineName))
                                            {
                                                inSessionList.Add(InsessionHost);
                                            }

                                            num_insession_hosts++;
                                            // Own computer in session: bSelfCompterOnline is set
                                            // false.
                                            bSelfCompterOnline = false;
                                        }
                                        else
                                        {
                                            HostListData InsessionHost = new HostListData();
                                            InsessionHost.MachineIcon = GetMachineIcon(sysImage, 2);
                                            InsessionHost.GridBgColour = "#FFFFFF";
                                            InsessionHost.MachineName = strHost;
                                            InsessionHost.IsOnline = false;
                                            InsessionHost.EndSessionIcon = "/Resources/endsession.png";
                                            InsessionHost.ArrowToolTip = "End Session";
                                            // The end-session control here follows
                                            // CheckForEndSession, unlike replayed in-session
                                            // entries.
                                            InsessionHost.ShowEndSession = CheckForEndSession(intHostVersion, hostOSType);
                                            InsessionHost.MachineStatus = 2;
                                            InsessionHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            InsessionHost.HostVersion = strVersion;
                                            InsessionHost.HostOSDetail = strOSType;
                                            InsessionHost.UserTopic = strUsername;
                                            InsessionHost.MachineOS = hostOSType;
                                            InsessionHost.MachineID = strMachineID;
                                            InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            if (!InSessionHostList1.Any(a => a.MachineName == InsessionHost.MachineName))
                                            {
                                                InSessionHostList1.Add(InsessionHost);
                                            }

                                            HostListData InsessionHost2 = new HostListData();
                                            InsessionHost2.MachineIcon = GetMachineIcon(sysImage, 2);
                                            InsessionHost2.GridBgColour = "#FFFFFF";
                                            InsessionHost2.MachineName = strHost;
                                            InsessionHost2.IsOnline = false;
                                            InsessionHost2.EndSessionIcon = "/Resources/endsession.png";
                                            InsessionHost2.ArrowToolTip = "End Session";
                                            InsessionHost2.ShowEndSession = CheckForEndSession(intHostVersion, hostOSType);
                                            InsessionHost2.MachineStatus = 2;
                                            InsessionHost2.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                            InsessionHost2.HostVersion = strVersion;
                                            InsessionHost2.HostOSDetail = strOSType;
                                            InsessionHost2.UserTopic = strUsername;
                                            InsessionHost2.MachineOS = hostOSType;
                                            InsessionHost2.MachineID = strMachineID;

                                            InsessionHost2.ShowState = System.Windows.Visibility.Visible;
                                            InsessionHost2.StateColour = "#3b90c8";
                                            InsessionHost2.DisplayState = "In Session";
                                            InsessionHost2.HostProxyAddress = strHostProxy;
                                            InsessionHost2.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                            InsessionHost2.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                            InsessionHost2.BlockMessage = strBlock;
                                            if (!InSessionHostList.Any(a => a.MachineName == InsessionHost2.MachineName))
                                            {
                                                InSessionHostList.Add(InsessionHost2);
                                            }
                                            // Set after the Add; it still reaches the listed
                                            // object because the list holds the same reference.
                                            InsessionHost2.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        }

                                        num_insession_hosts++;
                                    }
                                    else if (strHostStatus.Trim().Equals("0"))
                                    {
                                        // Offline own computer: only the user and description must
                                        // match.
                                        if (userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            EnableFound = true;
                                        }

                                        HostListData OfflineHost = new HostListData();
                                        OfflineHost.MachineIcon = GetMachineIcon(sysImage, 3);
                                        OfflineHost.HDColour = "#5d5d5d";
                                        OfflineHost.GridBgColour = "#FFFFFF";
                                        OfflineHost.IsOnline = false;
                                        OfflineHost.MachineName = strHost;
                                        OfflineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                       
                                        OfflineHost.HostVersion = strVersion;
                                        OfflineHost.UserTopic = strUsername;
                                        OfflineHost.MachineStatus = 0;
                                        OfflineHost.HostOSDetail = strOSType;
                                        OfflineHost.MachineID = strMachineID;
                                        OfflineHost.MachineOS = hostOSType;
                                        OfflineHost.BlockMessage = strBlock;
                                        OfflineHost.HostProxyAddress = strHostProxy;
                                        OfflineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                        OfflineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                        OfflineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        // WOL option only for a non-blank wol value.
                                        if (!string.IsNullOrEmpty(strWOL.Trim()))
                                        {
                                            OfflineHost.WOLEnabled = System.Windows.Visibility.Visible;
                                            OfflineHost.WOLString = strWOL;
                                        }

                                        // First offline entry per name is kept.
                                        if (!OfflineHostList.Any(a => a.MachineName == OfflineHost.MachineName))
                                        {
                                            OfflineHostList.Add(OfflineHost);
                                        }

                                        num_offline_hosts++;

                                        // When the local service is configured (type 2 or 3) but
                                        // not started, the own computer's change notice on this
                                        // offline branch is removed, so it is not reported.
                                        if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                        {
                                            if (ini.Read("ServiceStarted", "General Settings").Trim() == "0" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                            {
                                                ChangeList.Remove(strHost);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RPCSuiteLog.WriteLogFile("Host entry skipped: " + ex.Message);
                                }
                            }

                            // Removal pass: each host in the previous list whose trimmed name
                            // matches none of the new host names is reported as Removed. It runs
                            // outside the per-host try, so a duplicate ChangeList key here reaches
                            // the ArgumentException handler below and triggers the cache rewrite.
                            if (dictionary2 != null)
                            {
                                foreach (var host in JSONentitity2 as object[])
                                {
                                    object machineName = new object();
                                    ((Dictionary<string, object>)host).TryGetValue("host_name", out machineName);

                                    bool found = false;
                                    foreach (var host1 in JSONentitity1 as object[])
                                    {
                                        object machineName1 = new object();
                                        ((Dictionary<string, object>)host1).TryGetValue("host_name", out machineName1);
                                        // Both names are trimmed here, so names differing only by
                                        // surrounding spaces count as the same host for removal.
                                        if (machineName1.ToString().Trim() == machineName.ToString().Trim())
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        ChangeList.Add(machineName.ToString().Trim(), "Removed");
                                    }
                                }
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        // Recovery for a parse failure or for the duplicate notice above.
                        // EnableFound is set, and the per-user cache file is rewritten from
                        // App.LastReadHostList under the same rules as in
                        // PopulateAndDisplayHostList.
                        EnableFound = true;
                        RPCSuiteLog.WriteLogFile("CLEARING HOST LIST FILE - INCORRECT STRING");
                        string username = ini.Read("Username", "DesktopIconClick");
                        string usernameBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
                        // No Hosts when the last list had an empty host_details array; otherwise a
                        // non-blank last list is written back. A blank last list leaves the file
                        // alone.
                        if (App.LastReadHostList.Contains("host_details\":[]"))
                        {
                            if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                            }

                            lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                            {
                                using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                                {
                                    sw.WriteLine("No Hosts");
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                        {
                            if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                            }

                            lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                            {
                                using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                                {
                                    sw.WriteLine(App.LastReadHostList);
                                }
                            }
                        }
                    }                    
                }
                else
                {
                    //Parsing the currentHostListString
                    try
                    {
                        // No new list: every host of the previous list is reported Removed, with
                        // names trimmed. The replayed entries still fill the lists.
                        JavaScriptSerializer serialize = new JavaScriptSerializer();
                        serialize.MaxJsonLength = int.MaxValue;
                        ICollection dictionary = serialize.DeserializeObject(App.LastReadHostList) as ICollection;
                        object JSONentitity = new object();
                        if (dictionary != null)
                        {
                            foreach (KeyValuePair<string, object> hostEntity in dictionary)
                            {
                                if (hostEntity.Key.ToLower() == "host_details")
                                {
                                    JSONentitity = hostEntity.Value;
                                    break;
                                }
                            }
                        }

                        // Only a previous list that parsed to a collection produces notices;
                        // otherwise ChangeList is left unchanged.
                        if (dictionary != null)
                        {
                            foreach (var host in JSONentitity as object[])
                            {
                                object machineName = new object();
                                ((Dictionary<string, object>)host).TryGetValue("host_name", out machineName);

                                // A name already in ChangeList makes Add throw ArgumentException,
                                // which the handler below catches.
                                ChangeList.Add(machineName.ToString().Trim(), "Removed");
                            }
                        }
                    }
                    catch (ArgumentException)
                    {
                        EnableFound = true;
                        RPCSuiteLog.WriteLogFile("CLEARING HOST LIST FILE - INCORRECT STRING");
                        string username = ini.Read("Username", "DesktopIconClick");
                        string usernameBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
                        if (App.LastReadHostList.Contains("host_details\":[]"))
                        {
                            if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                            }

                            lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                            {
                                using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                                {
                                    sw.WriteLine("No Hosts");
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                        {
                            if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                            }

                            lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                            {
                                using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                                {
                                    sw.WriteLine(App.LastReadHostList);
                                }
                            }
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(newHostList))
            {
                // New-account path: the same comparison and entry building as above, without the
                // replay, so only host_details entries reach the lists.
                try
                {
                    JavaScriptSerializer serialize1 = new JavaScriptSerializer();
                    serialize1.MaxJsonLength = int.MaxValue;
                    ICollection dictionary1 = serialize1.DeserializeObject(newHostList) as ICollection;
                    // The previous list is parsed here as well; a malformed one sends control to
                    // the recovery handler, and no entry is built.
                    ICollection dictionary2 = serialize1.DeserializeObject(App.LastReadHostList) as ICollection;
                    object JSONentitity1 = new object();
                    int count1 = 0;
                    foreach (KeyValuePair<string, object> hostEntity1 in dictionary1)
                    {
                        if (hostEntity1.Key.ToLower() == "host_details")
                        {
                            JSONentitity1 = hostEntity1.Value;
                            count1 = ((object[])hostEntity1.Value).Length;
                            break;
                        }
                    }

                    object JSONentitity2 = new object();

                    if (dictionary2 != null)
                    {
                        foreach (KeyValuePair<string, object> hostEntity in dictionary2)
                        {
                            if (hostEntity.Key.ToLower() == "host_details")
                            {
                                JSONentitity2 = hostEntity.Value;
                                break;
                            }
                        }
                    }

                    // A missing host_details key leaves count1 at 0, which skips both the entry
                    // loop and the removal pass.
                    if (JSONentitity1 != null && count1 > 0)
                    {
                        for (int i = 0; i < count1; i++)
                        {
                            int sysImage = 0;
                            try
                            {
                                // Non-object entries are skipped through the per-host catch.
                                Dictionary<string, object> currObj = ((object[])JSONentitity1)[i] as Dictionary<string, object>;
                                object HostName = new object();
                                string strHost = string.Empty;
                                currObj.TryGetValue("host_name", out HostName);
                                strHost = HostName.ToString();
                                object Version = new object();
                                string strVersion = string.Empty;
                                currObj.TryGetValue("version", out Version);
                                strVersion = Version.ToString();
                                int intHostVersion = 0;
                                try
                                {
                                    intHostVersion = Convert.ToInt32(strVersion.Replace(".", ""));
                                }
                                catch (Exception exv)
                                {
                                    RPCSuiteLog.WriteLogFile("Couldnot convert version: " + exv.Message);
                                }

                                object MachineID = new object();
                                string strMachineID = string.Empty;
                                currObj.TryGetValue("machine_id", out MachineID);
                                strMachineID = MachineID.ToString();

                                object HostOSType = new object();
                                string strHostOSType = string.Empty;
                                int hostOSType = 1;
                                currObj.TryGetValue("host_os", out HostOSType);
                                strHostOSType = HostOSType.ToString();
                                if (strHostOSType.Trim().Equals("2"))
                                {
                                    hostOSType = 2;
                                    sysImage = 1;
                                }
                                else if (strHostOSType.Trim().Equals("3"))
                                {
                                    hostOSType = 3;
                                }
                                else if (strHostOSType.Trim().Equals("4"))
                                {
                                    hostOSType = 4;
                                }

                                object HostStatus = new object();
                                string strHostStatus = string.Empty;
                                currObj.TryGetValue("host_status", out HostStatus);
                                strHostStatus = HostStatus.ToString();

                                object Username = new object();
                                string strUsername = string.Empty;
                                currObj.TryGetValue("username", out Username);
                                strUsername = Username.ToString();

                                object HostOS = new object();
                                string strOSType = string.Empty;
                                currObj.TryGetValue("host_os_version", out HostOS);
                                strOSType = HostOS.ToString();

                                object wol = new object();
                                string strWOL = string.Empty;
                                currObj.TryGetValue("wol", out wol);
                                strWOL = wol.ToString();

                                object block = new object();
                                string strBlock = string.Empty;
                                if (currObj.TryGetValue("block", out block))
                                {
                                    strBlock = block.ToString();
                                }

                                object hostIPAddress = new object();
                                string strHostIPAddress = string.Empty;
                                if (currObj.TryGetValue("host_ip", out hostIPAddress))
                                {
                                    strHostIPAddress = hostIPAddress.ToString();
                                }

                                object hostProxy = new object();
                                string strHostProxy = string.Empty;
                                if (currObj.TryGetValue("proxy", out hostProxy))
                                {
                                    strHostProxy = hostProxy.ToString();
                                }

                                object sessionStartTime = new object();
                                string strStartTime = string.Empty;
                                if (currObj.TryGetValue("viewer_last_session_time", out sessionStartTime))
                                {
                                    strStartTime = sessionStartTime.ToString();
                                }

                                object sessionEndTime = new object();
                                string strEndTime = string.Empty;
                                if (currObj.TryGetValue("viewer_session_close_time", out sessionEndTime))
                                {
                                    strEndTime = sessionEndTime.ToString();
                                }

                                object allowPasswordChange = new object();
                                string flag1 = string.Empty;
                                if (currObj.TryGetValue("flag1", out allowPasswordChange))
                                {
                                    flag1 = allowPasswordChange.ToString();
                                }

                                // Change check before the entry is built; a duplicate ChangeList
                                // key skips the whole entry through the per-host catch.
                                if (dictionary2 != null)
                                {
                                    bool found = false;
                                    foreach (var host in JSONentitity2 as object[])
                                    {
                                        object machineName = new object();
                                        object machineStatus = new object();
                                        ((Dictionary<string, object>)host).TryGetValue("host_name", out machineName);
                                        ((Dictionary<string, object>)host).TryGetValue("host_status", out machineStatus);
                                        if (strHost == machineName.ToString())
                                        {
                                            found = true;
                                            // Only 0-to-1 and 1-to-0 changes produce notices;
                                            // in-session states are ignored.
                                            if (strHostStatus == "1" && machineStatus.ToString() == "0")
                                            {
                                                ChangeList.Add(strHost, "Online");
                                            }
                                            else if (strHostStatus == "0" && machineStatus.ToString() == "1")
                                            {
                                                ChangeList.Add(strHost.ToString(), "Offline");
                                            }
                                            break;
                                        }
                                    }

                                    // Hosts new to the list are reported by current state, online
                                    // or offline only.
                                    if (!found)
                                    {
                                        if (strHostStatus == "1")
                                        {
                                            ChangeList.Add(strHost, "Online");
                                        }
                                        else if (strHostStatus == "0")
                                        {
                                            ChangeList.Add(strHost, "Offline");
                                        }
                                    }
                                }

                                if (strHostStatus.Trim().Equals("1"))
                                {
                                    // Own-computer test, unchanged from the other paths.
                                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                        && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                    {
                                        EnableFound = true;

                                        HostListData OnlineHost = new HostListData();
                                        OnlineHost.MachineIcon = this.GetMachineIcon(sysImage, 1);
                                        OnlineHost.GridBgColour = "#FFFFFF";
                                        OnlineHost.ConnectionStatus = "You’re on this computer!";
                                        OnlineHost.ConnectionStatusColor = "#145f8e";
                                        OnlineHost.GridHeight = 80;
                                        OnlineHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                        OnlineHost.SelfComputer = System.Windows.Visibility.Visible;
                                        OnlineHost.MachineName = strHost;
                                        OnlineHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                        OnlineHost.HostVersion = strVersion;
                                        OnlineHost.HostOSDetail = strOSType;
                                        OnlineHost.UserTopic = strUsername;
                                        OnlineHost.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                        OnlineHost.IsOnline = true;
                                        OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                        OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                        OnlineHost.MachineStatus = 1;
                                        OnlineHost.AllowPasswordChange = flag1;
                                        if (flag1 == "1")
                                        {
                                            OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Visible;
                                        }
                                        else
                                        {
                                            OnlineHost.ShowSelfKeyButton = System.Windows.Visibility.Collapsed;
                                        }
                                        OnlineHost.MachineID = strMachineID;
                                        OnlineHost.MachineOS = hostOSType;
                                        OnlineHost.HostIPAddress = strHostIPAddress;
                                        OnlineHost.HostProxyAddress = strHostProxy;
                                        OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                        OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                        OnlineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        OnlineHost.BlockMessage = strBlock;

                                        if (!onlineList.Any(a => a.MachineName == OnlineHost.MachineName))
                                        {
                                            onlineList.Add(OnlineHost);
                                        }

                                        num_online_hosts++;
                                        // The own computer coming online is never reported.
                                        ChangeList.Remove(strHost);
                                        bSelfCompterOnline = true;
                                    }
                                    else
                                    {
                                        // Plain online copy with remembered key, for onlineList.
                                        HostListData OnlineHost = new HostListData();
                                        OnlineHost.MachineIcon = this.GetMachineIcon(sysImage, 1);
                                        OnlineHost.GridBgColour = "#FFFFFF";
                                        OnlineHost.MachineName = strHost;
                                        OnlineHost.IsOnline = true;
                                        if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                        {
                                            string remPwd = string.Empty;
                                            if (outData.Count > 0)
                                            {
                                                outData.TryGetValue(strHost, out remPwd);
                                                if (!string.IsNullOrEmpty(remPwd))
                                                {
                                                    OnlineHost.HostKey = remPwd;
                                                }
                                            }
                                        }
                                        OnlineHost.ArrowIcon = "/Resources/downarrow.png";
                                        OnlineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                        OnlineHost.MachineStatus = 1;
                                        OnlineHost.AllowPasswordChange = flag1;
                                        if (flag1 == "1")
                                        {
                                            OnlineHost.ShowKeyButton = System.Windows.Visibility.Visible;
                                        }
                                        else
                                        {
                                            OnlineHost.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                        }
                                        OnlineHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                        OnlineHost.HostVersion = strVersion;
                                        OnlineHost.UserTopic = strUsername;
                                        OnlineHost.HostOSDetail = strOSType;
                                        OnlineHost.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                        OnlineHost.MachineOS = hostOSType;
                                        OnlineHost.MachineID = strMachineID;
                                        OnlineHost.HostIPAddress = strHostIPAddress;
                                        OnlineHost.HostProxyAddress = strHostProxy;
                                        OnlineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                        OnlineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);

                                        if (!OnlineHostList1.Any(a => a.MachineName == OnlineHost.MachineName))
                                        {
                                            OnlineHostList1.Add(OnlineHost);
                                        }

                                        // Badged online copy for CompleteList.
                                        HostListData OnlineHost2 = new HostListData();
                                        OnlineHost2.MachineIcon = this.GetMachineIcon(sysImage, 1);
                                        OnlineHost2.GridBgColour = "#FFFFFF";
                                        OnlineHost2.MachineName = strHost;
                                        OnlineHost2.IsOnline = true;
                                        if (ini.Read("RememberKey", "Advanced Settings") == "1")
                                        {
                                            string remPwd = string.Empty;
                                            if (outData.Count > 0)
                                            {
                                                outData.TryGetValue(strHost, out remPwd);
                                                if (!string.IsNullOrEmpty(remPwd))
                                                {
                                                    OnlineHost2.HostKey = remPwd;
                                                }
                                            }
                                        }
                                        OnlineHost2.ArrowIcon = "/Resources/downarrow.png";
                                        OnlineHost2.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                        OnlineHost2.MachineStatus = 1;
                                        OnlineHost2.AllowPasswordChange = flag1;
                                        if (flag1 == "1")
                                        {
                                            OnlineHost2.ShowKeyButton = System.Windows.Visibility.Visible;
                                        }
                                        else
                                        {
                                            OnlineHost2.ShowKeyButton = System.Windows.Visibility.Collapsed;
                                        }

                                        OnlineHost2.MachineOS = hostOSType;
                                        OnlineHost2.MachineID = strMachineID;
                                        OnlineHost2.HostOSDetail = strOSType;
                                        OnlineHost2.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                        OnlineHost2.HostVersion = strVersion;
                                        OnlineHost2.UserTopic = strUsername;
                                        OnlineHost2.AllowRename = CheckForRenameSupport(intHostVersion, hostOSType);
                                        OnlineHost2.HostIPAddress = strHostIPAddress;
                                        OnlineHost2.ShowState = System.Windows.Visibility.Visible;
                                        OnlineHost2.StateColour = "#35ac19";
                                        OnlineHost2.DisplayState = "Online";
                                        OnlineHost2.HostProxyAddress = strHostProxy;
                                        OnlineHost2.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                        OnlineHost2.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                        OnlineHost2.BlockMessage = strBlock;
                                        if (!OnlineHostList.Any(a => a.MachineName == OnlineHost2.MachineName))
                                        {
                                            OnlineHostList.Add(OnlineHost2);
                                        }
                                    }

                                    num_online_hosts++;
                                }
                                else if (strHostStatus.Trim().Equals("2"))
                                {
                                    // Own-computer test for an in-session host on the new-account
                                    // path.
                                    if ((ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                       && ini.Read("ServiceStarted", "General Settings").Trim() == "1" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                    {
                                        EnableFound = true;

                                        HostListData InsessionHost = new HostListData();
                                        InsessionHost.MachineIcon = GetMachineIcon(sysImage, 2);
                                        InsessionHost.GridBgColour = "#FFFFFF";
                                        InsessionHost.ConnectionStatus = "You’re on this computer!";
                                        InsessionHost.ConnectionStatusColor = "#145f8e";
                                        InsessionHost.GridHeight = 80;
                                        InsessionHost.ShowConnectionStatus = System.Windows.Visibility.Collapsed;
                                        InsessionHost.SelfComputer = System.Windows.Visibility.Visible;
                                        InsessionHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                        InsessionHost.HostVersion = strVersion;
                                        InsessionHost.HostOSDetail = strOSType;
                                        InsessionHost.UserTopic = strUsername;
                                        InsessionHost.MachineName = strHost;
                                        InsessionHost.IsOnline = false;
                                        InsessionHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;
                                        InsessionHost.MachineStatus = 2;
                                        InsessionHost.MachineID = strMachineID;
                                        InsessionHost.MachineOS = hostOSType;
                                        InsessionHost.HostProxyAddress = strHostProxy;
                                        InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                        InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                        InsessionHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        InsessionHost.BlockMessage = strBlock;
                                        if (!inSessionList.Any(a => a.MachineName == InsessionHost.MachineName))
                                        {
                                            inSessionList.Add(InsessionHost);
                                        }

                                        num_insession_hosts++;
                                        // Own computer in session: not online.
                                        bSelfCompterOnline = false;
                                    }
                                    else
                                    {
                                        HostListData InsessionHost = new HostListData();
                                        InsessionHost.MachineIcon = GetMachineIcon(sysImage, 2);
                                        InsessionHost.GridBgColour = "#FFFFFF";
                                        InsessionHost.MachineName = strHost;
                                        InsessionHost.IsOnline = false;
                                        InsessionHost.EndSessionIcon = "/Resources/endsession.png";
                                        InsessionHost.ArrowToolTip = "End Session";
                                        // End-session control follows version, OS type and
                                        // sub-user state.
                                        InsessionHost.ShowEndSession = CheckForEndSession(intHostVersion, hostOSType);
                                        InsessionHost.MachineStatus = 2;
                                        InsessionHost.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                        InsessionHost.HostVersion = strVersion;
                                        InsessionHost.HostOSDetail = strOSType;
                                        InsessionHost.UserTopic = strUsername;
                                        InsessionHost.MachineOS = hostOSType;
                                        InsessionHost.MachineID = strMachineID;
                                        InsessionHost.HostProxyAddress = strHostProxy;
                                        InsessionHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                        InsessionHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                        if (!InSessionHostList1.Any(a => a.MachineName == InsessionHost.MachineName))
                                        {
                                            InSessionHostList1.Add(InsessionHost);
                                        }

                                        HostListData InsessionHost2 = new HostListData();
                                        InsessionHost2.MachineIcon = GetMachineIcon(sysImage, 2);
                                        InsessionHost2.GridBgColour = "#FFFFFF";
                                        InsessionHost2.MachineName = strHost;
                                        InsessionHost2.IsOnline = false;
                                        InsessionHost2.EndSessionIcon = "/Resources/endsession.png";
                                        InsessionHost2.ArrowToolTip = "End Session";
                                        InsessionHost2.ShowEndSession = CheckForEndSession(intHostVersion, hostOSType);
                                        InsessionHost2.MachineStatus = 2;
                                        InsessionHost2.SupportsIntegratedSound = CheckForSoundSupport(intHostVersion, hostOSType);
                                        InsessionHost2.HostVersion = strVersion;
                                        InsessionHost2.HostOSDetail = strOSType;
                                        InsessionHost2.UserTopic = strUsername;
                                        InsessionHost2.MachineOS = hostOSType;
                                        InsessionHost2.MachineID = strMachineID;

                                        InsessionHost2.ShowState = System.Windows.Visibility.Visible;
                                        InsessionHost2.StateColour = "#3b90c8";
                                        InsessionHost2.DisplayState = "In Session";
                                        InsessionHost2.HostProxyAddress = strHostProxy;
                                        InsessionHost2.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                        InsessionHost2.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                        InsessionHost2.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                        InsessionHost2.BlockMessage = strBlock;
                                        if (!InSessionHostList.Any(a => a.MachineName == InsessionHost2.MachineName))
                                        {
                                            InSessionHostList.Add(InsessionHost2);
                                        }
                                    }

                                    num_insession_hosts++;

                                    // On this path the check for a configured but not started
                                    // service sits in the in-session branch; on the
                                    // existing-account path it follows the offline branch.
                                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                                    {
                                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "0" && userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                        {
                                            ChangeList.Remove(strHost);
                                        }
                                    }
                                }
                                else if (strHostStatus.Trim().Equals("0"))
                                {
                                    // Offline own computer: user and description must match;
                                    // service settings are not consulted.
                                    if (userId.Trim() == hostNameNow.Trim() && hostName.Trim() == strHost.Trim())
                                    {
                                        EnableFound = true;
                                    }

                                    HostListData OfflineHost = new HostListData();
                                    OfflineHost.MachineIcon = GetMachineIcon(sysImage, 3);
                                    OfflineHost.HDColour = "#5d5d5d";
                                    OfflineHost.GridBgColour = "#FFFFFF";
                                    OfflineHost.IsOnline = false;
                                    OfflineHost.MachineName = strHost;
                                    OfflineHost.ShowArrowIcon = System.Windows.Visibility.Collapsed;

                                    OfflineHost.HostVersion = strVersion;
                                    OfflineHost.UserTopic = strUsername;
                                    OfflineHost.MachineStatus = 0;
                                    OfflineHost.HostOSDetail = strOSType;
                                    OfflineHost.MachineID = strMachineID;
                                    OfflineHost.MachineOS = hostOSType;
                                    OfflineHost.BlockMessage = strBlock;
                                    OfflineHost.HostProxyAddress = strHostProxy;
                                    OfflineHost.HostLastAccessStartTime = GetFormattedDateTime(strStartTime);
                                    OfflineHost.HostLastAccessEndTime = GetFormattedDateTime(strEndTime);
                                    OfflineHost.ShowConnectButton = System.Windows.Visibility.Collapsed;
                                    // WOL option only for a non-blank wol value.
                                    if (!string.IsNullOrEmpty(strWOL.Trim()))
                                    {
                                        OfflineHost.WOLEnabled = System.Windows.Visibility.Visible;
                                        OfflineHost.WOLString = strWOL;
                                    }

                                    // First offline entry per name is kept.
                                    if (!OfflineHostList.Any(a => a.MachineName == OfflineHost.MachineName))
                                    {
                                        OfflineHostList.Add(OfflineHost);
                                    }

                                    num_offline_hosts++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing entry is logged and skipped; the loop continues.
                                RPCSuiteLog.WriteLogFile("Host entry skipped: " + ex.Message);
                            }
                        }

                        // Same removal pass as on the existing-account path; a duplicate notice
                        // here reaches the ArgumentException handler.
                        if (dictionary2 != null)
                        {
                            foreach (var host in JSONentitity2 as object[])
                            {
                                object machineName = new object();
                                ((Dictionary<string, object>)host).TryGetValue("host_name", out machineName);

                                bool found = false;
                                foreach (var host1 in JSONentitity1 as object[])
                                {
                                    object machineName1 = new object();
                                    ((Dictionary<string, object>)host1).TryGetValue("host_name", out machineName1);
                                    // Trimmed comparison, as in the other removal passes.
                                    if (machineName1.ToString().Trim() == machineName.ToString().Trim())
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    ChangeList.Add(machineName.ToString().Trim(), "Removed");
                                }
                            }
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // Same recovery and cache rewrite as the other handlers.
                    EnableFound = true;
                    RPCSuiteLog.WriteLogFile("CLEARING HOST LIST FILE - INCORRECT STRING");
                    string username = ini.Read("Username", "DesktopIconClick");
                    string usernameBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
                    if (App.LastReadHostList.Contains("host_details\":[]"))
                    {
                        if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                        {
                            System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                        }

                        lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                        {
                            using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                sw.WriteLine("No Hosts");
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                    {
                        if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                        {
                            System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                        }

                        lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                        {
                            using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                sw.WriteLine(App.LastReadHostList);
                            }
                        }
                    }
                }
            }
            else
            {
                //Parsing the currentHostListString
                try
                {
                    // No new list on a new account: as on the other path, every previous host
                    // becomes Removed.
                    JavaScriptSerializer serialize = new JavaScriptSerializer();
                    serialize.MaxJsonLength = int.MaxValue;
                    ICollection dictionary = serialize.DeserializeObject(App.LastReadHostList) as ICollection;
                    object JSONentitity = new object();
                    if (dictionary != null)
                    {
                        foreach (KeyValuePair<string, object> hostEntity in dictionary)
                        {
                            if (hostEntity.Key.ToLower() == "host_details")
                            {
                                JSONentitity = hostEntity.Value;
                                break;
                            }
                        }
                    }

                    if (dictionary != null)
                    {
                        foreach (var host in JSONentitity as object[])
                        {
                            object machineName = new object();
                            ((Dictionary<string, object>)host).TryGetValue("host_name", out machineName);

                            ChangeList.Add(machineName.ToString().Trim(), "Removed");
                        }
                    }
                }
                catch (Exception ex)
                {
                    EnableFound = true;
                    RPCSuiteLog.WriteLogFile("CLEARING HOST LIST FILE - INCORRECT STRING: " + ex.Message);
                    string username = ini.Read("Username", "DesktopIconClick");
                    string usernameBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username));
                    // No Hosts for an empty previous host_details array; otherwise a non-blank
                    // previous list is written back as it is.
                    if (App.LastReadHostList.Contains("host_details\":[]"))
                    {
                        if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                        {
                            System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                        }

                        lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                        {
                            using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                sw.WriteLine("No Hosts");
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(App.LastReadHostList.Trim()))
                    {
                        if (System.IO.File.Exists(App.dataPath + usernameBase64 + ".rpc"))
                        {
                            System.IO.File.Delete(App.dataPath + usernameBase64 + ".rpc");
                        }

                        lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                        {
                            using (StreamWriter sw = new StreamWriter(App.dataPath + usernameBase64 + ".rpc"))
                            {
                                sw.WriteLine(App.LastReadHostList);
                            }
                        }
                    }
                }
            }

            // offlineList is filled first, so CompleteList copies the sorted offline entries. Own
            // entries already in onlineList and inSessionList come before the sorted badged
            // copies, and the plain copies are appended to those lists only after CompleteList is
            // built.
            offlineList.AddRange(OfflineHostList.OrderBy(x => x.MachineName).ToList());

            CompleteList.AddRange(onlineList);
            CompleteList.AddRange(OnlineHostList.OrderBy(x => x.MachineName).ToList());
            CompleteList.AddRange(inSessionList);
            CompleteList.AddRange(InSessionHostList.OrderBy(x => x.MachineName).ToList());
            CompleteList.AddRange(offlineList);

            onlineList.AddRange(OnlineHostList1.OrderBy(x => x.MachineName).ToList());
            inSessionList.AddRange(InSessionHostList1.OrderBy(x => x.MachineName).ToList());

            // The viewer lists are rebuilt from scratch, keeping the first occurrence of each
            // item.
            CompleteListViewer.Clear();
            OnlineListViewer.Clear();
            InsessionListViewer.Clear();
            OfflineListViewer.Clear();

            for (int itr = 0; itr < CompleteList.Count; itr++)
            {
                if (!CompleteListViewer.Contains(CompleteList[itr]))
                {
                    CompleteListViewer.Add(CompleteList[itr]);
                }
            }

            for (int itr = 0; itr < onlineList.Count; itr++)
            {
                if (!OnlineListViewer.Contains(onlineList[itr]))
                {
                    OnlineListViewer.Add(onlineList[itr]);
                }
            }

            for (int itr = 0; itr < inSessionList.Count; itr++)
            {
                if (!InsessionListViewer.Contains(inSessionList[itr]))
                {
                    InsessionListViewer.Add(inSessionList[itr]);
                }
            }

            for (int itr = 0; itr < offlineList.Count; itr++)
            {
                if (!OfflineListViewer.Contains(offlineList[itr]))
                {
                    OfflineListViewer.Add(offlineList[itr]);
                }
            }
        }

        /// <summary>
        /// Decides whether an in-session host shows the end-session control. Sub-users never get
        /// it. Otherwise osType 1 needs a version above 715 and osType 2 above 717; types 3 and 4
        /// never show it. Example: parts 7, 1 and 6 give 716, which shows it for osType 1 but not
        /// for osType 2.
        /// </summary>
        public Visibility CheckForEndSession(Int32 version, Int32 osType)
        {
            Visibility result = Visibility.Collapsed;

            if (!App.IsSubUser)
            {
                if (osType == 1 && version > 715)
                {
                    result = Visibility.Visible;
                }
                else if (osType == 2 && version > 717)
                {
                    result = Visibility.Visible;
                }
            }

            return result;
        }

        /// <summary>
        /// Sound support needs a version above 724 for osType 1 or above 721 for osType 2; other
        /// types get false. Example: 722 passes for osType 2 and fails for osType 1.
        /// </summary>
        public bool CheckForSoundSupport(Int32 version, Int32 osType)
        {
            bool result = false;
            if (osType == 1 && version > 724)
            {
                result = true;
            }
            else if (osType == 2 && version > 721)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Rename support needs a version above 725 for osType 1 or above 722 for osType 2; other
        /// types get false. Example: 725 itself fails for osType 1 because the test is strict.
        /// </summary>
        public bool CheckForRenameSupport(Int32 version, Int32 osType)
        {
            bool result = false;
            if (osType == 1 && version > 725)
            {
                result = true;
            }
            else if (osType == 2 && version > 722)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// machineType 1 means Mac; any other value gives the Windows icon. hostStatus 1
        /// online, 2 in session, 3 offline. Any other status falls back to the Windows online icon.
        /// The in-session images are GIFs, the rest PNGs.
        /// </summary>
        public string GetMachineIcon(Int32 machineType, Int32 hostStatus)
        {
            string strImage = "/Resources/Windows_online_1.png";

            switch (hostStatus)
            {
                case 1: // Online

                    // Callers pass sysImage or the restored snapshot value, which is 0 or 1, so
                    // only 1 picks the Mac images.
                    if (machineType == 1) // Mac Machine
                        strImage = "/Resources/mac_online_1.png";
                    else
                        strImage = "/Resources/Windows_online_1.png";
                    break;
                case 2: // In Session

                    if (machineType == 1) // Mac Machine
                        strImage = "/Resources/mac_insession_1.gif";
                    else
                        strImage = "/Resources/Windows_insession_1.gif";
                    break;
                case 3: // Offline

                    if (machineType == 1) // Mac Machine
                        strImage = "/Resources/mac_offline_1.png";
                    else
                        strImage = "/Resources/Windows_offline_1.png";
                    break;
            }

            return strImage;
        }

    }
}

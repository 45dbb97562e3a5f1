/*
 * Registers this machine with a remote service over HTTP form POSTs and stores the resulting
 * one-time access credentials in the "RegSettings Instant" section of an INI file, or reuses
 * credentials already stored there. The constructor calls EnableInstantAccess, which reuses stored
 * values when the section holds a username and a different, non-empty script host description;
 * otherwise it starts SetInstantAccessThread on an STA worker thread. That thread posts the
 * machine ID, signs the returned ID and password with HMAC-SHA256, posts the signature to create
 * the account and writes the reply fields to the INI file. Results reach other processes through
 * global named events, and the process exits when App.NoOfArguements is 2.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using FileBrowser.cs;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Threading;
using System.Text;
using System.IO;
using System.Web;
namespace BranoVo
{
    public class ConfigureOnetimeAccess
    {
        /// <summary>
        /// Form-encoded POST targets handed to ExecuteURL; each reply is parsed as colon-separated
        /// text.
        /// </summary>
        public const string RegisterHost_post = "https://www1.hostservice.example/cgi-bin/jalvera/v1/register_machine.cgi";
        public const string DeleteJALVERAAcc_post = "https://www1.hostservice.example/cgi-bin/jalvera/v1/delete_account.cgi";
        public const string CreateJALVERAAcc_post = "https://www1.hostservice.example/cgi-bin/jalvera/v2/create_account.cgi";
        public const string GetInstantAccessDetails_post = "https://www1.hostservice.example/cgi-bin/jalvera/v2/get_instant_access_details.cgi";

        private Random m_randomGenerator;

        /// <summary>
        /// Inclusive upper bound for generated host keys; GetRandForHostKey pairs it with a lower
        /// bound of 1000, so keys are 1000 to 9999.
        /// </summary>
        int m_maxForPwd = 9999;

        /// <summary>
        /// Section holding the credentials and flags written here; the machine ID and service flags
        /// go to "General Settings" instead.
        /// </summary>
        string IniSection = "RegSettings Instant";

        IniFile ini = new IniFile("RPCSettings.ini");

        /// <summary>
        /// Constructing the object runs the whole flow: it writes the INI file, sets named events,
        /// may start a worker thread and may end the process.
        /// </summary>
        public ConfigureOnetimeAccess()
        {

            EnableInstantAccess();
        }

        //To Fetch MAC Address For Registration
        public string GetMACAddress()
        {
            // Keeps the first adapter, in enumeration order, whose physical address text is
            // non-empty; an adapter with an empty address leaves str empty, so the next one is
            // tried. PhysicalAddress.ToString gives hex digits without separators, such as
            // "001122AABBCC", and the method returns "" when no adapter has an address.
            NetworkInterface[] nif = NetworkInterface.GetAllNetworkInterfaces();
            string str = string.Empty;
            foreach (NetworkInterface adapter in nif)
            {
                if (str == string.Empty)
                {

                    adapter.GetIPProperties();
                    PhysicalAddress address = adapter.GetPhysicalAddress();
                    str = address.ToString();
                }
            }
            return str;
        }
        
        ////To Create HMAC Request For Registration
        private string CreateToken(string message, string secret = "")
        {
            // The key always comes from this constant, whatever the caller passes.
            secret = "HMAC_SECRET_PLACEHOLDER";
            secret = secret ?? "";
            var encoding = new System.Text.ASCIIEncoding();
            byte[] keyByte = encoding.GetBytes(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                // HMAC-SHA256 gives 32 bytes, so the Base64 token is always 44 characters.
                return Convert.ToBase64String(hashmessage);
            }
        }
        
        /// <summary>
        /// Returns true only when the reply status is 200 OK, with the body in result.
        /// HttpWebRequest throws WebException for error statuses and on timeout, so those paths
        /// land in the catch and leave result as the caller set it.
        /// </summary>
        private bool ExecuteURL(string url, ref string result, string postData)
        {
            bool ret = true;
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create(url);

                // 12 seconds, in milliseconds, for obtaining the request stream and the response.
                req.Timeout = 12000;
                req.Method = "POST";

                // ASCII is enough because callers build the body from UrlEncode output.
                byte[] postArray = System.Text.Encoding.ASCII.GetBytes(postData);
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = postArray.Length;

                Stream str = req.GetRequestStream();
                str.Write(postArray, 0, postArray.Length);
                // The body must be closed before GetResponse so the request is complete.
                str.Close();

                System.Net.HttpWebResponse resp = (System.Net.HttpWebResponse)req.GetResponse();
                if ((resp != null) && (resp.StatusCode == System.Net.HttpStatusCode.OK))
                {
                    System.IO.StreamReader respStr = new System.IO.StreamReader(resp.GetResponseStream());
                    // Get the response to our request.
                    result = respStr.ReadToEnd();

                    resp.Close();
                    respStr.Close();
                }
                else
                {
                    // This non-empty text passes the caller's length check but holds no "Success",
                    // so the caller reports a failed registration.
                    result = "NO INTERNET";
                    ret = false;
                }
            }


            catch (Exception ex)
            {
                ret = false;
                RPCFTLog.WriteLogFile("exeption: " + ex.Message);
            }

            return ret;
        }


        /// <summary>
        /// threadParams is not read; the object parameter lets the method bind to
        /// ParameterizedThreadStart, and Thread.Start() without an argument passes null.
        /// </summary>
        public void SetInstantAccessThread(object threadParams)
        {
            try
            {
                RPCFTLog.WriteLogFile("OneTimeAccess : SetInstantAccessThread : Enter");

                String strHostIniSect = IniSection;

                String szMACID = string.Empty;
                // A stored ID takes priority over the adapter, so the machine keeps the same ID
                // across runs even if adapters change.
                szMACID = ini.Read("ID", "General Settings");

                if (string.IsNullOrEmpty(szMACID))
                {
                    szMACID = GetMACAddress();
                    if (string.IsNullOrEmpty(szMACID) == false)
                    {
                        ini.Write("ID", szMACID, "General Settings");
                    }
                }

                if (string.IsNullOrEmpty(szMACID))
                {
                    String ErrorMsg = "Unable to Configure OneTimeAccess : Failed : MACID empty";
                    RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " " + ErrorMsg);
                    // Global names make the events visible across sessions, and manual reset keeps
                    // them signaled for any later waiter.
                    EventWaitHandle eventRPCOTAFailure = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTAFailure");
                    eventRPCOTAFailure.Set();
                    // Environment.Exit inside try or catch skips the finally block; a plain return
                    // still runs it.
                    if (App.NoOfArguements == 2)
                    {
                        Environment.Exit(0);
                    }
                    return;
                }
                string strID = szMACID;
                string strPwd = string.Empty;

                string strTmpID = string.Empty;

                string Postdata = string.Empty;

                strTmpID = strID;

                Postdata = HttpUtility.UrlEncode("id") + "=" + HttpUtility.UrlEncode(strTmpID);

                string szRet = "";
                // bRet is not consulted: the outcome is judged from szRet alone, which stays ""
                // when ExecuteURL throws and so reaches the "result is empty" branch.
                bool bRet = ExecuteURL(RegisterHost_post, ref szRet, Postdata);

                if (szRet.Length > 0)
                {
                    string szClientSig = "";
                    string szClientID = "";
                    string szHostId = "";
                    String szHostPswd = "";
                    string hostKey = String.Empty;
                    string tmpHostRegBy = "";

                    // Expected reply shape is "Success:clientId:password", e.g. "Success:abc:xyz"
                    // gives szClientID "abc" and szHostPswd "xyz". Contains matches anywhere in
                    // the text; a reply with fewer than three fields throws
                    // IndexOutOfRangeException, which the catch handles as a failure.
                    if (szRet.Contains("Success"))
                    {
                        String[] pszArrRet = szRet.Split(':');
                        szClientID = pszArrRet[1].Trim();
                       
                        szHostPswd = pszArrRet[2].Trim();

                        // The signature covers "<machine ID>:<host password>" and is later stored
                        // under "Sig".
                        string tmpSig = szMACID + ":" + szHostPswd;
                        szClientSig = CreateToken(tmpSig);

                        var post = HttpUtility.UrlEncode("client_id") + "=" + HttpUtility.UrlEncode(szClientID) + "&" + HttpUtility.UrlEncode("client_signature") + "=" + HttpUtility.UrlEncode(szClientSig);
                        szRet = "";
                        ExecuteURL(CreateJALVERAAcc_post, ref szRet, post);


                        if (szRet.Contains("Success"))
                        {
                            RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : SetInstantAccessThread : Result Success");
                            // The account reply needs at least four fields: [1] script host
                            // description, [2] host ID, [3] the value stored under "Br".
                            String[] pszArrRetval = szRet.Split(':');
                            String szTempClientId = szClientID;
                            szHostId = pszArrRetval[2].Trim();

                            tmpHostRegBy = pszArrRetval[3].Trim();
                            ini.Write("Br", tmpHostRegBy, strHostIniSect);
                            strID = szClientID;
                            // The client ID serves as both username and password.
                            strPwd = szClientID;
                            string strHostDesc = szTempClientId;
                            ini.Write("ScriptHostDesc", pszArrRetval[1].Trim(), strHostIniSect);
                            ini.Write("HostAT", szHostId, strHostIniSect);
                            ini.Write("HostPT", szClientID, strHostIniSect);

                            // A stored value that is not valid Base64 throws FormatException here,
                            // ending in the catch.
                            DecryptPasswords(ini.Read("Access Password", strHostIniSect), ref hostKey);

                            // A key is generated only when none is stored, so an existing host key
                            // survives re-registration.
                            if (hostKey.Trim() == String.Empty)
                            {
                                m_randomGenerator = new Random();
                                GetRandForHostKey(ref hostKey);
                                string encPwd = string.Empty;
                                EncryptPasswords(hostKey, ref encPwd);
                                ini.Write("Access Password", encPwd, strHostIniSect);
                            }

                            string eszHostId = szHostId;
                            string eszPassword = string.Empty;
                            EncryptPasswords(strPwd, ref eszPassword);

                            
                            if (pszArrRetval[1].Trim() != String.Empty)
                            {
                                
                                ini.Write("ScriptHostDesc", pszArrRetval[1].Trim(), strHostIniSect);
                                
                            }

                            ini.Write("Password", eszPassword, strHostIniSect);
                            ini.Write("Host Description", strHostDesc, strHostIniSect);
                            ini.Write("Username", strID, strHostIniSect);
                            ini.Write("HostId", eszHostId, strHostIniSect);


                            string eszHostKey = "";
                            // Written on both paths, so "Access Password" holds the encoded key
                            // whether it was read or generated.
                            EncryptPasswords(hostKey, ref eszHostKey);
                            ini.Write("Access Password", eszHostKey, strHostIniSect);
                            ini.Write("DynamicExchangeRequired", "true", strHostIniSect);
                            ini.Write("Sig", szClientSig, strHostIniSect);

                            ini.DeleteKey("Remember Me", strHostIniSect);
                            ini.Write("ServiceStarted", "1", strHostIniSect);

                            EventWaitHandle 
                            eventRPCOTASuccess = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTASuccess");
                            eventRPCOTASuccess.Set();
                            EventWaitHandle eventJALVERASuite = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\JALVERASuite");
                            eventJALVERASuite.Set();


                        }
                        else
                        {
                            RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " Unable to Create CalvaBex Account");
                            EventWaitHandle eventRPCOTAFailure = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTAFailure");
                            eventRPCOTAFailure.Set();
                            if (App.NoOfArguements == 2)
                            {
                                RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : SetInstantAccessThread : Unable to Create CalvaBex Account Closing Application");
                                Environment.Exit(0);
                            }
                            return;

                        }

                    }

                    else
                    {
                       
                        RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " Unable to Register Machine");
                        EventWaitHandle eventRPCOTAFailure = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTAFailure");
                        eventRPCOTAFailure.Set();
                        if (App.NoOfArguements == 2)
                        {
                            RPCFTLog.WriteLogFile(DateTime.Now.ToString() + "  OneTimeAccess : SetInstantAccessThread : Unable to Register Machine Closing Application");
                            Environment.Exit(0);
                        }
                        return;
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " result is empty");
                    EventWaitHandle eventRPCOTAFailure = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTAFailure");
                    eventRPCOTAFailure.Set();
                    if (App.NoOfArguements == 2)
                    {
                        RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : SetInstantAccessThread : result is empty Closing Application");
                        Environment.Exit(0);
                    }
                    return;
                }


                RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : SetInstantAccessThread : End");
                return;
            }
            catch (Exception ex)
            {
                // ex.ToString includes the exception type and stack trace in the log.
                string message = "OneTimeAccess : SetInstantAccessThread : Exception {0}";
                message = string.Format(message, ex.ToString());
                RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " " + message);
                EventWaitHandle eventRPCOTAFailure = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTAFailure");
                eventRPCOTAFailure.Set();
                if (App.NoOfArguements == 2)
                {
                    RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : SetInstantAccessThread : Exception-Closing Application");
                    Environment.Exit(0);
                }
                return;
            }
            finally
            {
                // Runs after every return above, including the failure returns, so waiters on
                // RPCOTASuccess are signaled after those paths too.
                EventWaitHandle OTA_Completed = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTASuccess");
                OTA_Completed.Set();
                RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess creation completed ");
                if (App.NoOfArguements == 2)
                {
                    RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : SetInstantAccessThread : OneTimeAccess creation completed-Closing Application");
                    Environment.Exit(0);
                }
            }
        }

  

        /// <summary>
        /// Inverse of EncryptPasswords: Base64 decode, then UTF-8, e.g. "MTIzNA==" gives "1234".
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encPwd);
            decPwd = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
        }


        private void GetRandForHostKey(ref string hostKey)
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                byte[] randomBytes = new byte[4];
                rng.GetBytes(randomBytes);
                uint randomValue = BitConverter.ToUInt32(randomBytes, 0);
                // The modulus is 9999 + 1 - 1000 = 9000, giving 1000 to 9999; e.g. randomValue
                // 123456 gives 123456 % 9000 = 6456, so the key is "7456".
                hostKey = (1000 + randomValue % (uint)(m_maxForPwd + 1 - 1000)).ToString();
            }
        }

        /// <summary>
        /// UTF-8 bytes as Base64, e.g. "1234" becomes "MTIzNA==".
        /// </summary>
        public void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            encPwd = System.Convert.ToBase64String(plainTextBytes, Base64FormattingOptions.None);
        }

        /// <summary>
        /// Returns true right after starting the worker without waiting for it; results arrive only
        /// through the named events and the INI file.
        /// </summary>
        public bool SetupInstantAccess()
        {
            RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : SetupInstantAccess : Enter");

            bool bRetVal = true;
            

            m_randomGenerator = new Random();
            
            Thread workerThread = new Thread(SetInstantAccessThread);

            if (workerThread != null)
            {
                // The apartment state must be set before Start.
                workerThread.SetApartmentState(ApartmentState.STA);
                workerThread.Start();

            }
            // A fixed 100 ms pause, not a wait for the worker to finish.
            Thread.Sleep(100);

            RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : SetupInstantAccess : End");

            return bRetVal;
        }




        /// <summary>
        /// Reuse needs both values non-empty and different. SetInstantAccessThread stores the
        /// client ID as Username and the reply's description as ScriptHostDesc, so if Username is
        /// "abc" and ScriptHostDesc is also "abc", registration runs again.
        /// </summary>
        public void EnableInstantAccess()
        {
            RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : EnableInstantAccess : Enter");

            string strPwd = String.Empty;
            string strHostKey = string.Empty;


            string strTmpID = ini.Read("Username", IniSection);

            string szHostDesc = ini.Read("ScriptHostDesc", IniSection);

           

            if (strTmpID.Trim() != String.Empty && szHostDesc.Trim() != String.Empty && szHostDesc.Trim() != strTmpID.Trim())
            {
                // Decoded here and re-encoded further down, so the stored password round-trips
                // unchanged.
                DecryptPasswords(ini.Read("Password", IniSection), ref strPwd);
                string szHostRegBy = ini.Read("Host Description", IniSection);

                m_randomGenerator = new Random();

                DecryptPasswords(ini.Read("Access Password", IniSection), ref strHostKey);

                if (strHostKey.Trim() == String.Empty)
                {
                    m_randomGenerator = new Random();
                    GetRandForHostKey(ref strHostKey);
                    string encPwd = string.Empty;
                    EncryptPasswords(strHostKey, ref encPwd);
                    ini.Write("Access Password", encPwd, IniSection);
                }

                
                string eszHostKey = string.Empty;
                EncryptPasswords(strHostKey, ref eszHostKey);
                ini.Write("Access Password", eszHostKey, IniSection);

                string szHostId = ini.Read("HostId", IniSection);
                // HostAT is refreshed from the stored HostId.
                ini.Write("HostAT", szHostId, IniSection);
                string szSig = ini.Read("Sig", IniSection);

                ini.Write("ServiceStarted", "1", "General Settings");
                ini.Write("Username", strTmpID, IniSection);

                string eszPassword = "";
                EncryptPasswords(strPwd, ref eszPassword);
                ini.Write("Password", eszPassword, IniSection);

                ini.DeleteKey("Remember Me", IniSection);
                ini.Write("DynamicExchangeRequired", "true", IniSection);
                // ServiceStarted in General Settings was set to "1" just above, so when this read
                // returns that value every ServiceType other than "2" becomes "1", including "0";
                // "2" becomes "3".
                if ((ini.Read("ServiceType", "General Settings")).Trim() == "2" &&
                    !((ini.Read("ServiceType", "General Settings")).Trim() == "0"))
                {
                    ini.Write("ServiceType", "3", "General Settings");
                }
                else if (!((ini.Read("ServiceType", "General Settings")).Trim() == "0")
                    || ini.Read("ServiceStarted", "General Settings") == "1")
                {
                    ini.Write("ServiceType", "1", "General Settings");
                }
                ini.Write("ServiceStarted", "1", "General Settings");
                ini.Write("HostPT", strTmpID, IniSection);

                EventWaitHandle eventRPCOTASuccess = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\RPCOTASuccess");
                eventRPCOTASuccess.Set();
                EventWaitHandle eventJALVERASuite = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\JALVERASuite");
                eventJALVERASuite.Set();
                if (App.NoOfArguements == 2)
                {
                    RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : EnableInstantAccess : Closing application");
                    Environment.Exit(0);
                }

                RPCFTLog.WriteLogFile(DateTime.Now.ToString() + " OneTimeAccess : EnableInstantAccess : End");
                return;
            }
            // Reached only when no usable stored registration exists.
            SetupInstantAccess();
        }
    }
    
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace ObriTo
{
    /// <summary>
    /// ObriTo's client of the vendor's web service (outside the repo): sign-in, the host list,
    /// the access-token check and the enabling of this computer as a host. Every request is a
    /// form POST with the proxy of [Proxy Settings], AGENT + App.Version as user agent and a 12 s
    /// timeout. The sign-in, the second factor and the host enabling answer
    /// {"status":"OK","message":"{\"error\":\"0\",...}"}; the host list answers its JSON, or a
    /// text starting with "Error:".
    /// </summary>
    public class ServerCommunicator
    {
        public readonly string AGENT = "CalvaBexSuite/";
        public readonly string Authentication2FA_Post = "https://web1.service.example/rpcnew/api/login/v2/validateLogin";
        private const string GetHostList_post = "https://www1.viewer-service.example/cgi-bin/rpc/v1/get_host_list.cgi";
        private const string GetNewHostList_post = "https://www1.viewer-service.example/cgi-bin/rpc/v2/get_host_details.cgi";
        private const string CheckAT_post = "https://www1.viewer-service.example/cgi-bin/rpc/v1/validate_token.cgi";
        private const string EnableHost_post = "https://www1.viewer-service.example/cgi-bin/rpc/v1/enable_host.cgi";
        private const string UserType_post = "https://www1.viewer-service.example/cgi-bin/rpc/v1/get_user_type.cgi";
        private const string PublicIP_get = "https://www1.viewer-service.example/cgi-bin/rpc/v1/get_ip.cgi";
        private const string SECOND_FACTOR = "2FA_REQUIRED";
        public int HTTPTIMEOUT = 12000;

        /// <summary>The host_details of the last fetch, which the next refresh compares against.</summary>
        private static string s_lastFetchedHostList = string.Empty;
        IniFile ini = new IniFile("RPCSettings.ini");

        public ServerCommunicator()
        {
        }

        /// <summary>The window needs nothing of this client beyond the plain one.</summary>
        public ServerCommunicator(CalvaBexSuit suite) : this()
        {
        }

        #region Sign-in

        /// <summary>
        /// Signs in; result gets "SUCCESS", "NO INTERNET", "AUTHENTICATION FAILED", "CLOSE_2FA_WIN"
        /// or the service's own word (OLD, OLD USER, No hosts found for user,
        /// DISPLAY_TRUSTED_DEVICE_INFO). When the service asks for the second factor, the
        /// Login2FAuthentication window asks for it and hands back its answer.
        /// </summary>
        public void FetchHostList(string MacID, string username, string password, ref string result, ref bool isNewUser, ref string hostCount, ref string user2FA, string proxyUser, string proxyPassword, bool b2FAEnable)
        {
            if (string.IsNullOrEmpty(password) && username == ini.Read("Username", "DesktopIconClick"))
            {
                // The sign-in at start (desktop icon) has no password: the token kept for its user
                // stands for it. It throws WebException when the service can't be reached.
                string token = string.Empty;
                result = CheckIfATValid(ref token) ? "SUCCESS" : "AUTHENTICATION FAILED";
                return;
            }
            Dictionary<string, object> reply;
            string error = ReadServiceReply(PostData(Authentication2FA_Post, GetAESGCMEncryption(MacID, username, password, string.Empty, "REGISTER", 0, string.Empty), proxyUser, proxyPassword), out reply);
            if (error == SECOND_FACTOR)
            {
                App.sRetun2FA = string.Empty;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    new Login2FAuthentication(MacID, username, password, proxyUser, proxyPassword).ShowDialog()));
                error = string.IsNullOrEmpty(App.sRetun2FA) ? "AUTHENTICATION FAILED" : App.sRetun2FA;
                reply = App.oReturn2FA;
            }
            result = LoginResult(error);
            RPCSuiteLog.WriteLogFile("RPCSuite : Login : service answer " + result);
            if (result != "SUCCESS")
                return;

            StoreAccount(ini, username, reply);
            App.UserPlantype = ini.Read("PlanType", "General Settings");
            isNewUser = Value(reply, "is_new_user") == "1";
            hostCount = Value(reply, "host_count");
            user2FA = Value(reply, "username");
        }

        /// <summary>The sign-in answer as the word LoginAndDisplayHostList tests.</summary>
        internal static string LoginResult(string error)
        {
            switch (error)
            {
                case "0":
                    return "SUCCESS";
                case "":
                case "1":
                case "UNAUTHORIZED":
                case "FORBIDDEN":
                case "BAD_REQUEST":
                    return "AUTHENTICATION FAILED";
                default:
                    return error;
            }
        }

        /// <summary>
        /// Keeps what a sign-in hands back: the access token (ViewerAT in [AT]), the host token
        /// under the user in [AT], the account's role flags in the user's section, the plan, the
        /// host limit and the relay list.
        /// </summary>
        internal static void StoreAccount(IniFile ini, string username, Dictionary<string, object> reply)
        {
            ini.Write("ViewerAT", Value(reply, "access_token"), "AT");
            if (Value(reply, "host_token") != string.Empty)
                ini.Write(username, Value(reply, "host_token"), "AT");
            string role = Value(reply, "account_type");
            ini.Write("User", role == "user" ? "1" : "0", username);
            ini.Write("SuperAdmin", role == "super_admin" ? "1" : "0", username);
            ini.Write("SubAdmin", role == "sub_admin" ? "1" : "0", username);
            ini.Write("SubUser", role == "sub_user" ? "1" : "0", username);
            ini.Write("PlanType", Value(reply, "plan_type"), "General Settings");
            ini.Write("MaxHostCount", Value(reply, "max_hosts"), username);
            ini.Write("ProxyList", Value(reply, "proxy_list"), "General Settings");
        }

        /// <summary>
        /// The payload of the sign-in endpoint: the fields as JSON, AES-GCM sealed (12-byte nonce,
        /// 128-bit tag) under the SHA-256 of the shared key, Base64 in the form field "data".
        /// </summary>
        public string GetAESGCMEncryption(string macID, string username, string password, string modifyMacID, string action, int iVerify, string passcode)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>
            {
                { "id", macID }, { "username", username }, { "password", password }, { "modify_id", modifyMacID },
                { "action", action }, { "verify", iVerify.ToString() }, { "passcode", passcode }
            };
            byte[] plain = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(fields));
            byte[] nonce = new byte[12];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(nonce);
            GcmBlockCipher gcm = new GcmBlockCipher(new AesEngine());
            gcm.Init(true, new AeadParameters(new KeyParameter(SharedKey()), 128, nonce));
            byte[] sealedData = new byte[nonce.Length + gcm.GetOutputSize(plain.Length)];
            Buffer.BlockCopy(nonce, 0, sealedData, 0, nonce.Length);
            int len = gcm.ProcessBytes(plain, 0, plain.Length, sealedData, nonce.Length);
            gcm.DoFinal(sealedData, nonce.Length + len);
            return HttpUtility.UrlEncode("data") + "=" + HttpUtility.UrlEncode(Convert.ToBase64String(sealedData));
        }

        internal static byte[] SharedKey()
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes("<SECRET_KEY>"));
        }

        /// <summary>The account's plan ("Free User" or "Paid User"), kept in [General Settings] PlanType.</summary>
        public string GetUserType(string username)
        {
            string answer = PostData(UserType_post, Form("at", ini.Read("ViewerAT", "AT"), "username", username), null, null);
            Dictionary<string, object> reply;
            if (ReadServiceReply(answer, out reply) == "0" && Value(reply, "plan_type") != string.Empty)
            {
                ini.Write("PlanType", Value(reply, "plan_type"), "General Settings");
            }
            return ini.Read("PlanType", "General Settings");
        }

        #endregion

        #region Host list

        /// <summary>
        /// The account's computers. status gets "SUCCESS", "NO INTERNET" or the service's
        /// "Error: ..." text; hostList and hostDetails get the reply, whose "hosts" and
        /// "host_details" PopulateAndDisplayHostList reads. Without a connection the list kept
        /// for the user is handed back, so that a sign-in without internet still lists them.
        /// </summary>
        public void GetHostList(string accessToken, string username, string password, ref string status, ref string hostList, ref string hostDetails)
        {
            FetchList(GetHostList_post, accessToken, username, password, ref status, ref hostList, ref hostDetails);
            if (status == "SUCCESS")
            {
                App.LastReadHostList = hostDetails;
                s_lastFetchedHostList = hostDetails;
                KeepHostList(username, hostDetails);
            }
            else if (status == "NO INTERNET")
            {
                string kept = KeepHostList(username, null).Trim();
                if (kept.StartsWith("{"))
                {
                    hostList = hostDetails = App.LastReadHostList = kept;
                }
            }
        }

        /// <summary>Writes the user's kept list (&lt;dataPath&gt;&lt;base64 of user&gt;.rpc), or reads it when list is null.</summary>
        private static string KeepHostList(string username, string list)
        {
            string cacheFile = App.dataPath + Convert.ToBase64String(Encoding.UTF8.GetBytes(username)) + ".rpc";
            try
            {
                lock (ObriTo.Common.CommonUtilityFunctions._lockObject)
                {
                    if (list != null)
                        File.WriteAllText(cacheFile, list);
                    return File.Exists(cacheFile) ? File.ReadAllText(cacheFile) : string.Empty;
                }
            }
            catch (IOException ex)
            {
                RPCSuiteLog.WriteLogFile("Host list file : " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The refresh's fetch. App.LastReadHostList becomes the list of the previous fetch, which
        /// PopulateAndDisplayNewHostList compares the new one against.
        /// </summary>
        public void GetNewHostList(string accessToken, string username, string password, ref string status, ref string hostList, ref string hostDetails)
        {
            FetchList(GetNewHostList_post, accessToken, username, password, ref status, ref hostList, ref hostDetails);
            if (status == "SUCCESS")
            {
                App.LastReadHostList = s_lastFetchedHostList;
                s_lastFetchedHostList = hostDetails;
                KeepHostList(username, hostDetails);
            }
        }

        private void FetchList(string url, string accessToken, string username, string password, ref string status, ref string hostList, ref string hostDetails)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                accessToken = ini.Read("ViewerAT", "AT");
            }
            string answer;
            try
            {
                answer = PostData(url, Form("at", accessToken, "username", username, "password", password, "id", ini.Read("ID", "General Settings")), null, null);
            }
            catch (WebException ex)
            {
                RPCSuiteLog.WriteLogFile("Host list : " + ex.Message);
                answer = "NO INTERNET";
            }
            ReadHostListReply(answer, ref status, ref hostList, ref hostDetails);
        }

        /// <summary>A JSON reply is the list ("SUCCESS"); anything else is the status text itself.</summary>
        internal static void ReadHostListReply(string answer, ref string status, ref string hostList, ref string hostDetails)
        {
            answer = (answer ?? string.Empty).Trim();
            if (answer.StartsWith("{") && answer.Contains("\"host_details\""))
            {
                status = "SUCCESS";
                hostList = hostDetails = answer;
            }
            else
            {
                status = answer;
                hostList = hostDetails = string.Empty;
            }
        }

        #endregion

        #region Token and host

        /// <summary>
        /// True when the service still takes the stored access token, which goes to accessToken;
        /// false when none is stored or the service refuses it. Throws WebException when the
        /// service can't be reached, which is no refusal.
        /// </summary>
        public bool CheckIfATValid(ref string accessToken)
        {
            accessToken = ini.Read("ViewerAT", "AT");
            if (string.IsNullOrEmpty(accessToken))
                return false;
            return PostData(CheckAT_post, Form("at", accessToken), null, null).Contains("Success");
        }

        /// <summary>
        /// Asks whether this computer may be enabled under hostDesc: 1 yes, 2 name in use, 3 host
        /// limit reached, 4 account needs an older client, 5 invalid name, 6 sign-out, 0 failure.
        /// On 1 message gets the host id, oldHostName the name this computer had.
        /// </summary>
        public int CheckIfThisHostCanBeEnabled(string MacID, string accessToken, string username, string password, string hostDesc, ref string oldHostName, ref string message, ref bool isNewUser)
        {
            string answer = PostData(EnableHost_post, Form("id", MacID, "at", accessToken, "username", username, "host_description", hostDesc), null, null);
            Dictionary<string, object> reply;
            int result = EnableResult(ReadServiceReply(answer, out reply));
            if (result == 1)
            {
                message = Value(reply, "host_id");
                oldHostName = Value(reply, "old_host_description");
                isNewUser = Value(reply, "is_new_user") == "1";
            }
            return result;
        }

        internal static int EnableResult(string error)
        {
            switch (error)
            {
                case "0": return 1;
                case "HOST_EXISTS": return 2;
                case "MAX_HOSTS": return 3;
                case "OLD": return 4;
                case "INVALID_HOST_NAME": return 5;
                case "UNAUTHORIZED": return 6;
                default: return 0;
            }
        }

        /// <summary>This machine's address as the service sees it, or "" when it can't be had.</summary>
        public string GetPublicIP()
        {
            try
            {
                string ip = PostData(PublicIP_get, string.Empty, null, null).Trim();
                IPAddress address;
                return IPAddress.TryParse(ip, out address) ? ip : string.Empty;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("GetPublicIP : " + ex.Message);
                return string.Empty;
            }
        }

        #endregion

        #region Request

        /// <summary>
        /// Applies [Proxy Settings] of RPCSettings.ini: proxytype 0 goes direct, 1 (detected) and 2
        /// (manual) go through proxyip:proxyport with username/password; no setting leaves the
        /// request's own proxy.
        /// </summary>
        public void CheckProxy(ref HttpWebRequest req)
        {
            string proxytype = ini.Read("proxytype", "Proxy Settings");
            if (proxytype == "0")
            {
                req.Proxy = null;
            }
            else if ((proxytype == "1" || proxytype == "2") && ini.Read("proxyip", "Proxy Settings") != string.Empty)
            {
                WebProxy proxy = new WebProxy(ini.Read("proxyip", "Proxy Settings") + ":" + ini.Read("proxyport", "Proxy Settings"));
                if (ini.Read("username", "Proxy Settings") != string.Empty)
                {
                    proxy.Credentials = new NetworkCredential(ini.Read("username", "Proxy Settings"), ini.Read("password", "Proxy Settings"));
                }
                req.Proxy = proxy;
            }
        }

        /// <summary>
        /// POSTs the form and gives back the answer: "NO INTERNET" for a status other than OK, the
        /// error body for a refused request. Throws WebException when the service can't be reached.
        /// </summary>
        private string PostData(string url, string postData, string proxyUser, string proxyPassword)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = HTTPTIMEOUT;
            req.Method = "POST";
            if (!string.IsNullOrEmpty(proxyUser) && req.Proxy != null)
            {
                req.Proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
            }
            CheckProxy(ref req);
            byte[] bytes = Encoding.ASCII.GetBytes(postData);
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = bytes.Length;
            req.UserAgent = AGENT + App.Version;
            using (Stream os = req.GetRequestStream())
            {
                os.Write(bytes, 0, bytes.Length);
            }
            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    if (resp == null || resp.StatusCode != HttpStatusCode.OK)
                        return "NO INTERNET";
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                        return sr.ReadToEnd();
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
                    return sr.ReadToEnd();
            }
        }

        private static string Form(params string[] pairs)
        {
            StringBuilder body = new StringBuilder();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                if (body.Length > 0)
                    body.Append('&');
                body.Append(HttpUtility.UrlEncode(pairs[i])).Append('=').Append(HttpUtility.UrlEncode(pairs[i + 1] ?? string.Empty));
            }
            return body.ToString();
        }

        /// <summary>
        /// Reads {"status":..,"message":"{..}"}: gives the inner "error" for status OK, with the
        /// inner fields in reply; otherwise the status (UNAUTHORIZED, FORBIDDEN, ...), "NO INTERNET"
        /// as it is, or "" for an answer that is no such JSON.
        /// </summary>
        internal static string ReadServiceReply(string answer, out Dictionary<string, object> reply)
        {
            reply = new Dictionary<string, object>();
            if (answer == "NO INTERNET")
                return answer;
            JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            try
            {
                Dictionary<string, object> outer = js.DeserializeObject(answer) as Dictionary<string, object>;
                if (outer == null)
                    return string.Empty;
                string status = Value(outer, "status");
                if (status != "OK")
                    return status;
                reply = js.DeserializeObject(Value(outer, "message")) as Dictionary<string, object> ?? reply;
                return Value(reply, "error");
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }

        private static string Value(Dictionary<string, object> dict, string key)
        {
            object value;
            return dict != null && dict.TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
        }

        #endregion
    }
}

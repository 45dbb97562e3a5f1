using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using ObriTo;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Xunit;

// CheckProxy reads RPCSettings.ini of the working folder, which these tests move.
[Collection("RPCSettings.ini in the working folder")]
public class ServerCommunicatorTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string previousFolder = Environment.CurrentDirectory;

    public ServerCommunicatorTests()
    {
        Directory.CreateDirectory(folder);
        Environment.CurrentDirectory = folder;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = previousFolder;
        Directory.Delete(folder, true);
    }

    private static string Envelope(string status, string inner)
    {
        return "{\"status\":\"" + status + "\",\"message\":\"" + inner.Replace("\"", "\\\"") + "\"}";
    }

    private static string SignIn(string answer)
    {
        Dictionary<string, object> reply;
        return ServerCommunicator.LoginResult(ServerCommunicator.ReadServiceReply(answer, out reply));
    }

    [Fact]
    public void SignInAnswersBecomeTheWordsTheLoginTests()
    {
        Assert.Equal("SUCCESS", SignIn(Envelope("OK", "{\"error\":\"0\",\"access_token\":\"t\"}")));
        Assert.Equal("OLD USER", SignIn(Envelope("OK", "{\"error\":\"OLD USER\"}")));
        Assert.Equal("DISPLAY_TRUSTED_DEVICE_INFO", SignIn(Envelope("OK", "{\"error\":\"DISPLAY_TRUSTED_DEVICE_INFO\"}")));
        Assert.Equal("AUTHENTICATION FAILED", SignIn(Envelope("UNAUTHORIZED", "")));
        Assert.Equal("AUTHENTICATION FAILED", SignIn("<html>gateway</html>"));
        Assert.Equal("NO INTERNET", SignIn("NO INTERNET"));
    }

    [Fact]
    public void SignInKeepsTokenRoleAndPlanForTheUser()
    {
        IniFile ini = new IniFile(Path.Combine(folder, "RPCSettings.ini"));
        ini.Write("User", "1", "a@b.example");
        Dictionary<string, object> reply;
        ServerCommunicator.ReadServiceReply(Envelope("OK", "{\"error\":\"0\",\"access_token\":\"tok\",\"host_token\":\"ht\",\"account_type\":\"sub_admin\",\"plan_type\":\"Paid User\",\"max_hosts\":\"5\",\"proxy_list\":\"r1.example,r2.example\"}"), out reply);

        ServerCommunicator.StoreAccount(ini, "a@b.example", reply);

        Assert.Equal("tok", ini.Read("ViewerAT", "AT"));
        Assert.Equal("ht", ini.Read("a@b.example", "AT"));
        Assert.Equal("1", ini.Read("SubAdmin", "a@b.example"));
        Assert.Equal("0", ini.Read("User", "a@b.example"));
        Assert.Equal("0", ini.Read("SuperAdmin", "a@b.example"));
        Assert.Equal("Paid User", ini.Read("PlanType", "General Settings"));
        Assert.Equal("5", ini.Read("MaxHostCount", "a@b.example"));
        Assert.Equal("r1.example,r2.example", ini.Read("ProxyList", "General Settings"));
    }

    [Fact]
    public void HostListAnswerIsTheListOrItsErrorText()
    {
        string status = "", hosts = "x", details = "x";
        string list = "{\"hosts\":[],\"host_details\":[{\"host_name\":\"PC1\"}]}";
        ServerCommunicator.ReadHostListReply(" " + list + "\n", ref status, ref hosts, ref details);
        Assert.Equal("SUCCESS", status);
        Assert.Equal(list, hosts);
        Assert.Equal(list, details);

        ServerCommunicator.ReadHostListReply("Error: No hosts found for user", ref status, ref hosts, ref details);
        Assert.Equal("Error: No hosts found for user", status);
        Assert.Equal("", details);
    }

    [Fact]
    public void EnablingAnswersMapToTheCodesTryEnablingHostSwitchesOn()
    {
        Assert.Equal(1, ServerCommunicator.EnableResult("0"));
        Assert.Equal(2, ServerCommunicator.EnableResult("HOST_EXISTS"));
        Assert.Equal(3, ServerCommunicator.EnableResult("MAX_HOSTS"));
        Assert.Equal(4, ServerCommunicator.EnableResult("OLD"));
        Assert.Equal(5, ServerCommunicator.EnableResult("INVALID_HOST_NAME"));
        Assert.Equal(6, ServerCommunicator.EnableResult("UNAUTHORIZED"));
        Assert.Equal(0, ServerCommunicator.EnableResult("NO INTERNET"));
    }

    [Fact]
    public void CheckProxyFollowsTheProxySettings()
    {
        IniFile ini = new IniFile("RPCSettings.ini");
        ini.Write("proxytype", "2", "Proxy Settings");
        ini.Write("proxyip", "127.0.0.1", "Proxy Settings");
        ini.Write("proxyport", "3128", "Proxy Settings");
        ini.Write("username", "pu", "Proxy Settings");
        ini.Write("password", "pp", "Proxy Settings");
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1/");

        new ServerCommunicator().CheckProxy(ref req);

        WebProxy proxy = Assert.IsType<WebProxy>(req.Proxy);
        Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
        Assert.Equal("pu", ((NetworkCredential)proxy.Credentials).UserName);

        ini.Write("proxytype", "0", "Proxy Settings");
        new ServerCommunicator().CheckProxy(ref req);
        Assert.Null(req.Proxy);
    }

    [Fact]
    public void SignInPayloadOpensWithTheSharedKeyToTheFields()
    {
        string body = new ServerCommunicator().GetAESGCMEncryption("MAC1", "a@b.example", "pw", "", "REGISTER", 0, "");
        Assert.StartsWith("data=", body);
        byte[] sealedData = Convert.FromBase64String(Uri.UnescapeDataString(body.Substring(5)));
        byte[] nonce = new byte[12];
        Array.Copy(sealedData, nonce, 12);
        GcmBlockCipher gcm = new GcmBlockCipher(new AesEngine());
        gcm.Init(false, new AeadParameters(new KeyParameter(ServerCommunicator.SharedKey()), 128, nonce));
        byte[] plain = new byte[gcm.GetOutputSize(sealedData.Length - 12)];
        int len = gcm.ProcessBytes(sealedData, 12, sealedData.Length - 12, plain, 0);
        len += gcm.DoFinal(plain, len);

        string fields = Encoding.UTF8.GetString(plain, 0, len);
        Assert.Contains("\"id\":\"MAC1\"", fields);
        Assert.Contains("\"password\":\"pw\"", fields);
        Assert.Contains("\"action\":\"REGISTER\"", fields);
    }
}

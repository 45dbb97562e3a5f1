using System;
using System.IO;
using ObriTo;
using Xunit;

// ReadDateFromIni reads RPCSettings.ini of the working folder, which these tests move.
[Collection("RPCSettings.ini in the working folder")]
public class AccessRulesTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string previousFolder = Environment.CurrentDirectory;

    public AccessRulesTests()
    {
        Directory.CreateDirectory(folder);
        Environment.CurrentDirectory = folder;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = previousFolder;
        Directory.Delete(folder, true);
    }

    [Fact]
    public void UpdateWindowIsOfferedAgainOnlyWhenTheChosenReminderIsDue()
    {
        Assert.True(AccessRules.UpdateReminderDue());

        // As the update window writes it: the moment of the choice and the days chosen.
        IniFile ini = new IniFile("RPCSettings.ini");
        ini.Write("UpdateDate", DateTime.Now.ToString() + "_2", "DesktopIconClick");
        Assert.False(AccessRules.UpdateReminderDue());

        ini.Write("UpdateDate", DateTime.Now.AddDays(-3).ToString() + "_2", "DesktopIconClick");
        Assert.True(AccessRules.UpdateReminderDue());
    }

    [Fact]
    public void OnlyAHigherPublishedVersionIsAnUpdate()
    {
        Assert.True(AccessRules.IsNewerVersion("3.2.10", "3.2.9"));
        Assert.False(AccessRules.IsNewerVersion("3.2", "3.2.0.0"));
        Assert.False(AccessRules.IsNewerVersion("3.1.9", "3.2"));
        Assert.False(AccessRules.IsNewerVersion("", "3.2"));
    }

    [Fact]
    public void HostNameAndKeyFollowTheServiceRules()
    {
        Assert.Equal("", AccessRules.HostDescError("Office-PC_2"));
        Assert.NotEqual("", AccessRules.HostDescError(""));
        Assert.NotEqual("", AccessRules.HostDescError("Office PC"));
        Assert.Equal("", AccessRules.HostKeyError("1234", "1234"));
        Assert.NotEqual("", AccessRules.HostKeyError("1", "1"));
        Assert.NotEqual("", AccessRules.HostKeyError("1234567890123456", "1234567890123456"));
        Assert.NotEqual("", AccessRules.HostKeyError("1234", "1235"));
    }
}

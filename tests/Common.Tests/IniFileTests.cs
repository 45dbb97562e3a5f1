using System;
using System.IO;
using System.Threading;
using Xunit;

public class IniFileTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string file;

    public IniFileTests()
    {
        Directory.CreateDirectory(folder);
        file = Path.Combine(folder, "RPCSettings.ini");
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    [Fact]
    public void MissingFileSectionOrKeyReadsEmpty()
    {
        IniFile ini = new IniFile(file);
        Assert.Equal("", ini.Read("path", "Path"));
        Assert.False(File.Exists(file));
        ini.Write("path", "C:\\Data\\", "Path");
        Assert.Equal("", ini.Read("other", "Path"));
        Assert.Equal("", ini.Read("path", "Other"));
    }

    [Fact]
    public void WriteCreatesThenOverwritesAndKeepsOtherSections()
    {
        IniFile ini = new IniFile(file);
        ini.Write("ViewerHostKey", "1234", "General Settings");
        ini.Write("Proxy", "1", "Proxy Settings");
        ini.Write("AuthenticateHost", "0", "General Settings");
        ini.Write("ViewerHostKey", "abcd=ef", "General Settings");
        Assert.Equal("abcd=ef", ini.Read("ViewerHostKey", "General Settings"));
        Assert.Equal("0", ini.Read("AuthenticateHost", "General Settings"));
        Assert.Equal("1", ini.Read("Proxy", "Proxy Settings"));
        Assert.Equal(new[] { "[General Settings]", "ViewerHostKey=abcd=ef", "AuthenticateHost=0", "[Proxy Settings]", "Proxy=1" },
            File.ReadAllLines(file));
    }

    [Fact]
    public void NamesCompareWithoutCaseAndValuesAreTrimmed()
    {
        File.WriteAllText(file, "[path]\r\n Path = C:\\Program Data\\ \r\n");
        IniFile ini = new IniFile(file);
        Assert.Equal("C:\\Program Data\\", ini.Read("path", "Path"));
        ini.Write("PATH", "D:\\", "PATH");
        Assert.Equal("D:\\", ini.Read("path", "path"));
        Assert.Equal(2, File.ReadAllLines(file).Length);
    }

    [Fact]
    public void DeleteKeyRemovesOnlyThatKey()
    {
        IniFile ini = new IniFile(file);
        ini.Write("a", "1", "S");
        ini.Write("b", "2", "S");
        ini.DeleteKey("A", "s");
        ini.DeleteKey("missing", "S");
        Assert.Equal("", ini.Read("a", "S"));
        Assert.Equal("2", ini.Read("b", "S"));
    }

    [Fact]
    public void BareNameResolvesAgainstCurrentDirectory()
    {
        string before = Directory.GetCurrentDirectory();
        try
        {
            Directory.SetCurrentDirectory(folder);
            IniFile ini = new IniFile("Path.INI");
            ini.Write("path", "x", "Path");
            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "Path.INI"), ini.Jsonpath());
            Assert.True(File.Exists(Path.Combine(folder, "Path.INI")));
        }
        finally
        {
            Directory.SetCurrentDirectory(before);
        }
    }

    [Fact]
    public void TwoWritersAndAReaderOnThreadsLoseNothing()
    {
        IniFile ini = new IniFile(file);
        Exception failure = null;
        Thread[] threads =
        {
            new Thread(() => Run(() => { for (int i = 0; i < 300; i++) ini.Write("DroppedFileTransferRate1", i.ToString(), "S"); })),
            new Thread(() => Run(() => { for (int i = 0; i < 300; i++) ini.Write("DroppedFilePath" + (i % 50), i.ToString(), "S"); })),
            new Thread(() => Run(() => { for (int i = 0; i < 300; i++) ini.Read("DroppedFileTransferRate1", "S"); })),
        };
        void Run(Action work)
        {
            try { work(); }
            catch (Exception e) { failure = e; }
        }
        foreach (Thread thread in threads)
            thread.Start();
        foreach (Thread thread in threads)
            thread.Join();
        Assert.Null(failure);
        Assert.Equal("299", ini.Read("DroppedFileTransferRate1", "S"));
        for (int i = 0; i < 50; i++)
            Assert.Equal((250 + i).ToString(), ini.Read("DroppedFilePath" + i, "S"));
    }
}

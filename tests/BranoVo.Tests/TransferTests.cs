using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FileBrowser.cs;
using Xunit;

public class TransferTests
{
    [Fact]
    public void EventLog_HandsEveryEventOverWhileProducerAdds()
    {
        FieldInfo flag = typeof(CFTEventLog).GetField("m_bevent_flag", BindingFlags.NonPublic | BindingFlags.Instance);
        for (int round = 0; round < 200; round++)
        {
            CFTEventLog log = new CFTEventLog();
            Thread producer = new Thread(() => { for (int i = 0; i < 2000; i++) log.Add(i.ToString()); });
            List<string> batch = new List<string>();
            int received = 0;
            producer.Start();
            while (producer.IsAlive)
            {
                log.GetEventList(ref batch);
                received += batch.Count;
            }
            producer.Join();

            // An event still waiting must leave the flag set, or Wait_for_event blocks on it.
            bool flagged = (bool)flag.GetValue(log);
            if (log.GetEventList(ref batch) == 1)
            {
                Assert.True(flagged, "round " + round);
            }
            Assert.Equal(2000, received + batch.Count);
        }
    }

    [Fact]
    public void FileOperation_PassesOnlyTheBytesRead()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        byte[] data = Enumerable.Range(0, 60000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Path.Combine(dir, "source"), data);
        FileOperationForTransfer op = new FileOperationForTransfer();
        foreach (string name in new[] { "modifiedSource", "finalSource", "finalDestination" })
        {
            typeof(FileOperationForTransfer).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(op, Path.Combine(dir, name == "modifiedSource" ? "source" : name));
        }
        op.ReadFile();
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "finalDestination")));
        Directory.Delete(dir, true);
    }
}

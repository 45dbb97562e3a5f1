using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using RPCHostDnDUtility;
using RPCHostDnDUtility.CommonClasses;
using Xunit;

public class TransferTests
{
    private static readonly byte[] Sample = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("host to viewer chunk 0123456789 ", 3000)));

    [Fact]
    public void CompressionHelper_RoundTrips()
    {
        CompressionHelper helper = new CompressionHelper();
        byte[] packed = helper.compressData(Sample);
        Assert.True(packed.Length < Sample.Length);
        Assert.Equal(Sample, helper.uncompressData(packed));

        // zlib format: a deflate header, then the Adler-32 of the data, big-endian.
        Assert.Equal(0x78, packed[0]);
        Assert.Equal(0, ((packed[0] << 8) | packed[1]) % 31);
        uint a = 1, b = 0;
        foreach (byte x in Sample) { a = (a + x) % 65521; b = (b + a) % 65521; }
        byte[] trailer = packed.Skip(packed.Length - 4).ToArray();
        Assert.Equal((b << 16) | a, (uint)(trailer[0] << 24 | trailer[1] << 16 | trailer[2] << 8 | trailer[3]));
    }

    [Fact]
    public void AESEncryptionTool_RoundTripsInWholeBlocks()
    {
        AESEncryptionTool tool = new AESEncryptionTool();
        byte[] plain = Sample.Take(1000).ToArray();
        byte[] cipher = tool.EncryptData(plain);
        Assert.Equal(1008, cipher.Length);
        Assert.NotEqual(plain, cipher.Take(1000).ToArray());
        Assert.Equal(plain, tool.DecryptData(cipher));
    }

    [Fact]
    public void DragAndDropResponse_ReadsCompressedSizeThenIsDir()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(RPCCommandResponseDragAndDrop));
        string xml = "<message><responseDragAndDropMessage><action>1</action><name>a.txt</name><location>C:\\in</location>"
            + "<filesizeInBytes>10</filesizeInBytes><compressedSize>7</compressedSize><isDir>1</isDir></responseDragAndDropMessage></message>";
        ResponseDragAndDropMessage item = ((RPCCommandResponseDragAndDrop)serializer.Deserialize(new StringReader(xml))).Items[0];
        Assert.Equal(7, item.compressedSize);
        Assert.Equal(1, item.isDir);
    }
}

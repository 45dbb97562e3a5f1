using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using RPCHostDnDUtility.CommonClasses;
using Xunit;

public class TransferTests
{
    private static readonly byte[] Sample = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("host to viewer chunk 0123456789 ", 3000)));

    [Fact]
    public void CompressionHelper_RoundTrips()
    {
        CompressionHelper helper = new CompressionHelper();
        byte[] packed = helper.compressFileAndWriteToFile(Sample);
        Assert.True(packed.Length < Sample.Length);
        Assert.Equal(Sample, helper.uncompressFileAndWriteToFile(packed));
    }

    [Fact]
    public void CompressionHelper_WritesZlibFormat()
    {
        byte[] packed = new CompressionHelper().compressFileAndWriteToFile(Sample);
        Assert.Equal(0x78, packed[0]);
        Assert.Equal(0, ((packed[0] << 8) | packed[1]) % 31);

        using (DeflateStream inflate = new DeflateStream(new MemoryStream(packed, 2, packed.Length - 2), CompressionMode.Decompress))
        using (MemoryStream plain = new MemoryStream())
        {
            inflate.CopyTo(plain);
            Assert.Equal(Sample, plain.ToArray());
        }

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
    public void CArchiveList_GetWalksInOrderAndRewinds()
    {
        CArchiveList list = new CArchiveList();
        list.add(@"C:\a\");
        list.add(@"C:\a\b.txt");
        string item = null;
        Assert.Equal(1, list.get(ref item));
        Assert.Equal(@"C:\a\", item);
        Assert.Equal(1, list.get(ref item));
        Assert.Equal(@"C:\a\b.txt", item);
        Assert.Equal(0, list.get(ref item));
        Assert.Equal(@"C:\a\b.txt", item);

        list.goto_beginning();
        Assert.Equal(1, list.get(ref item));
        Assert.Equal(@"C:\a\", item);

        list.clear_list();
        list.add("x");
        Assert.Equal(1, list.get(ref item));
        Assert.Equal("x", item);
    }
}

using System;
using System.IO;
using System.Text;
using TruePrintServer;
using Xunit;

public class PipeBlockTests
{
    // One job in the pipe's wire layout: header (uint32 length + byte type), then the block.
    private static BinaryReader Job(string docName, byte[] page)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        w.Write(261u); w.Write((byte)1); w.Write(7u);
        byte[] name = new byte[256];
        Encoding.ASCII.GetBytes(docName).CopyTo(name, 0);
        w.Write(name);
        w.Write(4u); w.Write((byte)2); w.Write(7u);
        w.Write(8u + (uint)page.Length); w.Write((byte)3); w.Write(7u); w.Write((uint)page.Length); w.Write(page);
        w.Write(0u); w.Write((byte)4);
        ms.Position = 0;
        return new BinaryReader(ms);
    }

    [Theory]
    [InlineData(4)]
    [InlineData(255)]
    public void ReadsAJobBlockByBlock(int nameLength)
    {
        string docName = new string('d', nameLength);
        BinaryReader reader = Job(docName, new byte[] { 1, 2, 3 });
        pipemessageheader h = new pipemessageheader();

        h.readHeader(reader);
        Assert.Equal(1, h.blockType);
        startDocBlock d = new startDocBlock();
        d.readDocBlock(reader);
        Assert.Equal(7u, d.jobID);
        Assert.Equal(docName, d.docName);

        h.readHeader(reader);
        Assert.Equal(2, h.blockType);
        startPageBlock p = new startPageBlock();
        p.readPageBlock(reader);
        Assert.Equal(7u, p.jobID);

        h.readHeader(reader);
        Assert.Equal(3, h.blockType);
        endPageBlock e = new endPageBlock();
        e.readPageBlock(reader);
        Assert.Equal(7u, e.jobID);
        Assert.Equal(new byte[] { 1, 2, 3 }, reader.ReadBytes((int)e.dataLen));

        h.readHeader(reader);
        Assert.Equal(4, h.blockType);
        Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
    }

    [Fact]
    public void LoadsThePdfWriterBesideTheProgram()
    {
        object plugin = PluginLoader.Load();
        Assert.Equal("PDFWriter.DocumentWriter", plugin.GetType().FullName);
    }
}

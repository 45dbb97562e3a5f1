using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using PdfSharp.Pdf.IO;
using PluginInterface;
using Xunit;

public class WriterTests : IDisposable, IHost
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private object plugin;

    void IHost.ShowFeedback(string feedback) { }

    public void Dispose()
    {
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    // Creates the plug-in from its assembly by reflection, as the print server does, and starts job 7.
    private void Start(string assembly)
    {
        Type type = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly + ".dll"))
            .GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t));
        plugin = Activator.CreateInstance(type);
        Call("Initialize", this);
        plugin.GetType().InvokeMember("DocumentFolder", BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, null, plugin, new object[] { folder });
        Assert.True((bool)Call("startDocument", "doc", 7u));
    }

    private object Call(string name, params object[] args)
    {
        return plugin.GetType().InvokeMember(name, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, plugin, args);
    }

    // Page 1 is a 40x30 PNG, page 2 bytes that are no image, page 3 a 20x50 BMP; both images are blue with a red top-left pixel.
    private bool[] WritePages()
    {
        return new[] { (bool)Call("writePage", 1, Page(40, 30, ImageFormat.Png)), WriteBadPage(2), (bool)Call("writePage", 3, Page(20, 50, ImageFormat.Bmp)) };
    }

    private bool WriteBadPage(int pageNumber)
    {
        try { return (bool)Call("writePage", pageNumber, new MemoryStream(new byte[] { 1, 2, 3, 4 })); }
        // Mono's Bitmap(Stream) takes any bytes, so there the writer fails later, past its own catch;
        // the print server catches and logs that just as it ignores false.
        catch (TargetInvocationException) when (Type.GetType("Mono.Runtime") != null) { return false; }
    }

    private static MemoryStream Page(int width, int height, ImageFormat format)
    {
        MemoryStream stream = new MemoryStream();
        using (Bitmap bmp = new Bitmap(width, height))
        {
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.Blue);
            bmp.SetPixel(0, 0, Color.Red);
            bmp.Save(stream, format);
        }
        stream.Position = 0;
        return stream;
    }

    private static void AssertPage(string file, int width, int height)
    {
        using (Bitmap bmp = new Bitmap(file))
        {
            Assert.Equal(new Size(width, height), bmp.Size);
            AssertColor(Color.Red, bmp.GetPixel(0, 0));
            AssertColor(Color.Blue, bmp.GetPixel(width - 1, height - 1));
        }
    }

    // GIF pages go through a palette, so colours are compared with a small tolerance.
    private static void AssertColor(Color expected, Color actual)
    {
        Assert.True(Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) + Math.Abs(expected.B - actual.B) < 24, actual.ToString());
    }

    [Theory]
    [InlineData("BitmapWriter", "bmp")]
    [InlineData("GIFWriter", "gif")]
    [InlineData("PNGWriter", "png")]
    public void PageWritersWriteOneFilePerPageAndSkipABadPage(string assembly, string extension)
    {
        Start(assembly);
        Assert.Equal(new[] { true, false, true }, WritePages());
        Assert.True((bool)Call("endDocument"));
        string job = Path.Combine(folder, "7");
        Assert.Equal(new[] { "1." + extension, "3." + extension }, Directory.GetFiles(job).Select(Path.GetFileName).OrderBy(n => n));
        AssertPage(Path.Combine(job, "1." + extension), 40, 30);
        AssertPage(Path.Combine(job, "3." + extension), 20, 50);
    }

    [Fact]
    public void PdfWriterWritesDocumentPdfUnderItsOwnFolder()
    {
        Start("PDFWriter");
        string job = Path.Combine((string)plugin.GetType().GetProperty("DocumentFolder").GetValue(plugin), "7");
        try
        {
            Assert.Equal(new[] { true, false, true }, WritePages());
            Assert.True((bool)Call("endDocument"));
            using (var pdf = PdfReader.Open(Path.Combine(job, "Document.pdf"), PdfDocumentOpenMode.Import))
            {
                // The bad page stays in as a blank page; a wide image turns its page to landscape.
                Assert.Equal(3, pdf.PageCount);
                Assert.True(pdf.Pages[0].Width > pdf.Pages[0].Height);
                Assert.True(pdf.Pages[2].Width < pdf.Pages[2].Height);
            }
        }
        finally
        {
            Directory.Delete(job, true);
        }
    }

    [Fact]
    public void TiffWriterWritesFirstPageOfDocumentTif()
    {
        // libgdiplus cannot append TIFF frames (SaveAdd and the Flush in endDocument are not
        // implemented there), so only the first page is checked.
        Start("TIFFWriter");
        Assert.True((bool)Call("writePage", 1, Page(40, 30, ImageFormat.Png)));
        Assert.False(WriteBadPage(2));
        try { Call("endDocument"); }
        catch (TargetInvocationException e) when (e.InnerException is NotImplementedException) { }
        AssertPage(Path.Combine(folder, "7", "Document.tif"), 40, 30);
    }
}

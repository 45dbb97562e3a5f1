// Stand-in for the ZLIB.NET zlib streams (namespace zlib): ZOutputStream/ZInputStream over DotNetZip's ZlibStream, zlib format.
using System.IO;
using Ionic.Zlib;

namespace zlib
{
    /// <summary>
    /// With a level it compresses what is written to it; without one it decompresses what is written to it.
    /// finish() ends the zlib stream and leaves the output stream open.
    /// </summary>
    public class ZOutputStream : ZlibStream
    {
        public ZOutputStream(Stream output, int level)
            : base(output, CompressionMode.Compress, level < 0 ? CompressionLevel.Default : (CompressionLevel)level, true)
        {
        }

        public ZOutputStream(Stream output)
            : base(output, CompressionMode.Decompress, true)
        {
        }

        public void finish()
        {
            Close();
        }
    }

    /// <summary>
    /// Reads zlib data from the input stream and hands back the decompressed bytes; Read() returns -1 at the end.
    /// </summary>
    public class ZInputStream : ZlibStream
    {
        public ZInputStream(Stream input)
            : base(input, CompressionMode.Decompress)
        {
        }

        public int Read()
        {
            return ReadByte();
        }
    }
}

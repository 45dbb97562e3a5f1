using System.IO;
using zlib;

namespace RPCViewerDnDUtility.CommonClasses
{
    public class CompressionHelper
    {
        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[61440];
            int len;
            while ((len = input.Read(buffer, 0, 61440)) > 0)
            {
                output.Write(buffer, 0, len);
            }
            output.Flush();
        }

        public byte[] compressData(byte[] inData)
        {

            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream, -1))//zlibConst.Z_DEFAULT_COMPRESSION
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }

        public byte[] uncompressData(byte[] inData)
        {
            if (inData == null)
            {
                RPCViewerDnDLog.WriteLogFile("uncompressData: inData is null");
                return null;
            }
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }
    }
}

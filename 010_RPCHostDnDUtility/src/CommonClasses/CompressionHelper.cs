/*
 * Compresses and decompresses byte arrays and files with the zlib port: CopyStream pumps data
 * through a ZOutputStream, and the result is collected in a MemoryStream.
 */
using System;
using System.Windows.Controls;
using System.IO;
using zlib;

namespace RPCHostDnDUtility.CommonClasses
{
    public class CompressionHelper
    {
        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            // Copies in 61,440-byte blocks until Read returns 0, then flushes the output.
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
                // finish() writes the remaining deflate output and the stream trailer; calling
                // ToArray before it would return incomplete data.
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }

        private static byte[] GetBytes(string str)
        {
            // Copies each UTF-16 char as two bytes in memory order, so "ab" becomes 4 bytes; no
            // text encoding is applied.
            byte[] bytes = new byte[str.Length * 2];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public byte[] uncompressData(byte[] inData)
        {
            // Null input is logged and gives null rather than an exception.
            if (inData == null)
            {
                RPCHostDnDLog.WriteLogFile("uncompressData: inData is null");
                return null;
            }
            // A ZOutputStream built without a level inflates, so compressed input written to it
            // comes out decompressed.
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }

        public byte[] uncompressFile(string inFile, string outFile)
        {
            int data = 0;
            int endfile = -1;
            Stream toOutPutS = new MemoryStream();

            // Reads the zlib file one byte at a time into memory until Read returns -1.
            using (ZInputStream inStream = new ZInputStream(File.Open(inFile, FileMode.Open, FileAccess.Read)))
            {
                while (endfile != (data = inStream.Read()))//while there is still data in the input stream
                {
                    Byte b = (Byte)data; //convert it to an 8-bit bitptr
                    toOutPutS.WriteByte(b);//and write it to the output stream that we will write to a file
                }
            }

            // Convert.ToInt32 throws OverflowException once the decompressed data exceeds
            // int.MaxValue bytes.
            int lenght = Convert.ToInt32(toOutPutS.Length);
            byte[] bytes = new byte[lenght];

            toOutPutS.Position = 0;
            toOutPutS.Read(bytes, 0, lenght);// The bytes you want.
            toOutPutS.Close();

            // StreamWriter creates or overwrites outFile; writing through its BaseStream stores
            // the raw bytes with no text encoding.
            using (StreamWriter streamWriter = new StreamWriter(outFile))
            {
                streamWriter.BaseStream.Write(bytes, 0, bytes.Length);
            }

            return bytes;
        }
    }
}

/*
 * Reads a fixed source file in chunks of up to 51,200 bytes, compresses then encrypts each chunk
 * and appends it to one output file, then passes the same encrypted bytes back through decryption
 * and decompression and appends the result to a second file. Both outputs are opened in append
 * mode per chunk, so they keep any earlier contents. The three paths are fixed fields.
 */
using System;
using System.IO;

namespace FileBrowser.cs
{
    class FileOperationForTransfer
    {
        string modifiedSource = @"c:\Users\SampleUser\modifiedSource.txt";
        string finalSource =@"c:\Users\SampleUser\finalSource.txt";
        string finalDestination =@"c:\Users\SampleUser\finalDestination.txt";
        public AESEncryptionTool encryptTool = new AESEncryptionTool();
        public CompressionHelper compressTool = new CompressionHelper();
        /// <summary>
        /// 102400 / 2 = 51,200 bytes per read.
        /// </summary>
        int _bufferSize = 102400 / 2;
        public FileOperationForTransfer()
        {
        }
        public void ReadFile()
        {
            try
            {
                using Stream stream = File.OpenRead(modifiedSource);
                byte[] fileContents = new byte[_bufferSize];

                // The first read is capped at the file length; an empty file reads 0 bytes and
                // produces no output.
                long bytesPerChunk = Math.Min(_bufferSize, stream.Length);
                int bytesRead = stream.Read(fileContents, 0, Convert.ToInt32(bytesPerChunk));
                if (bytesRead != 0)
                {
                    while (bytesRead > 0)
                    {
                        byte[] chunk = new byte[bytesRead];
                        // Copying trims the chunk to the bytes actually read, so a last short
                        // chunk carries no stale buffer data.
                        Array.Copy(fileContents, chunk, bytesRead);
                        SendChunkForProcessing(chunk);
                        bytesRead = stream.Read(fileContents, 0, _bufferSize); 
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        public void SendChunkForProcessing(byte[] fileContents)
        {
            byte[] compressedData = compressTool.compressData(fileContents);
            byte[] finalSourceData = encryptTool.EncryptData(compressedData);

           using (FileStream fs = new FileStream(finalSource, FileMode.Append, FileAccess.Write))
           {
                fs.Write(finalSourceData, 0, finalSourceData.Length);
            }
            // Reverses the bytes just produced instead of re-reading finalSource.
            SendChunkForReverseProcessing(finalSourceData);
        }

        public void GetBackFile()
        {
        }

        public void SendChunkForReverseProcessing(byte[] finalSourceData)
        {
            byte[] decryptedData = encryptTool.DecryptData(finalSourceData);
            // Decryption must come before decompression, the reverse of the order in
            // SendChunkForProcessing.
            byte[] uncompressedData = compressTool.uncompressData(decryptedData);

            using (FileStream fs = new FileStream(finalDestination, FileMode.Append, FileAccess.Write))
            {
                fs.Write(uncompressedData, 0, uncompressedData.Length);
            }
        }
    }
}

/*
 * Builds one multi-page TIFF per print job from page images handed in by a host. startDocument
 * must run first because it sets the job folder under DocumentFolder. Each writePage call
 * re-encodes its page as TIFF: page 1 creates the file and keeps its image in the tiff field, and
 * later pages are appended through that image. endDocument flushes and releases it, and
 * displayDocument opens the finished file through the Windows shell.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using PluginInterface;

namespace TIFFWriter
{
    [PlugDisplayName("TIFF")]
    [PlugDescription("This plugin is for creating TIFF files")]
    public class DocumentWriter : IPlugin
    {
        
        #region IPlugin Members

        [DllImport("shell32.dll")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, 
            string lpOperation, 
            string lpFile, 
            string lpParameters,
            string lpDirectory, 
            int nShowCmd);

        private IHost ourHost;
        private uint jobID;
        /// <summary>
        /// Holds the first page's image between calls; every later page is appended through it, so
        /// it must stay alive until endDocument.
        /// </summary>
        private Image tiff;
        private string filePath ="";
        /// <summary>
        /// Looked up once per instance.
        /// </summary>
        private ImageCodecInfo encoderInfo = GetEncoderInfo("image/tiff");

        public string DocumentFolder { get; set; }

        public void Initialize(IHost host)
        {
            ourHost = host;
        }

        public bool startDocument(string docName, uint jobId)
        {
            jobID = jobId;
            // For example, folder C:\Docs and job 42 give C:\Docs\42; a repeated job id reuses
            // that folder and its Document.tif path.
            filePath = Path.Combine(DocumentFolder, jobID.ToString());
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            return true;
        }

        public bool writePage(int PageNumber, MemoryStream data)
        {
            try
            {
                using Bitmap pageBitmap = new Bitmap(data);

                MemoryStream dataMemoryStream = new MemoryStream();
                EncoderParameters encoderParameters;

                // Re-encoding into memory gives Image.FromStream TIFF data, whatever format the
                // incoming page used.
                pageBitmap.Save(dataMemoryStream, ImageFormat.Tiff);
                // Page 1 is recognised by its number alone, so a job's pages must start at 1; a
                // later page that arrives while tiff is null throws, is caught, and returns false.
                if (PageNumber == 1)
                {
                    tiff = Image.FromStream(dataMemoryStream);
                    encoderParameters = new EncoderParameters(2);
                    EncoderParameter param1;
                    // One-bit images get CCITT Group 4 compression, which suits bilevel data;
                    // every other pixel format gets LZW.
                    if (pageBitmap.PixelFormat == PixelFormat.Format1bppIndexed)
                    {
                        param1 = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                    }
                    else
                    {
                        param1 = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionLZW);

                    }
                    encoderParameters.Param[0] = param1;
                    // MultiFrame keeps the file open so later SaveAdd calls can append frames
                    // until the Flush in endDocument.
                    param1 = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
                    encoderParameters.Param[1] = param1;
                    tiff.Save(Path.Combine(filePath, "Document.tif"), encoderInfo, encoderParameters);
                }
                else
                {
                    using Image pg = Image.FromStream(dataMemoryStream);
                    EncoderParameter param1;
                    encoderParameters = new EncoderParameters(2);
                    // FrameDimensionPage makes SaveAdd append pg as a new page of the file that
                    // was opened on page 1.
                    param1 = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
                    EncoderParameter param2;
                    if (pg.PixelFormat == PixelFormat.Format1bppIndexed)
                    {
                        param2 = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                    }
                    else
                    {
                        param2 = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionLZW);
                    }
                    encoderParameters.Param[0] = param2;
                    encoderParameters.Param[1] = param1;

                    tiff.SaveAdd(pg, encoderParameters);

                }
                encoderParameters.Dispose();
            }
            catch (Exception ex)
            {
                // The error is only logged; the caller sees the failure only through the false
                // result.
                Console.WriteLine("DocumentWriter:writePage - failed: " + ex.Message);
                return false;
            }
            return true;
        }

        public bool endDocument()
        {
            if (tiff != null)
            {
                // Flush closes the multi-frame file; the image is then released, so the next job
                // starts from its own page 1.
                EncoderParameter param = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.Flush);
                using EncoderParameters encoderParameters = new EncoderParameters(1);
                encoderParameters.Param[0] = param;
                tiff.SaveAdd(encoderParameters);
                tiff.Dispose();
                tiff = null;
            }
            return true;
        }
        
        /// <summary>
        /// Returns the first installed encoder whose MIME type matches exactly, or null if none
        /// does.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }



        public bool displayDocument()
        {
            // filePath comes from the most recent startDocument call, so this opens that job's
            // file.
            ShellExecute(IntPtr.Zero, "open", filePath + @"\Document.tif", "", "", 1);
            return true;
        }

        #endregion

    }
}

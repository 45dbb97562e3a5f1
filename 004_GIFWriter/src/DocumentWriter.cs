using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using PluginInterface;

namespace GIFWriter
{

	/*
	 * GIF writer
	 *
	 * Sample document writer plugin. This plugin writes a GIF file
	 * representing the entire rasterized page.
	 */
    [PlugDisplayName("GIF")]
    [PlugDescription("This plugin is for creating GIF files")]
    public class DocumentWriter : IPlugin
    {
        private IHost ourHost;
        private string filePath = "";
        private uint jobID;

        /* Win API to launch the application defined for every extension of file.*/
        [DllImport("shell32.dll")]
        static extern IntPtr ShellExecute(
        IntPtr hwnd,
        string lpOperation,
        string lpFile,
        string lpParameters,
        string lpDirectory,
        int nShowCmd);

        // Config
        public string DocumentFolder
        {
            get;
            set;
        }

        public void Initialize(IHost host)
        {
            ourHost = host;
        }

        // Receive notification of a new job arriving at the print spooler

        public bool startDocument(String docName, uint jobId)
        {
            jobID = jobId;
            // Each job ID gets its own subfolder, so pages from separate jobs never overwrite each
            // other. DocumentFolder must be set first: Path.Combine throws on null.
            filePath = Path.Combine(DocumentFolder, jobID.ToString());
            if (!Directory.Exists(filePath))
            {
                // CreateDirectory would also succeed if the folder already existed, so this check
                // only skips a call that isn't needed.
                Directory.CreateDirectory(filePath);
            }
            return true;
        }

        //Write each bitmap page out as a .NET Bitmap object
        //which is saved as a GIF file named after the page number

        public bool writePage(int PageNumber, MemoryStream data)
        {
            try
            {
                //Convert the bitmap data to a .Net Bimap object
                using Bitmap orgBMP = new Bitmap(data);

                // Get the GIF encoder.

                ImageCodecInfo codecInfo = GetEncoderInfo("image/gif");

                // Create an EncoderParameters object.

                // An EncoderParameters object has an array of EncoderParameter

                // objects. In this case, there are two

                // EncoderParameter objects in the array.

                EncoderParameter myEncoderParameter = new EncoderParameter(Encoder.Compression, 2L);
                EncoderParameter myEncoderParameter1 = new EncoderParameter(Encoder.Quality, 0L);
                using EncoderParameters myEncoderParameters = new EncoderParameters(2);
                myEncoderParameters.Param[0] = myEncoderParameter;
                myEncoderParameters.Param[1] = myEncoderParameter1;
                // An existing file with the same page number in this job's folder is replaced. The
                // path depends on filePath, so startDocument has to run first.
                orgBMP.Save(Path.Combine(filePath, PageNumber.ToString() + ".gif"), codecInfo, myEncoderParameters);
            }

            catch (Exception e)
            {
                // Any failure, from decoding the stream to finding the encoder to saving, ends up
                // here and is reported only as a false return.
                Console.WriteLine("DocumentWriter:writePage - GIF creation failed: " + e.Message);
                return false;
            }

            return true;
        }

        //End of document
        public bool endDocument()
        {
            return true;
        }

        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            // The first encoder whose MIME type is an exact, case-sensitive match is used. If
            // there is no match the method returns null, and the Save call then fails inside
            // writePage's catch block.
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    /* Return the Information of this encodec */
                    return encoders[j];
                }
            }
            /* Return NULL if no putput encodec was found */
            return null;
        }

        public bool displayDocument()
        {
            //Launch the associated app to view gif file
            ShellExecute(IntPtr.Zero, "open", filePath + "\\1" + ".gif", "", "", 1);
            return true;
        }
    }
}

using System;
using PluginInterface;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
namespace BitmapWriter
{
    [PlugDisplayName("BMP"), PlugDescription("This plugin is for creating Bitmap files")]
    public class DocumentWriter : IPlugin
    {
        string filePath = "";    // This format writes to multiple directories so we need to store the path

        private IHost ourHost;
        private uint jobID;

        [DllImport("shell32.dll")]
        private static extern IntPtr ShellExecute(
            IntPtr hwnd,
            string lpOperation,
            string lpFile,
            string lpParameters,
            string lpDirectory,
            int nShowCmd
        );

        public string DocumentFolder
        {
            get;
            set;
        }

        public void Initialize(PluginInterface.IHost host)
        {
            ourHost = host;
        }

        //called by Spooler to initalize a new document
        public bool startDocument(string docName, uint jobId)
        {
            jobID = jobId;

            // Prepare the filename and path for the documents being created
            filePath = Path.Combine(DocumentFolder, jobID.ToString());

            if (!Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            return true;
        }
        //called by Spooler when a page is available
        public bool writePage(int PageNumber, MemoryStream data)
        {
            // Each page becomes "<DocumentFolder>\<jobID>\<PageNumber>.bmp", e.g. job 7 page 3
            // gives "...\7\3.bmp"; a repeated page number overwrites the earlier file.
            string fileName = Path.Combine(filePath, PageNumber.ToString() + ".bmp");

            Bitmap image;
            try
            {
                // An unreadable stream is logged and reported as false rather than thrown to the
                // spooler.
                image = new Bitmap(data);
            }
            catch (Exception e)
            {
                Console.WriteLine("BitmapWriter:writePage - Bitmap creation failed: " + e.Message);
                return false;
            }

            using (image)
                image.Save(fileName);

            return true;

        }
        //called by Spooler when last page is available
        public bool endDocument()
        {
            return true;
        }

        public bool displayDocument()
        {
            const int SW_SHOWNORMAL = 1;

            // The viewer is always pointed at page 1 of the last started job; this assumes the
            // spooler numbers pages from 1, and the call's return value is not checked, so this
            // always reports true.
            ShellExecute(IntPtr.Zero, "open", filePath + @"\" + "1.bmp", "", "", SW_SHOWNORMAL);

            return true;
        }
    }
}

/*
 * Saves each page of a print job as a PNG image in a folder for that job, and can later open the
 * first page. startDocument must run first. It builds filePath from DocumentFolder and the job id,
 * and writePage and displayDocument then use that path.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using PluginInterface;


namespace PNGWriter
{
    [PlugDisplayName("PNG")]
    [PlugDescription("This plugin is for creating PNG files")]
    public class DocumentWriter : IPlugin
    {
        private string filePath = "";
        private IHost ourHost;
        private UInt32 jobID;

        [DllImport("shell32.dll")]
        static extern IntPtr ShellExecute(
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


        public void Initialize( IHost host )
        {
			ourHost = host;
        }
        public bool startDocument(String docName, UInt32 jobId)
        {
            jobID = jobId;
            // For example, DocumentFolder "C:\out" with job 42 gives "C:\out\42".
            filePath = Path.Combine(this.DocumentFolder, jobID.ToString());
            if (!System.IO.Directory.Exists(filePath))
            {
                System.IO.Directory.CreateDirectory(filePath);
            }
			return true;
		}
        public bool writePage(int PageNumber, MemoryStream data)
        {
			try
			{
                using Bitmap bitmap = new Bitmap(data);
                // The stream must hold an image that GDI+ can decode; otherwise the catch below
                // returns false. Page 3 is saved as "3.png".
                bitmap.Save(Path.Combine(filePath, PageNumber + ".png"), System.Drawing.Imaging.ImageFormat.Png);
			}
			catch ( Exception PNGex )
			{
				Console.WriteLine("DocumentWriter:writePage - PNG creation failed: " + PNGex.Message);
				return false;
			}
			return true;
        }
        public bool endDocument()
        {
			return true;
		}
        public bool displayDocument()
        {
            // Opens the file "1.png" with the shell's default program for it. The ShellExecute
            // result is not checked, so this method returns true either way.
            ShellExecute(IntPtr.Zero, "open", filePath + @"\1.png", "", "", 1);
            return true;
        }
    }
}

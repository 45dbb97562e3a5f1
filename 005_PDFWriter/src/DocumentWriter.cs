/*
 * Turns a print job's page images into a PDF file inside a per-job folder, and can open that file
 * or report a file path to a local service. startDocument has to be called first: it sets the job
 * folder path and creates the in-memory PdfDocument. writePage then adds one page per image.
 * endDocument saves the document, and displayDocument opens the saved file.
 * SendPDFFileInformationToService is separate from this sequence and sends a length-prefixed path
 * over a local TCP socket.
 */
using System;
using System.Text;
using PluginInterface;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.IO;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace PDFWriter
{
    [PlugDisplayName("PDF")]
    [PlugDescription("This plugin is for creating PDF files")]
    public class DocumentWriter : IPlugin
    {
        #region Global Variables
        public string DocumentFolder { get; set; }
        private IHost ourHost;
        /// <summary>
        /// Job number used as the name of the job's subfolder.
        /// </summary>
        private uint jobID;
        private string filePath = "";
        private PdfDocument PDFDocument;
        Socket m_localhostSock;
        #endregion

        public void Initialize(IHost host)
        {
              ourHost = host;
        }

        #region Global Procedures - User
        [DllImport("shell32.dll")]
        static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation,
        string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
        #endregion

        /// <summary>
        /// Both folder levels are created if they are missing, so a later save into filePath finds
        /// its directory. Each call replaces any earlier document with a new, empty one.
        /// </summary>
        public bool startDocument(string docName, uint jobId)
        {
            jobID = jobId;
            DocumentFolder = System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.CommonApplicationData) +
                    "\\CalvaBex\\Print";
            if (!Directory.Exists(DocumentFolder))
            {
                Directory.CreateDirectory(DocumentFolder);
            }

            // For example, job 42 gives the print folder path plus "\42".
            filePath = DocumentFolder + "\\" + jobID.ToString();

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            PDFDocument = new PdfDocument();

            return true;
        }

        public bool writePage(int PageNumber, System.IO.MemoryStream data)
        {
            PdfPage page = PDFDocument.AddPage();
            Bitmap bmp;
            try
            {
                bmp = new Bitmap(data);
            }
            catch (Exception e)
            {
                Console.WriteLine("PDFWriter:writePage - Bitmap creation failed: " + e.Message);
                return false;
            }

            // Building the Bitmap consumed the stream, so it is rewound to let XImage read the
            // image from its first byte.
            data.Position = 0;
            XImage xbitmap = XImage.FromStream(data);
            // A 1100x850 image gives a landscape page; square or taller images stay portrait.
            if (bmp.Width > bmp.Height)
            { page.Orientation = PageOrientation.Landscape; }
            else
            { page.Orientation = PageOrientation.Portrait; }
            XGraphics gfx = XGraphics.FromPdfPage(page);

            gfx.DrawImage(xbitmap, new XPoint(0, 0));

            bmp.Dispose();
            return true;
        }

        public bool endDocument()
        {
            // Writes the fixed name Document.pdf into the folder set by startDocument.
            PDFDocument.Save(filePath + "\\Document.pdf");

            return true;
        }

        public bool displayDocument()
        {
            // The "open" verb launches whatever application is associated with .pdf files, and 1
            // asks for a normal window.
            ShellExecute(IntPtr.Zero, "open", filePath + "\\Document.pdf", "", "", 1);
            return true;
        }

        public void SendPDFFileInformationToService(string PDFfilePath)
        {
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 25099);
            // The socket is kept in the field below so that Send can write to it.
            Socket m_localhostSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            m_localhostSock.Connect(remoteEP);
            this.m_localhostSock = m_localhostSock;

            byte[] filePathBytes = Encoding.UTF8.GetBytes(PDFfilePath);
            int filePathLength = filePathBytes.Length;

            // The 4-byte length uses this machine's byte order; a 20-byte path is sent as 4 length
            // bytes followed by 20 path bytes.
            byte[] filePathLengthBytes = BitConverter.GetBytes(filePathLength);

            // send file path length
            Send(filePathLengthBytes, 4);

            // send file path
            Send(filePathBytes, filePathLength);
            m_localhostSock.Shutdown(SocketShutdown.Both);
            m_localhostSock.Close();
        }

        public void Send(byte[] ArrToSend, int SizeToSend)
        {
            // Nothing is sent for a zero or negative size or when no socket has been stored.
            if (SizeToSend > 0 && this.m_localhostSock != null)
            {
                this.m_localhostSock.Send(ArrToSend, SizeToSend, SocketFlags.None);
            }
        }
    }
}

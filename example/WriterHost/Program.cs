using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PluginInterface;

namespace WriterHost
{
    // Does the print server's part for one job: loads a writer plug-in and hands it each image file as a page.
    class Program : IHost
    {
        public void ShowFeedback(string feedback)
        {
            Console.WriteLine("feedback: " + feedback);
        }

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: WriterHost.exe <writer.dll> <DocumentFolder> <image>...");
                return 1;
            }
            Type type = Assembly.LoadFrom(Path.GetFullPath(args[0])).GetTypes()
                .First(t => typeof(IPlugin).IsAssignableFrom(t));
            IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
            plugin.Initialize(new Program());
            plugin.DocumentFolder = args[1];
            const uint jobId = 1;
            plugin.startDocument("WriterHost", jobId);
            for (int page = 1; page < args.Length - 1; page++)
            {
                bool written = plugin.writePage(page, new MemoryStream(File.ReadAllBytes(args[page + 1])));
                Console.WriteLine("page " + page + " (" + args[page + 1] + "): " + (written ? "written" : "failed"));
            }
            plugin.endDocument();
            Console.WriteLine(type.FullName + " wrote job " + jobId + " under " + plugin.DocumentFolder);
            return 0;
        }
    }
}

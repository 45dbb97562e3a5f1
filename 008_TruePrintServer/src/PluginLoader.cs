using System;
using System.IO;
using System.Reflection;
using PluginInterface;

namespace TruePrintServer
{
    public partial class Listener
    {
        void loadPlugin()
        {
            plugin = PluginLoader.Load();
            pluginType = plugin.GetType();
            IsPluginLoaded = true;
        }
    }

    /// <summary>
    /// Loads the PDF writer plug-in (PDFWriter.dll beside the program) and hands it its host.
    /// </summary>
    static class PluginLoader
    {
        public static object Load()
        {
            Type type = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFWriter.dll")).GetType("PDFWriter.DocumentWriter", true);
            object writer = Activator.CreateInstance(type);
            type.InvokeMember("Initialize", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, writer, new object[] { new PrintHost() });
            return writer;
        }
    }

    /// <summary>
    /// The host handed to the plug-in: its feedback goes to the print server's log.
    /// </summary>
    class PrintHost : IHost
    {
        public void ShowFeedback(string feedback)
        {
            LogWriter.MakeLogEntry("Plugin - " + feedback);
        }
    }
}

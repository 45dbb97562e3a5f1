using System;

namespace PluginInterface
{
    /// <summary>
    /// Attribute denoting a display name
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PlugDisplayNameAttribute : Attribute
    {
        private string _displayName;

        /// <summary>
        /// Construct the attribute
        /// </summary>
        /// <param name="DisplayName">The display name to display on the UI</param>
        public PlugDisplayNameAttribute(string DisplayName)
        {
            // Stored as given; ToString returns it unchanged, so a null name reaches the UI as
            // null.
            _displayName = DisplayName;
        }

        /// <summary>
        /// String of the display name
        /// </summary>
        /// <returns>The display name</returns>
        public override string ToString()
        {
            return _displayName;
        }
    }

    /// <summary>
    /// Attribute to describe the plug's operation
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PlugDescriptionAttribute : Attribute
    {
        private string _description;

        /// <summary>
        /// Construct the attribute
        /// </summary>
        /// <param name="Description">Description of what the plug does</param>
        public PlugDescriptionAttribute(string Description)
        {
            // Stored as given and returned unchanged by ToString.
            _description = Description;
        }

        /// <summary>
        /// String of the description
        /// </summary>
        public override string ToString()
        {
            return _description;
        }
    }

    /// <summary>
    /// Exception that should be thrown when a plug-in is not in the correct format
    /// </summary>
    public class PlugNotValidException : Exception
    {
        /// <summary>
        /// Construct the exception
        /// </summary>
        /// <param name="type">Type of the plug-in invalid</param>
        /// <param name="Message">Description of why it is invalid</param>
        public PlugNotValidException(Type type, string Message)
            : base("The plug-in " + type.Name + " is not valid\n" + Message)
        {
        }
    }

    /// <summary>
    /// Interface which should be used as a callback by Plug-ins
    /// </summary>
    public interface IHost
    {
        /// <summary>
        /// Display text to the user
        /// </summary>
        /// <param name="feedback">Text to display</param>
        void ShowFeedback(string feedback);
    }
}

namespace PluginInterface
{
    using System.IO;

    /// <summary>
    /// Interface that a Plug-in must implement.
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Called before any other member; the plug-in keeps the host to report feedback through
        /// IHost.ShowFeedback.
        /// </summary>
        void Initialize(IHost host);

        /// <summary>
        /// This value should be the path to where the files should be generated.
        /// </summary>
        string DocumentFolder { set; get; }

        /// <summary>
        /// Begins a job named docName; pages for it follow through writePage until endDocument.
        /// </summary>
        bool startDocument(string docName, uint jobId);

        /// <summary>
        /// Receives one page of the current job as a memory stream, to be written under
        /// DocumentFolder.
        /// </summary>
        bool writePage(int PageNumber, MemoryStream data);

        /// <summary>
        /// Finishes the job started by startDocument; displayDocument is meant to follow it.
        /// </summary>
        bool endDocument();

        bool displayDocument();
   }
}

using System.Globalization;
using System.Resources;

namespace ObriTo.Properties
{
    /// <summary>The strings of Resources.resx.</summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("ObriTo.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>The set-up button's text once unattended access is set up.</summary>
        internal static string ID18
        {
            get { return ResourceManager.GetString("ID18", Culture); }
        }

        /// <summary>The status line once unattended access is set up.</summary>
        internal static string ID19
        {
            get { return ResourceManager.GetString("ID19", Culture); }
        }
    }
}

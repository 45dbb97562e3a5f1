using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ObriTo
{
    /// <summary>One screen of this machine.</summary>
    public class Monitor
    {
        public Rectangle Bounds { get; private set; }

        private Monitor(Rectangle bounds)
        {
            Bounds = bounds;
        }

        /// <summary>Every screen attached to this machine.</summary>
        public static IEnumerable<Monitor> AllMonitors
        {
            get
            {
                foreach (Screen screen in Screen.AllScreens)
                    yield return new Monitor(screen.Bounds);
            }
        }
    }
}

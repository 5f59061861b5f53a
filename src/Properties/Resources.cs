/*
 * Reads four bitmaps by name from the assembly's embedded Properties.Resources set, through one
 * ResourceManager shared by every getter.
 */
namespace NRAR.RestAPI.Server.Properties
{
    using System.Drawing;
    using System.Resources;

    internal static class Resources
    {
        private static readonly ResourceManager resourceMan = new ResourceManager("NRAR.RestAPI.Server.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap Close
        {
            // GetObject returns null for a name it cannot find, so each getter can yield null; a
            // resource of another type would fail the cast.
            get { return (Bitmap)resourceMan.GetObject("Close"); }
        }

        internal static Bitmap ImageError
        {
            get { return (Bitmap)resourceMan.GetObject("ImageError"); }
        }

        internal static Bitmap Progress
        {
            get { return (Bitmap)resourceMan.GetObject("Progress"); }
        }

        internal static Bitmap ProgressError
        {
            get { return (Bitmap)resourceMan.GetObject("ProgressError"); }
        }
    }
}

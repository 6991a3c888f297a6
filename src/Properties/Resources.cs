namespace DominoAddin.Properties
{
    using System.Drawing;

    /// <summary>
    /// The add-in's images, embedded from the Resources folder. Each read returns a new bitmap.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap ibmLogoGray30
        {
            get { return Load("logo.png"); }
        }

        internal static Bitmap excl_mark
        {
            get { return Load("excl_mark.png"); }
        }

        internal static Bitmap _lock
        {
            get { return Load("lock.png"); }
        }

        internal static Bitmap cert
        {
            get { return Load("cert.png"); }
        }

        private static Bitmap Load(string fileName)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("DominoAddin.Resources." + fileName));
        }
    }
}

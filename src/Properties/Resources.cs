using System.Drawing;

namespace CommonResource.Properties
{
    /// <summary>
    /// The images embedded in the library. Both PNGs are blank placeholders for the product's art.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap EyeDropper => Load("EyeDropper.png");

        internal static Bitmap Gradation_Pop_up_BG => Load("Gradation_Pop_up_BG.png");

        private static Bitmap Load(string name) => new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("CommonResource.Properties." + name));
    }
}

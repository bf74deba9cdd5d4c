using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Text.RegularExpressions;

namespace MELMEVEX_PipeNetworkResources.Properties
{
    /// <summary>
    /// The products' embedded resources. Only images are asked for; each is a blank (transparent)
    /// placeholder made on request, sized by the "_WxH" end of its name (32x32 otherwise).
    /// </summary>
    public static class Resources
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager => resourceManager ??= new BlankImageResourceManager();

        private sealed class BlankImageResourceManager : ResourceManager
        {
            public override object GetObject(string name) => GetObject(name, null);

            public override object GetObject(string name, CultureInfo culture)
            {
                if (string.IsNullOrEmpty(name)) return null;
                int width = 32, height = 32;
                Match m = Regex.Match(name, @"_(\d{1,4})x(\d{1,4})$");
                if (m.Success)
                {
                    width = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                    height = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                }
                return new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }

            public override string GetString(string name) => null;

            public override string GetString(string name, CultureInfo culture) => null;
        }
    }
}

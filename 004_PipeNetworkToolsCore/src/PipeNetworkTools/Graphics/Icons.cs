using System;
using System.Collections.Generic;
using System.IO;

namespace PipeNetworkTools.Graphics
{
    /// <summary>
    /// Image files of the dialogs. The product's artwork is not part of this tree, so each image is
    /// a blank (transparent) PNG written once to the temp folder; the members give its path.
    /// </summary>
    internal static class PlaceholderImages
    {
        private static readonly Dictionary<string, string> paths = new Dictionary<string, string>();

        public static string Get(string name, int size)
        {
            lock (paths)
            {
                if (paths.TryGetValue(name, out string known))
                {
                    return known;
                }
                string folder = Path.Combine(Path.GetTempPath(), "PipeNetworkTools", "Images");
                string path = Path.Combine(folder, name + ".png");
                try
                {
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(folder);
                        using (var bmp = new System.Drawing.Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                        {
                            bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                }
                catch (Exception)
                {
                    // Without an image file the dialogs show no picture; the path is still given.
                }
                paths[name] = path;
                return path;
            }
        }
    }

    /// <summary>Icons of the entity types in the selection dialogs (paths of image files).</summary>
    public static class Icons
    {
        public static string Alignment => PlaceholderImages.Get("Alignment", 32);
        public static string PipeNetwork => PlaceholderImages.Get("PipeNetwork", 32);
        public static string ProfileView => PlaceholderImages.Get("ProfileView", 32);
        public static string Surface => PlaceholderImages.Get("Surface", 32);
    }

    /// <summary>The window icon of the dialogs (path of an image file).</summary>
    public static class Ui
    {
        public static string AppLogo => PlaceholderImages.Get("AppLogo", 32);
    }

    /// <summary>The product logos of the About dialog (paths of image files).</summary>
    public static class UiOther
    {
        public static string About_Logo => PlaceholderImages.Get("About_Logo", 128);
        public static string About_Logo_SlopeAcrossPipes => PlaceholderImages.Get("About_Logo_SlopeAcrossPipes", 128);
        public static string About_Logo_NetworkQuantitiesLabel => PlaceholderImages.Get("About_Logo_NetworkQuantitiesLabel", 128);
    }
}

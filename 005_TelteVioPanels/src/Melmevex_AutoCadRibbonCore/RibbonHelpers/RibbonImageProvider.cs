/*
 * Serves ribbon images from the resource manager of the context last passed to Initialize, caching
 * one image per name and size. Get32 and Get16 both go through Get, which loads the resource or
 * falls back to a transparent square and caches either result. A missing image is therefore looked
 * up only once per context. Load accepts a byte array, a stream or a System.Drawing image,
 * converting the last to PNG before decoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melmevex_AutoCadRibbonCore.Objects;

namespace Melmevex_AutoCadRibbonCore.RibbonHelpers
{
    /// <summary>
    /// Ribbon images from the current context's resources, scaled to 32 or 16 pixels. An image the
    /// resources do not hold (or cannot decode) gives a blank placeholder of the same size.
    /// </summary>
    public static class RibbonImageProvider
    {
        /// <summary>
        /// Keyed as "name|size", for example "Cmd_PipeSlopeSingle_256x256|16", so the 32 and 16
        /// pixel versions of a resource are cached apart.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> cache = new Dictionary<string, ImageSource>();
        private static ResourceManagerContext context;

        public static void Initialize(ResourceManagerContext resourceContext)
        {
            // ReferenceEquals means passing the same context again keeps the cache, while a new
            // context object clears it even if it wraps the same manager.
            if (!ReferenceEquals(context, resourceContext))
            {
                cache.Clear();
            }
            context = resourceContext;
        }

        public static ImageSource Get32(string name) => Get(name, 32);

        public static ImageSource Get16(string name) => Get(name, 16);

        private static ImageSource Get(string name, int size)
        {
            string key = name + "|" + size;
            if (!cache.TryGetValue(key, out ImageSource image))
            {
                // The blank fallback is cached too, so later calls for the same key never retry
                // the resource.
                image = Load(name, size) ?? Blank(size);
                cache[key] = image;
            }
            return image;
        }

        private static ImageSource Load(string name, int size)
        {
            try
            {
                // A null context or manager yields a null resource, which falls through to the
                // null stream below and so to the blank.
                object resource = context?.ResourceManager?.GetObject(name);
                Stream stream = resource switch
                {
                    byte[] bytes => new MemoryStream(bytes),
                    Stream s => s,
                    System.Drawing.Image bitmap => ToPng(bitmap),
                    _ => null
                };
                if (stream == null)
                {
                    return null;
                }
                // OnLoad makes the decoder read all pixels before the using block disposes the
                // stream. Without it the frame would refer to a closed stream.
                using (stream)
                {
                    BitmapFrame frame = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                    // Each axis is scaled on its own: a 256 by 256 resource at size 32 gets 0.125
                    // on both, while a non-square source is stretched into a square.
                    var scaled = new TransformedBitmap(frame, new ScaleTransform((double)size / frame.PixelWidth, (double)size / frame.PixelHeight));
                    // Freezing makes the cached image immutable and usable from any thread.
                    scaled.Freeze();
                    return scaled;
                }
            }
            catch (Exception)
            {
                // Any failure in reading, converting or decoding gives null, which Get turns into
                // the blank.
                return null;
            }
        }

        private static Stream ToPng(System.Drawing.Image bitmap)
        {
            var stream = new MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            // Rewound so the decoder reads the PNG from its start rather than from where Save left
            // off.
            stream.Position = 0;
            return stream;
        }

        private static ImageSource Blank(int size)
        {
            // Four bytes per pixel, so size 16 gives a 1024-byte buffer with a stride of 64. The
            // buffer is left all zero, which in Bgra32 means alpha 0, fully transparent.
            var blank = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[size * size * 4], size * 4);
            blank.Freeze();
            return blank;
        }
    }
}

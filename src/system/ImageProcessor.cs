/*
 * Builds the file paths and steps for preparing an image. CreateImagePath makes the folders, and
 * WritePngFileAsync stores the raw bytes as the PNG. ScalePngFile and WriteCompressedJpegFileAsync
 * both decode that PNG from disk, so it must be written first, and scaling must come before
 * compressing for the JPEG to get the new size. The path passed to the file methods must be the
 * compression folder for GetImageUri and GetCompressedUri to find the files.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using telvelio.IO;
using telvelio.shared;
using Path = System.IO.Path;

namespace telvelio.system
{
    /// <summary>
    /// Prepares a picked image for upload under cache storage: images/comp/&lt;id&gt;.png, scaled to
    /// the options' bounds, then &lt;id&gt;.jpg when compressed; images/image.info describes the last one.
    /// </summary>
    internal static class ImageProcessor
    {
        static string RootPath
        {
            get { return Path.Combine(Storage.CacheStorage.RootPath, "images"); }
        }

        static string CompPath
        {
            get { return Path.Combine(RootPath, "comp"); }
        }

        public static void CreateImagePath(out string rootPath, out string compPath)
        {
            rootPath = RootPath;
            compPath = CompPath;
            // Creates images and images/comp as needed and does nothing when they exist.
            Directory.CreateDirectory(compPath);
        }

        /// <summary>
        /// With KeepAspect the longer side is cut to MaxSize (or brought to it with ForceResize);
        /// without it each side is. No MaxSize keeps the size.
        /// </summary>
        public static ImageScale GetOutputBitmapScale(int width, int height, ImageOptions options)
        {
            // Examples: with KeepAspect, 4000x3000 and MaxSize 1000 give a factor of 0.25 and
            // 1000x750. ForceResize brings 500x250 up to 1000x500. Without KeepAspect, 4000x500
            // becomes 1000x500, changing the aspect.
            var scale = new ImageScale { Width = width, Height = height };
            int max = options.MaxSize;
            // A MaxSize of zero or below keeps the size even with ForceResize.
            if (max <= 0)
            {
                return scale;
            }
            if (!options.KeepAspect)
            {
                if (options.ForceResize || width > max)
                    scale.Width = max;
                if (options.ForceResize || height > max)
                    scale.Height = max;
                return scale;
            }
            int longest = Math.Max(width, height);
            if (options.ForceResize || longest > max)
            {
                double factor = (double)max / longest;
                // Math.Max keeps thin images at least one pixel: 4000x2 at 0.25 gives a height of
                // 0.5, which Math.Round rounds to 0 (to even), so it is raised to 1.
                scale.Width = Math.Max(1, (int)Math.Round(width * factor));
                scale.Height = Math.Max(1, (int)Math.Round(height * factor));
            }
            return scale;
        }

        public static string GetImageUri(string imageCacheId)
        {
            return Path.Combine(CompPath, imageCacheId + ".png");
        }

        public static string GetCompressedUri(string imageCacheId)
        {
            return Path.Combine(CompPath, imageCacheId + ".jpg");
        }

        public static async Task<bool> WritePngFileAsync(string path, string imageCacheId, byte[] pixels)
        {
            try
            {
                // The bytes are written unchanged under the .png name; any failure is reported and
                // gives false.
                await System.IO.File.WriteAllBytesAsync(Path.Combine(path, imageCacheId + ".png"), pixels);
                return true;
            }
            catch (Exception ex)
            {
                EH.Handle(ex, typeof(ImageProcessor));
                return false;
            }
        }

        public static void ScalePngFile(string path, string imageCacheId, ImageScale scale)
        {
            string file = Path.Combine(path, imageCacheId + ".png");
            // Unlike the async writers this method has no catch, so read, decode and write
            // failures reach the caller.
            Bitmap bitmap = BitmapFactory.DecodeFile(file);
            // When the size already matches, the file is left untouched.
            if (bitmap.Width == scale.Width && bitmap.Height == scale.Height)
            {
                return;
            }
            Bitmap scaled = Bitmap.CreateScaledBitmap(bitmap, scale.Width, scale.Height, true);
            using (var stream = new FileStream(file, FileMode.Create))
            {
                // The quality of 100 does not matter here, since PNG is lossless and Android
                // ignores quality for it.
                scaled.Compress(Bitmap.CompressFormat.Png, 100, stream);
            }
        }

        /// <summary>
        /// Writes the PNG as JPEG of the given quality; a level of 0 keeps the PNG and succeeds.
        /// </summary>
        public static async Task<bool> WriteCompressedJpegFileAsync(string path, string imageCacheId, int compressionLevel)
        {
            // The level is the JPEG quality passed to Bitmap.Compress. Android accepts 0 to 100
            // and throws above that, which the catch turns into false.
            if (compressionLevel <= 0)
            {
                return true;
            }
            try
            {
                Bitmap bitmap = await BitmapFactory.DecodeFileAsync(Path.Combine(path, imageCacheId + ".png"));
                using (var stream = new FileStream(Path.Combine(path, imageCacheId + ".jpg"), FileMode.Create))
                {
                    // Returns Compress's own success flag.
                    return await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, compressionLevel, stream);
                }
            }
            catch (Exception ex)
            {
                EH.Handle(ex, typeof(ImageProcessor));
                return false;
            }
        }

        public static void WriteImageInfoFile(string rootPath, ImageInfo info)
        {
            // Overwrites the single image.info in the images folder, so it always describes the
            // last image written.
            System.IO.File.WriteAllText(Path.Combine(rootPath, "image.info"), info.ToNiceJson());
        }
    }
}

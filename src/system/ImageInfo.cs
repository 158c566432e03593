using Newtonsoft.Json;

namespace telvelio.system
{
    /// <summary>
    /// A picked image after processing: its local file, its size and its id in the image cache.
    /// </summary>
    internal class ImageInfo
    {
        public ImageProcessResult ProcessResult;
        public ImageScale Scale;
        public string ImageCacheId;

        /// <summary>
        /// The processed file (the compressed JPEG, or the PNG when not compressed); null when
        /// compression failed.
        /// </summary>
        public string Uri;

        /// <summary>
        /// The picked image as PNG bytes.
        /// </summary>
        [JsonIgnore]
        public byte[] PreviewPixelArray;

        [JsonIgnore]
        public string Path
        {
            get { return Uri; }
        }
    }

    internal enum ImageProcessResult
    {
        Ok,
    }

    /// <summary>
    /// The size an image is scaled to.
    /// </summary>
    internal class ImageScale
    {
        public int Width;
        public int Height;
    }
}

using System;
using telvelio.shared;

namespace telvelio.system
{
    /// <summary>
    /// How a picked image is prepared and uploaded: format, bounds and its id in the image cache.
    /// Sent with the upload request, so the server scales it the same way.
    /// </summary>
    internal class ImageOptions : IPackable
    {
        public bool AsPNG;
        public bool ForceResize;
        public int MaxSize;
        public bool KeepAspect;
        public string ImageCacheId = Guid.NewGuid().ToString("N");

        /// <summary>
        /// JPEG quality of the compressed file; 0 keeps the PNG.
        /// </summary>
        public int CompressionLevel
        {
            get { return AsPNG ? 0 : 85; }
        }

        /// <summary>
        /// The output is scaled to the bounds whenever there are bounds.
        /// </summary>
        public bool ScaleOutputImage
        {
            get { return MaxSize > 0; }
        }

        public void Pack(PackWriter writer)
        {
            writer.Write(AsPNG);
            writer.Write(ForceResize);
            writer.Write(MaxSize);
            writer.Write(KeepAspect);
            writer.Write(ImageCacheId);
        }

        public void UnPack(PackReader reader)
        {
            reader.Read(out AsPNG);
            reader.Read(out ForceResize);
            reader.Read(out MaxSize);
            reader.Read(out KeepAspect);
            reader.Read(out ImageCacheId);
        }
    }
}

/*
 * Wraps a media reference as a small byte record and derives from it the media type, option flags,
 * cluster number and relative storage path that the resolvers turn into URLs. Static overloads
 * take the raw bytes so callers can work without an instance, and the instance methods pass Info
 * through to them. Pack and UnPack carry Info as a single byte array.
 */
using System;

namespace telvelio.shared.RPC
{
    internal class RPCMedia : IPackable
    {
        public const int MaxImageSize = 1000;
        public const int SmallPreviewWidth = 500;
        public const int SmallPreviewHeight = 168;
        public const int TickerLogoSize = 180;
        public const ushort InvalidClusterId = 65535;


        /// <summary>
        /// Read by position: bytes 12 and 13 hold the cluster, byte 14 the option flags and byte 15
        /// the media type, so every getter needs at least 16 bytes.
        /// </summary>
        public byte[] Info;
        

        public RPCMedia()
        {}

        /// <summary>
        /// With initInfo false, Info stays null and every getter fails on the array access.
        /// </summary>
        public RPCMedia(bool initInfo = false)
        {
            if (initInfo)
                Info = new byte[16];
        }


        public RPCMediaType GetMediaType()
        {
            return GetMediaType(Info);
        }

        public static RPCMediaType GetMediaType(byte[] info)
        {
            return (RPCMediaType)info[15];
        }

        public static bool HasMediaOptions (byte[] info, RPCMediaOptions options) 
        {
            // Byte 14 is a flag set. The result is true when any bit of options is present, so
            // passing several flags asks for at least one of them.
            return ((info[14] & (byte)options) != 0);
        }

        public bool HasMediaOptions (RPCMediaOptions options)
        {
            return HasMediaOptions(Info, options);
        }

        public bool HasSmallPreview()
        {
            return HasMediaOptions(RPCMediaOptions.SMALLPREVIEW);
        }

        public string GetMediaExtension()
        {
            return GetMediaExtension (GetMediaType());
        }

        public static string GetMediaExtension (RPCMediaType mediaType)
        {
            if (mediaType == RPCMediaType.JPG)
                return "jpg";

            if (mediaType == RPCMediaType.PNG)
                return "png";

            // Only JPG and PNG map to an extension. Any other type throws, which also makes
            // GetPath throw.
            throw new Exception ("RPCMedia.GetMediaExtension failed");
        }


        public ushort GetCluster()
        {
            return GetCluster(Info);
        }

        public static ushort GetCluster (byte[] info)
        {
            // The two bytes are big-endian: 0x01 then 0x02 gives 258. They are reversed on
            // little-endian machines so that BitConverter reads them in that order.
            byte[] data = new byte[] { info[12], info[13] };
            if (BitConverter.IsLittleEndian) 
                Array.Reverse(data);

            return BitConverter.ToUInt16(data, 0);
        }

        public string GetPath()
        {
            return GetPath (Info, RPCMediaOptions.NONE);
        }

        public string GetPreviewPath()
        {
            return GetPreviewPath(Info);
        }

        public static string GetPreviewPath(byte[] info)
        {
            return GetPath(info, RPCMediaOptions.SMALLPREVIEW);
        }

        public static string GetPath(byte[] info, RPCMediaOptions options = RPCMediaOptions.NONE)
        {
            // For 16 bytes, Base64 gives 24 characters, or 22 once the padding is dropped. '/' and
            // '+' are replaced so the text can sit inside a path.
            string encoded = Convert.ToBase64String(info).Replace("=", string.Empty);
            encoded = encoded.Replace("/", "M");
            encoded = encoded.Replace("+", "L");

            string path = string.Empty;

            // The first eight characters each become one directory level, and the remaining 14 of
            // a 16-byte record form the file name, as in a/b/c/d/e/f/g/h/ followed by 14
            // characters and .jpg.
            for (int i = 0; i < 8; i++)
                path += encoded [i] + "/";

            path += encoded.Substring(8);

            if ((options & RPCMediaOptions.SMALLPREVIEW) != 0)
                path += ".preview";

            path += ".";
            path += GetMediaExtension(GetMediaType(info));

            return path;
        }



        public virtual void Pack(PackWriter writer)
        {
            writer.Write(Info);
        }

        public virtual void UnPack(PackReader reader)
        {
            Info = reader.ReadBytes ();
        }
    }
}

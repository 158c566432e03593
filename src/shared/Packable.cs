using System;
using System.IO;
using telvelio.system;

namespace telvelio.shared
{
    /// <summary>
    /// Packable helper methods.
    /// </summary>
    internal static class Packable
    {
        /// <summary>
        /// Pack an item to stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="item"></param>
        public static void Pack(ushort version, Stream stream, IPackable item)
        {
            // The 2-byte version precedes the item's fields. Disposing the writer also closes the
            // caller's stream.
            using (var writer = new PackWriter(version, stream)) item.Pack(writer);
        }
        /// <summary>
        /// Pack an item to memory and return a byte array containing the
        /// packed version of the item.
        /// </summary>
        /// <param name="packable"></param>
        /// <param name="apiVersion"></param>
        /// <returns></returns>
        public static byte[] Pack(IPackable packable, ushort apiVersion)
        {
            using (var memory = new MemoryStream())
            using (var writer = new PackWriter(apiVersion, memory))
            {
                packable.Pack(writer);
                // Flush before copying, so every written byte is in the buffer when ToArray runs.
                writer.Flush();
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Unpack an item from the stream.
        /// </summary>
        /// <typeparam name="T">IPackable type</typeparam>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static T UnPack<T>(Stream stream) where T : IPackable, new()
        {
            // Any failure is passed to EH.Handle and default(T) is returned, which is null for
            // reference types. Disposing the reader closes the caller's stream.
            try
            {
                using (PackReader reader = new PackReader(stream))
                {
                    T item = new T();
                    item.UnPack(reader);
                    return item;
                }
            }
            catch(Exception e)
            {
                EH.Handle(e, typeof(Packable));
            }
            return default(T);
        }
        /// <summary>
        /// Unpack an item from the data.
        /// </summary>
        /// <typeparam name="T">IPackable type</typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        public static T UnPack<T>(byte[] data) where T : IPackable, new()
        {
            // Same failure handling as the stream overload: failures go to EH.Handle and
            // default(T) is returned.
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                using (PackReader reader = new PackReader(stream))
                {
                    T item = new T();
                    item.UnPack(reader);
                    return item;
                }
            }
            catch(Exception e)
            {
                EH.Handle(e, typeof(Packable));
            }
            return default(T);
        }

        /// <summary>
        /// Unpack from stream, from type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static IPackable UnPack(Type type, Stream stream)
        {
            // The type needs a public parameterless constructor and must implement IPackable.
            // Exceptions are not caught here, so they reach the caller.
            IPackable result = (IPackable)Activator.CreateInstance(type);
            UnPackFromStream(result, stream);
            return result;
        }

        /// <summary>
        /// Unpack from stream.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stream"></param>
        static void UnPackFromStream(IPackable item, Stream stream)
        {
            using(PackReader reader = new PackReader(stream))
            {
                item.UnPack(reader);
            }
        }
    }
}

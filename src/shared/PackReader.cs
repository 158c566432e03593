using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace telvelio.shared
{
	/// <summary>
	/// BinaryReader counterpart of PackWriter: reads the 2-byte pack version first, then the
	/// null-aware strings and byte arrays, collections and IPackable objects PackWriter wrote.
	/// </summary>
	internal class PackReader : BinaryReader
	{
		public ushort PackVersion
		{ get; private set; }

		/// <summary>
		/// Constructor. Reads the pack version; disposing the reader closes the stream.
		/// </summary>
		/// <param name="input">Stream</param>
		public PackReader(Stream input) : base(input, Encoding.UTF8)
		{
			PackVersion = ReadUInt16();
		}

		/// <summary>
		/// Read signed long.
		/// </summary>
		public static long Long(PackReader reader)
		{
			return reader.ReadInt64();
		}
		/// <summary>
		/// Read string.
		/// </summary>
		public static string String(PackReader reader)
		{
			return reader.ReadString();
		}
		/// <summary>
		/// Read date.
		/// </summary>
		public static DateTime DateTime(PackReader reader)
		{
			return reader.ReadDateTime();
		}

		/// <summary>
		/// Read string, with support for nulls. (first bool is the null-check)
		/// </summary>
		public override string ReadString()
		{
			if (!ReadBoolean())
				return null;
			return base.ReadString();
		}
		/// <summary>
		/// Read byte array, with support for nulls. (length of zero equals null)
		/// </summary>
		public byte[] ReadBytes()
		{
			var length = ReadInt32();
			if (length == 0)
				return null;
			return ReadBytes(length);
		}
		/// <summary>
		/// Read date: Kind as a 4-byte int, then Ticks.
		/// </summary>
		public System.DateTime ReadDateTime()
		{
			var kind = (DateTimeKind)ReadInt32();
			return new System.DateTime(ReadInt64(), kind);
		}

		public void Read(out long value) { value = ReadInt64(); }
		public void Read(out int value) { value = ReadInt32(); }
		public void Read(out ushort value) { value = ReadUInt16(); }
		public void Read(out byte value) { value = ReadByte(); }
		public void Read(out bool value) { value = ReadBoolean(); }
		public void Read(out string value) { value = ReadString(); }
		public void Read(out byte[] value) { value = ReadBytes(); }
		public void Read(out System.DateTime value) { value = ReadDateTime(); }
		public void Read<T>(out T value) where T : IPackable, new() { value = ReadObjectEx<T>(); }

		/// <summary>
		/// Read IPackable serializable object written by WriteEx.
		/// </summary>
		public T ReadObjectEx<T>() where T : IPackable, new()
		{
			if (!ReadBoolean())
				return default(T);
			var item = new T();
			item.UnPack(this);
			return item;
		}
		/// <summary>
		/// Read data using the custom convert method (PackReader.Long, PackReader.String etc).
		/// </summary>
		public T ReadObject<T>(Func<PackReader, T> convert)
		{
			return convert(this);
		}

		/// <summary>
		/// Read IPackable list. A count of 0 gives an empty list, or null when createEmpty is false.
		/// </summary>
		public List<T> ReadList<T>(bool createEmpty = true) where T : IPackable, new()
		{
			return ReadList(r => r.ReadObjectEx<T>(), createEmpty);
		}
		/// <summary>
		/// Read list with the custom convert method.
		/// </summary>
		public List<T> ReadList<T>(Func<PackReader, T> convert, bool createEmpty = true)
		{
			var count = ReadInt32();
			if (count == 0)
				return createEmpty ? new List<T>() : null;
			var list = new List<T>(count);
			for (int i = 0; i < count; i++)
				list.Add(convert(this));
			return list;
		}
		/// <summary>
		/// Read HashSet with the custom convert method.
		/// </summary>
		public HashSet<T> ReadHashSet<T>(Func<PackReader, T> convert, bool createEmpty = true)
		{
			var list = ReadList(convert, createEmpty);
			return list == null ? null : new HashSet<T>(list);
		}
		/// <summary>
		/// Read Dictionary with custom key and value convert methods.
		/// </summary>
		public Dictionary<K, V> ReadDict<K, V>(Func<PackReader, K> keyConvert, Func<PackReader, V> valueConvert, bool createEmpty = true)
		{
			var count = ReadInt32();
			if (count == 0)
				return createEmpty ? new Dictionary<K, V>() : null;
			var dict = new Dictionary<K, V>(count);
			for (int i = 0; i < count; i++)
			{
				var key = keyConvert(this);
				dict[key] = valueConvert(this);
			}
			return dict;
		}
		/// <summary>
		/// Read Dictionary with IPackable values.
		/// </summary>
		public Dictionary<K, V> ReadDict<K, V>(Func<PackReader, K> keyConvert, bool createEmpty = true) where V : IPackable, new()
		{
			return ReadDict(keyConvert, r => r.ReadObjectEx<V>(), createEmpty);
		}
	}
}

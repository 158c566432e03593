using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace telvelio.shared
{
	/// <summary>
	/// BinaryWriter that always begins its output with a 2-byte pack version. It adds null-aware
	/// strings and byte arrays, collections, and IPackable objects on top of the base writer.
	/// </summary>
	internal class PackWriter : BinaryWriter
	{
		public ushort PackVersion
		{ get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="version">Pack version</param>
		public PackWriter(ushort version) : base()
		{
			Init(version);
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="input">Stream</param>
		public PackWriter(ushort version, Stream input) : base(input)
		{
			Init(version);
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="input">Stream</param>
		/// <param name="encoding">Text encoding</param>
		public PackWriter(ushort version, Stream input, Encoding encoding) : base(input, encoding)
		{
			Init(version);
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="input">Stream</param>
		/// <param name="leaveOpen">Leave stream open toggle</param>
		public PackWriter(ushort version, Stream input, Encoding encoding, bool leaveOpen) : base(input, encoding, leaveOpen)
		{
			Init(version);
		}
		/// <summary>
		/// Write pack version
		/// </summary>
		/// <param name="version"></param>
		void Init(ushort version)
		{
			PackVersion = version;
			// The version is written during construction, so it is always the first two bytes of
			// the stream, ahead of any field.
			Write(version);
		}

		/// <summary>
		/// Write signed integer.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		public static void Int(PackWriter writer, int value)
		{
			writer.Write(value);
		}
		/// <summary>
		/// Write signed long.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		public static void Long(PackWriter writer, long value)
		{
			writer.Write(value);
		}
		/// <summary>
		/// Write string.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		public static void String(PackWriter writer, string value)
		{
			writer.Write(value);
		}
		/// <summary>
		/// Write date.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		public static void DateTime(PackWriter writer, DateTime value)
		{
			// Kind goes out as a 4-byte int and Ticks as 8 bytes, so each date takes 12 bytes.
			// Kind is kept as given and nothing converts the value to UTC.
			writer.Write((int)value.Kind);
			writer.Write(value.Ticks);
		}
		/// <summary>
		/// Write object.
		/// </summary>
		/// <typeparam name="T">IPackable type</typeparam>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		public static void Object<T>(PackWriter writer, T value) where T : IPackable
		{
			writer.WriteEx(value);
		}

		/// <summary>
		/// Write string, with support for nulls. (first bool is the null-check)
		/// </summary>
		/// <param name="value"></param>
		public override void Write(string value)
		{
			// Layout is one bool byte, then the length-prefixed string only when the flag is true.
			// Null costs 1 byte, and "abc" in UTF-8 costs 5: the flag, a length byte of 3, and
			// three characters.
			if (value == null)
				Write(false);
			else
			{
				Write(true);
				base.Write(value);
			}
		}
		/// <summary>
		/// Write byte array, with support for nulls. (length of zero equals null)
		/// </summary>
		/// <param name="value"></param>
		public override void Write(byte[] value)
		{
			// Null and an empty array both write length 0, so the two cannot be told apart once
			// packed.
			if (value == null)
				Write(0);
			else
			{
				Write(value.Length);
				base.Write(value);
			}
		}

		/// <summary>
		/// Write utc datetime.
		/// </summary>
		/// <param name="value"></param>
		public void Write(DateTime value)
		{
			// DateTime here is the static converter above, not the type.
			Write(value, DateTime);
		}

		/// <summary>
		/// Requires an exact type match. A subclass instance held in a T of its base type, or any
		/// value in an interface-typed T, throws InvalidOperationException. A null value throws
		/// when GetType is called.
		/// </summary>
		void CheckGeneriyType<T>(T value)
		{
			/// The base object type of T has to match the type used for the
			/// data packing (because of version compatibility checks in the
			/// unpack step that requires an object).
			if (typeof(T) != value.GetType())
				throw new InvalidOperationException();
		}

		/// <summary>
		/// Write IPackable serializable list of data.
		/// </summary>
		/// <typeparam name="T">IPackable type</typeparam>
		/// <param name="value">List of data</param>
		public void Write<T>(List<T> value, Action<PackWriter, T> itemConvert)
		{
			// Null and empty lists both write count 0. Only the first item is type-checked, and a
			// null first item throws.
			if (value == null || value.Count == 0)
				Write(0);
			else
			{
				CheckGeneriyType(value.First());
				Write(value.Count);
				for (int i = 0; i < value.Count; i++)
					itemConvert(this, value[i]);
			}
		}
		/// <summary>
		/// Write IPackable serializable list of data.
		/// </summary>
		/// <typeparam name="T">IPackable type</typeparam>
		/// <param name="value">List of data</param>
		public void Write<T>(List<T> value) where T : IPackable
		{
			// Each item goes through WriteEx, so every item carries its own presence flag.
			Write(value, Object);
		}
		/// <summary>
		/// Write HashSet in PackWriter format.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value"></param>
		public void Write<T>(HashSet<T> value, Action<PackWriter, T> valueConverter)
		{
			if (value == null || value.Count == 0)
				Write(0);
			else
			{
				CheckGeneriyType(value.First());
				Write(value.Count);
				// Items are written in the set's enumeration order.
				foreach (var item in value)
					valueConverter(this, item);
			}
		}
		/// <summary>
		/// Write Dictionary in PackWriter format.
		/// </summary>
		/// <typeparam name="K">Key type</typeparam>
		/// <typeparam name="V">Value type</typeparam>
		/// <param name="value"></param>
		public void Write<K, V>(Dictionary<K, V> value, Action<PackWriter, K> keyConvert, Action<PackWriter, V> valueConvert)
		{
			if (value == null || value.Count == 0)
				Write(0);
			else
			{
				// Only the first key and the first value are type-checked.
				CheckGeneriyType(value.Keys.First());
				CheckGeneriyType(value.Values.First());
				Write(value.Count);
				foreach (var item in value)
				{
					keyConvert(this, item.Key);
					valueConvert(this, item.Value);
				}
			}
		}
		/// <summary>
		/// Write Dictionary in PackWriter format, with IPackable values.
		/// </summary>
		/// <typeparam name="K"></typeparam>
		/// <typeparam name="V"></typeparam>
		/// <param name="value"></param>
		/// <param name="keyConvert"></param>
		public void Write<K, V>(Dictionary<K, V> value, Action<PackWriter, K> keyConvert) where V : IPackable
		{
			Write(value, keyConvert, Object);
		}

		/// <summary>
		/// Write IPackable serializable object.
		/// </summary>
		/// <typeparam name="T">Type that implements IPackable</typeparam>
		/// <param name="value"></param>
		public void WriteEx<T>(T value) where T : IPackable
		{
			// A null value is a single false byte. Otherwise a true byte is followed by the
			// object's own fields.
			if (value == null)
				Write(false);
			else
			{
				/// The base object type of T has to match the type used for the
				/// data packing (because of version compatibility checks in the
				/// unpack step that requires an object).
				CheckGeneriyType(value);

				/// Indicate that there's data
				Write(true);
				/// Write packable data
				value.Pack(this);
			}
		}
		/// <summary>
		/// Write data using the custom convert method. Implements PackWriter.Long,
		/// PackWriter.String etc I.E you can inline the PackWriter.* convert methods
		/// or write custom convert methods that must contain a PackWriter object as
		/// the first value for the conversion.
		/// </summary>
		/// <param name="value">Item to convert</param>
		/// <param name="convert">Convert method</param>
		public void Write<T>(T value, Action<PackWriter, T> convert)
		{
			/// Call the convert action with the value
			convert(this, value);
		}
	}
}

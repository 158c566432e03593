// Stands in for the Java classes of Mono.Android (Java.Lang, Java.Lang.Reflect, Java.IO, Java.Security, Java.Util),
// done with .NET.
using System;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public virtual void Dispose()
		{
		}
	}

	public interface ICharSequence
	{
	}

	public sealed class Integer : Object
	{
		public Integer(int value)
		{
			Value = value;
		}

		public int Value { get; }
	}

	public static class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}

	/// <summary>
	/// A class as reflection sees it.
	/// </summary>
	public sealed class Class : Object
	{
		readonly Type type;

		Class(Type type)
		{
			this.type = type;
		}

		public static Class FromType(Type type) => new Class(type);

		/// <summary>
		/// The field of that name, found also among the non-public ones; throws NoSuchFieldException as Java does.
		/// </summary>
		public Reflect.Field GetDeclaredField(string name)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (field == null)
				throw new NoSuchFieldException(name);
			return new Reflect.Field(field);
		}
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message)
		{
		}
	}

	public class NoSuchFieldException : Exception
	{
		public NoSuchFieldException(string name) : base(name)
		{
		}
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Field : Java.Lang.Object
	{
		readonly FieldInfo field;

		internal Field(FieldInfo field)
		{
			this.field = field;
		}

		public bool Accessible { get; set; }

		public void Set(Java.Lang.Object obj, Java.Lang.Object value)
		{
			if (!Accessible && !field.IsPublic)
				throw new MemberAccessException(field.Name);
			field.SetValue(obj, value is Java.Lang.Integer i ? i.Value : value);
		}
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }
	}
}

namespace Java.Security
{
	/// <summary>
	/// A message digest over .NET's hash algorithms (MD5, SHA-1, SHA-256).
	/// </summary>
	public sealed class MessageDigest : Java.Lang.Object
	{
		readonly IncrementalHash hash;

		MessageDigest(HashAlgorithmName name)
		{
			hash = IncrementalHash.CreateHash(name);
		}

		public static MessageDigest GetInstance(string algorithm)
		{
			switch (algorithm.ToUpperInvariant().Replace("-", ""))
			{
				case "MD5": return new MessageDigest(HashAlgorithmName.MD5);
				case "SHA1": return new MessageDigest(HashAlgorithmName.SHA1);
				case "SHA256": return new MessageDigest(HashAlgorithmName.SHA256);
			}
			throw new NoSuchAlgorithmException(algorithm);
		}

		public void Update(byte[] input) => hash.AppendData(input);

		/// <summary>
		/// The digest of what was given; the digest starts over, as in Java.
		/// </summary>
		public byte[] Digest() => hash.GetHashAndReset();
	}

	public class NoSuchAlgorithmException : Exception
	{
		public NoSuchAlgorithmException(string algorithm) : base(algorithm)
		{
		}
	}
}

namespace Java.Util
{
	/// <summary>
	/// The device's locale, from the culture .NET runs with.
	/// </summary>
	public sealed class Locale : Java.Lang.Object
	{
		readonly CultureInfo culture;

		Locale(CultureInfo culture)
		{
			this.culture = culture;
		}

		public static Locale Default => new Locale(CultureInfo.CurrentCulture);

		/// <summary>
		/// The two-letter country code, empty when the culture names none.
		/// </summary>
		public string Country
		{
			get
			{
				if (culture.IsNeutralCulture || culture.Name.Length == 0)
					return String.Empty;
				try
				{
					return new RegionInfo(culture.Name).TwoLetterISORegionName;
				}
				catch (ArgumentException)
				{
					return String.Empty;
				}
			}
		}
	}
}

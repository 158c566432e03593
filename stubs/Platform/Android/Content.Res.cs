// Stands in for Android.Content.Res of Mono.Android: the app's resources (strings from Resources/values,
// drawables from Resources/drawable, ids from the app's Resource class) and the device's display metrics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
	public sealed class AssetManager : Java.Lang.Object
	{
		/// <summary>
		/// The path of an asset file copied beside the app under Assets.
		/// </summary>
		internal static string PathOf(string name) => System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", name);
	}

	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources App = new Resources();

		static readonly string root = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
		Dictionary<string, string> strings;

		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		internal Theme CurrentTheme { get; set; } = new Theme(0);

		/// <summary>
		/// The app's Resource class, named by its ResourceDesigner attribute.
		/// </summary>
		static Type Designer()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
				if (designer != null && designer.IsApplication)
					return assembly.GetType(designer.FullName);
			}
			throw new NotFoundException("no Resource class");
		}

		/// <summary>
		/// The name of a resource id of the given type (String, Drawable, ...).
		/// </summary>
		internal static string NameOf(string type, int id)
		{
			Type nested = Designer().GetNestedType(type);
			FieldInfo field = nested?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
			if (field == null)
				throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			return field.Name;
		}

		internal static int IdOf(string type, string name)
		{
			FieldInfo field = Designer().GetNestedType(type)?.GetField(name);
			return field == null ? 0 : (int)field.GetRawConstantValue();
		}

		public string GetString(int id)
		{
			if (strings == null)
			{
				strings = XDocument.Load(System.IO.Path.Combine(root, "values", "strings.xml")).Root.Elements("string")
					.ToDictionary(e => e.Attribute("name").Value, e => e.Value);
			}
			string name = NameOf("String", id);
			string value;
			if (!strings.TryGetValue(name, out value))
				throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
			return value;
		}

		public Drawable GetDrawable(int id) => GetDrawable(id, null);

		/// <summary>
		/// A bitmap drawable from the drawable folder's image file of that id.
		/// </summary>
		public Drawable GetDrawable(int id, Theme theme)
		{
			string file = DrawableFile(NameOf("Drawable", id));
			if (file == null)
				throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
			return new BitmapDrawable(BitmapFactory.DecodeFile(file));
		}

		internal static string DrawableFile(string name)
		{
			string folder = System.IO.Path.Combine(root, "drawable");
			if (!Directory.Exists(folder))
				return null;
			return Directory.GetFiles(folder).FirstOrDefault(f => System.IO.Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".xml"));
		}

		public sealed class Theme : Java.Lang.Object
		{
			internal Theme(int id)
			{
				Id = id;
			}

			internal int Id { get; }
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}

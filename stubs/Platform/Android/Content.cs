// Stands in for Android.Content of Mono.Android: Context, Intent, the content resolver and SharedPreferences
// (kept as files in the data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
	}

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000,
		MultipleTask = 0x08000000,
		NewDocument = 0x00080000,
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className)
		{
			PackageName = packageName;
			ClassName = className;
		}

		public string PackageName { get; }
		public string ClassName { get; }
	}

	/// <summary>
	/// The app's context on this device: its package, resources, files and system services.
	/// </summary>
	public class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";

		static readonly NotificationManager notificationManager = new NotificationManager();
		static readonly ContentResolver contentResolver = new ContentResolver();
		static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();

		public virtual string PackageName => PackageManager.Manifest.Attribute("package").Value;
		public virtual PackageManager PackageManager { get; } = new PackageManager();
		public virtual Resources Resources => Resources.App;
		public virtual Resources.Theme Theme => Resources.App.CurrentTheme;
		public virtual AssetManager Assets { get; } = new AssetManager();
		public virtual ContentResolver ContentResolver => contentResolver;

		/// <summary>
		/// The app's private files folder in the data folder.
		/// </summary>
		public virtual Java.IO.File FilesDir => Folder("files");

		public virtual Java.IO.File CacheDir => Folder("cache");

		static Java.IO.File Folder(string name)
		{
			string path = Path.Combine(Host.DataFolder, name);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		/// <summary>
		/// The preferences of that name, kept in shared_prefs/NAME.xml in the data folder; one object per name.
		/// </summary>
		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			string path = Path.Combine(Host.DataFolder, "shared_prefs", name + ".xml");
			lock (preferences)
			{
				SharedPreferences prefs;
				if (!preferences.TryGetValue(path, out prefs))
					preferences[path] = prefs = new SharedPreferences(path);
				return prefs;
			}
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			// Every service except notifications gives null in this stub, unlike Android, which
			// returns its system services.
			return name == NotificationService ? notificationManager : null;
		}

		/// <summary>
		/// Hands a shown activity (share sheet, browser, store) to the Launcher as one line.
		/// </summary>
		public virtual void StartActivity(Intent intent)
		{
			Host.Show(intent.Describe());
		}

		/// <summary>
		/// Starts the service the intent names: an IntentService handles the intent on a worker thread.
		/// </summary>
		public virtual ComponentName StartService(Intent service)
		{
			if (service.Component == null)
				return null;
			// Each call builds a new instance, runs OnCreate and passes a start id of 1, all on
			// the calling thread. Android instead reuses a running service, calls onCreate only
			// once and numbers each start.
			var instance = (Service)Activator.CreateInstance(service.Component);
			instance.Attach(this);
			instance.OnCreate();
			instance.OnStartCommand(service, StartCommandFlags.None, 1);
			return new ComponentName(PackageName, service.Component.FullName);
		}
	}

	public class ContextWrapper : Context
	{
		Context baseContext;

		public ContextWrapper()
		{
		}

		public ContextWrapper(Context baseContext)
		{
			this.baseContext = baseContext;
		}

		/// <summary>
		/// The context this one wraps: the app's own context unless one was given.
		/// </summary>
		public Context BaseContext => baseContext ?? (baseContext = new Context());

		internal void Attach(Context context)
		{
			baseContext = context;
		}
	}

	/// <summary>
	/// A request to the system or to another activity.
	/// </summary>
	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		Bundle extras;

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public Type Component { get; }

		public Bundle Extras => extras;

		Bundle Put(string name, object value)
		{
			if (extras == null)
				extras = new Bundle();
			extras.Put(name, value);
			return extras;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.Put(ExtraIntent, target);
			chooser.Put(ExtraTitle, title);
			return chooser;
		}

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent PutExtra(string name, string value) { Put(name, value); return this; }
		public Intent PutExtra(string name, int value) { Put(name, value); return this; }
		public Intent PutExtra(string name, bool value) { Put(name, value); return this; }
		public Intent PutExtra(string name, IParcelable value) { Put(name, value); return this; }

		public IParcelable GetParcelableExtra(string name) => extras?.Get(name) as IParcelable;

		/// <summary>
		/// The intent as the user sees it: "share: TEXT", "open: URL", "pick: image/*", "pick ringtone".
		/// </summary>
		public string Describe()
		{
			if (Action == ActionChooser && extras?.Get(ExtraIntent) is Intent target)
				return target.Describe();
			if (Action == ActionSend)
				return "share: " + extras?.GetString(ExtraText);
			if (Action == ActionView)
				return "open: " + Data;
			if (Action == ActionGetContent)
				return "pick: " + Type;
			if (Action == Android.Media.RingtoneManager.ActionRingtonePicker)
				return "pick: ringtone";
			return Action;
		}

		/// <summary>
		/// Android's Intent.ToString gives the action, data and flags in braces; this stub returns
		/// the Describe text.
		/// </summary>
		public override string ToString() => Describe();
	}

	public interface IParcelable
	{
	}

	public interface ISharedPreferences : IDisposable
	{
		ISharedPreferencesEditor Edit();
		bool Contains(string key);
		string GetString(string key, string defValue);
		long GetLong(string key, long defValue);
		int GetInt(string key, int defValue);
		bool GetBoolean(string key, bool defValue);
	}

	public interface ISharedPreferencesEditor : IDisposable
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
		void Apply();
	}

	/// <summary>
	/// Preferences in Android's own file form: a map of typed entries in an XML file.
	/// </summary>
	sealed class SharedPreferences : ISharedPreferences
	{
		readonly string path;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public SharedPreferences(string path)
		{
			this.path = path;
			if (!File.Exists(path))
				return;
			foreach (XElement e in XDocument.Load(path).Root.Elements())
			{
				string key = e.Attribute("name").Value;
				string value = e.Attribute("value")?.Value;
				switch (e.Name.LocalName)
				{
					case "string": values[key] = e.Value; break;
					case "long": values[key] = long.Parse(value); break;
					case "int": values[key] = int.Parse(value); break;
					case "boolean": values[key] = bool.Parse(value); break;
				}
			}
		}

		public ISharedPreferencesEditor Edit() => new Editor(this);

		public bool Contains(string key)
		{
			lock (values)
				return values.ContainsKey(key);
		}

		T Get<T>(string key, T defValue)
		{
			lock (values)
			{
				object v;
				return values.TryGetValue(key, out v) ? (T)v : defValue;
			}
		}

		public string GetString(string key, string defValue) => Get(key, defValue);
		public long GetLong(string key, long defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

		public void Dispose()
		{
		}

		void Write(Dictionary<string, object> changes)
		{
			lock (values)
			{
				foreach (var change in changes)
				{
					if (change.Value == null)
						values.Remove(change.Key);
					else
						values[change.Key] = change.Value;
				}
				var map = new XElement("map");
				foreach (var entry in values.OrderBy(v => v.Key, StringComparer.Ordinal))
				{
					if (entry.Value is string s)
						map.Add(new XElement("string", new XAttribute("name", entry.Key), s));
					else
						map.Add(new XElement(entry.Value is long ? "long" : entry.Value is int ? "int" : "boolean",
							new XAttribute("name", entry.Key), new XAttribute("value", entry.Value.ToString().ToLowerInvariant())));
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				new XDocument(map).Save(path);
			}
		}

		sealed class Editor : ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();

			public Editor(SharedPreferences prefs)
			{
				this.prefs = prefs;
			}

			ISharedPreferencesEditor Put(string key, object value)
			{
				changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor Remove(string key) => Put(key, null);

			/// <summary>
			/// Writes the file before returning and always returns true, letting IO errors throw,
			/// where Android returns false when the write fails. Apply here is just as synchronous,
			/// while Android's writes to disk in the background.
			/// </summary>
			public bool Commit()
			{
				prefs.Write(changes);
				changes.Clear();
				return true;
			}

			public void Apply() => Commit();

			public void Dispose()
			{
			}
		}
	}

	public sealed class ContentValues : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void Put(string key, string value) => values[key] = value;
		public void Put(string key, int value) => values[key] = value;
		public void Put(string key, long value) => values[key] = value;

		public object Get(string key) => values.TryGetValue(key, out object v) ? v : null;
	}

	/// <summary>
	/// Content on this device: file URIs open as files; the media store takes inserted images by their file.
	/// </summary>
	public sealed class ContentResolver : Java.Lang.Object
	{
		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			// Any non-file URI, content URIs included, throws here; Android opens content and
			// resource URIs through their providers.
			if (uri.Scheme != "file")
				throw new FileNotFoundException("No content provider: " + uri);
			return File.OpenRead(uri.Path);
		}

		/// <summary>
		/// Adds a row to the media store: the image file named by the row's _data column.
		/// </summary>
		public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
		{
			// Adds no row and ignores url, returning a file URI for the image path, where
			// Android's media store returns a content URI for the new row.
			string data = values.Get(Android.Provider.MediaStore.Images.ImageColumns.Data) as string;
			Host.Show("media stored: " + data);
			return data == null ? null : Android.Net.Uri.FromFile(new Java.IO.File(data));
		}
	}
}

// Stands in for Android's part of starting the app: the home screen's tap on the app's icon (or a tapped link,
// given as the URI argument) and the phone's screen and touch, as printed text and typed lines.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;

namespace telvelio.launcher
{
	static class Launcher
	{
		const string Help = "tap N · type N TEXT · toggle N · pick N ITEM · toolbar N · back · menu · refresh · answer TEXT · file PATH · notification N · dismiss N · wait SECONDS · screen · quit";

		/// <summary>
		/// dotnet run --project stubs/Launcher [-- URI]: starts the app against TELVELIO_API, with its data in
		/// TELVELIO_HOME, and takes the user's lines from stdin until quit (or its end).
		/// </summary>
		static void Main(string[] args)
		{
			string api = Environment.GetEnvironmentVariable("TELVELIO_API");
			if (string.IsNullOrEmpty(api))
				api = "http://127.0.0.1:5080/";
			Host.Show = line => Console.WriteLine("» " + line);

			var lines = new BlockingCollection<string>();
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					lines.Add(line);
				lines.Add("quit");
			}) { IsBackground = true };

			Phone phone = Phone.Start(api, args.Length > 0 ? args[0] : null);
			Console.WriteLine(phone.Screen());
			reader.Start();
			while (true)
			{
				string line;
				if (!lines.TryTake(out line))
				{
					Run(phone, TimeSpan.FromMilliseconds(50));
					continue;
				}
				line = line.Trim();
				if (line == "quit")
					break;
				if (line.Length == 0)
					continue;
				Console.WriteLine("> " + line);
				try
				{
					if (Do(phone, line))
						continue;
				}
				catch (Exception exc) when (!FromApp(exc))
				{
					Console.WriteLine("! " + exc.Message);
				}
				Console.WriteLine(phone.Screen());
			}
			phone.Stop();
		}

		/// <summary>
		/// True for an exception raised in the app's own code: as on a phone, it ends the app through its
		/// unhandled-exception handler. The rest are complaints about the typed line.
		/// </summary>
		static bool FromApp(Exception exc) => exc != null && (new StackTrace(exc).GetFrames().Any(f => f.GetMethod()?.DeclaringType?.Assembly == typeof(telvelio.App).Assembly) || FromApp(exc.InnerException));

		/// <summary>
		/// Runs the main thread's queue for the given time, printing the page whenever another one shows;
		/// true when it did.
		/// </summary>
		static bool Run(Phone phone, TimeSpan span)
		{
			DateTime end = DateTime.UtcNow + span;
			bool printed = false;
			do
			{
				phone.RunUntil(() => false, TimeSpan.FromMilliseconds(20));
				if (phone.PageChanged)
				{
					Console.WriteLine(phone.Screen());
					printed = true;
				}
			}
			while (DateTime.UtcNow < end);
			return printed;
		}

		/// <summary>
		/// Does what one typed line says and runs the queue a moment (or the time waited); true when the page
		/// was printed meanwhile and has not been waited for.
		/// </summary>
		static bool Do(Phone phone, string line)
		{
			string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			string rest = line.Length > words[0].Length ? line.Substring(words[0].Length).Trim() : "";
			Phone.Item Item()
			{
				var items = phone.Items();
				if (words.Length < 2 || !int.TryParse(words[1], out int n) || n < 1 || n > items.Count)
					throw new ArgumentException("give the number of a view on the screen");
				return items[n - 1];
			}
			string Text() => words.Length > 2 ? words[2] : "";
			switch (words[0])
			{
				case "tap": phone.Tap(Item()); break;
				case "type": phone.Type(Item(), Text()); break;
				case "toggle": phone.Toggle(Item()); break;
				case "pick": phone.Pick(Item(), Text()); break;
				case "toolbar": phone.Toolbar(int.TryParse(rest, out int n) ? n : 0); break;
				case "back": phone.Back(); break;
				case "menu": phone.Menu(); break;
				case "refresh": phone.Refresh(); break;
				case "answer": phone.Answer(rest); break;
				case "file": phone.File(rest); break;
				case "notification": ((NotificationManager)phone.Activity.GetSystemService(Android.Content.Context.NotificationService)).Open(int.Parse(rest)); break;
				case "dismiss": ((NotificationManager)phone.Activity.GetSystemService(Android.Content.Context.NotificationService)).Dismiss(int.Parse(rest)); break;
				case "wait": Run(phone, TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture))); return false;
				case "screen": return false;
				default: throw new ArgumentException(Help);
			}
			return Run(phone, TimeSpan.FromMilliseconds(300));
		}
	}
}

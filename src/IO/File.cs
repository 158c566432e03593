/*
 * Defines a file abstraction tied to a Storage, and a path-based implementation built on
 * System.IO. GenericFile wraps one FileInfo built from the full path and runs each operation
 * against that path. Most members do their work synchronously on the caller's thread and return an
 * already finished task. WriteAllText is the exception and runs on the thread pool.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace telvelio.IO
{
	public abstract class File
	{
		public abstract string Name { get; }
		public abstract string FullName { get; }
		public abstract Task<bool> Exists();
		public abstract Task<Stream> Read();
		public abstract Task<Stream> Create();
		public abstract Task Delete();
		public abstract Task<string> ReadAllText();
		public abstract Task WriteAllText(string content);
		public abstract Task<DateTimeOffset> LastWriteTime();

		public Storage FileStorage { get; private set; }

		protected File(Storage storage)
		{
			FileStorage = storage;
		}
	}


	public abstract class GenericFile : File
	{
		protected FileInfo info;

		protected GenericFile(GenericStorage storage, string fullPath) :
			base(storage)
		{
			// A path without an extension is rejected: "notes" throws, while "notes.txt" is
			// accepted.
			info = new FileInfo(fullPath);

			if (string.IsNullOrWhiteSpace(info.Extension))
			{
				throw new ArgumentException("File needs an extension");
			}
		}

		public override string Name
		{
			get { return info.Name; }
		}

		public override string FullName
		{
			get { return info.FullName; }
		}

		public override Task<bool> Exists()
		{
			return Task.FromResult(info.Exists);
		}

		public override Task<DateTimeOffset> LastWriteTime()
		{
			return Task.FromResult(new DateTimeOffset(info.LastWriteTimeUtc));
		}

		public override Task Delete()
		{
			System.IO.File.Delete(info.FullName);
			return Task.FromResult(true);
		}

		public override Task<Stream> Read()
		{
			return Task.FromResult<Stream>(System.IO.File.OpenRead(info.FullName));
		}

		public override Task<Stream> Create()
		{
			// File.Create throws when the parent directory is missing, so the directory is created
			// first.
			if(!info.Directory.Exists)
			{
				info.Directory.Create();
			}
			// An existing file is truncated, and the caller owns the returned stream and must
			// dispose it.
			return Task.FromResult<Stream>(System.IO.File.Create(info.FullName));
		}


		public override Task<string> ReadAllText()
		{
			return Task.FromResult(System.IO.File.ReadAllText(info.FullName, Encoding.UTF8));
		}

		public override Task WriteAllText(string content)
		{
			// The blocking write is moved off the calling thread, unlike the other members.
			return Task.Run(() =>
			{
				System.IO.File.WriteAllText(info.FullName, content, Encoding.UTF8);
			});
		}
	}
}

/*
 * Keeps one IPackable object in a storage file. Load reads it with PackReader, and Save writes it
 * with PackWriter using the given packer revision. Both block on the storage calls and share a
 * lock, so a load and a save never overlap; the Async forms run them on a worker thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using telvelio.shared;

using telvelio.IO;
namespace telvelio
{
	class PackableFile<T> where T : IPackable, new()
	{
		object fileLock = new object();

		public T Item = new T();

		ushort packerRevision;
		string fileName = string.Empty;

		Storage storage;

		public PackableFile(string fileName, ushort packerRevision, Storage storage)
		{
			this.fileName = fileName;
			this.packerRevision = packerRevision;
			this.storage = storage;
			if (this.storage == null) {
				// A null storage falls back to the cache storage.
				this.storage = Storage.CacheStorage;
			}
		}

		public bool Load()
		{
			lock (fileLock) {
				try {
					var file = storage.GetFile(fileName).Result;
					// A missing file leaves Item unchanged and still counts as a successful load.
					if (file.Exists().Result) {
						using (var stream = file.Read().Result) {
							using (PackReader reader = new PackReader(stream)) {
								Item = reader.ReadObjectEx<T>();
							}
						}
					}
				} catch (Exception ex) {
					Console.WriteLine(ex.ToString());
					// Any failure, including one wrapped by .Result, replaces Item with a fresh
					// default object and returns false.
					Item = new T();
					return false;
				} finally {
				}
			}

			return true;
		}

		public Task<bool> LoadAsync()
		{
			return Task.Run(() => {
				return this.Load();
			});
		}

		public bool Save()
		{
			try {
				lock (fileLock) {
					var file = storage.GetFile(fileName).Result;
					using (var stream = file.Create().Result) {
						using (PackWriter writer = new PackWriter(packerRevision, stream)) {
							writer.WriteEx(Item);
						}
					}
				}
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
				return false;
			}
			return true;
		}

		public Task<bool> SaveAsync()
		{
			return Task.Run(() => {
				return this.Save();
			});
		}

		public bool Delete()
		{
			try {
				// Runs without the lock, so it can overlap a load or save; any exception returns
				// false.
				var file = storage.GetFile(fileName).Result;
				file.Delete().Wait();
			} catch {
				return false;
			}

			return true;
		}
	}
}

/*
 * Defines an asynchronous file-storage abstraction with two shared instances, one for documents
 * and one for cache, each built on first access of its static property and reused afterwards.
 * GenericStorage implements the directory and listing operations synchronously with System.IO and
 * wraps the results in completed tasks, except FileList, which runs on the thread pool. Every
 * caller path is resolved through FullPath against RootPath, which a subclass must set before use.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;

namespace telvelio.IO
{
    public abstract class Storage
    {
        public enum StorageTypes
        {
            Document,
            Cache,
        }

        public String RootPath { get; protected set; }
        public StorageTypes StorageType { get; private set; }

        static Storage cacheStorage;

        protected Storage(StorageTypes storageType)
        {
            StorageType = storageType;
        }

        public abstract Task CreateDirectory(String path);
        public abstract Task<bool> DirectoryExists(String path);
        public abstract Task DeleteDirectory(String path);

        public abstract Task<String[]> FileList(String path, String pattern = null);
        public abstract Task<File> GetFile(String path);

        static Storage documentStorage = null;

        public static Storage DocumentStorage
        {
            get { return documentStorage ?? (documentStorage = new AndroidStorage(StorageTypes.Document)); }
        }

        public static Storage CacheStorage
        {
            get { return cacheStorage ?? (cacheStorage = new AndroidStorage(StorageTypes.Cache)); }
        }
    }

    public abstract class GenericStorage : Storage
    {
        protected GenericStorage(StorageTypes type)
            : base(type)
        {
        }

        /// <summary>
        /// Combines the path with RootPath, collapses "." and ".." segments, and throws
        /// ArgumentException carrying the original path when the result leaves the root. For
        /// example, with root "/data/docs", "a/../b" becomes "/data/docs/b", while "../x" becomes
        /// "/data/x" and is rejected.
        /// </summary>
        protected String FullPath(String path)
        {
            var result = System.IO.Path.Combine(RootPath, path);

            result = System.IO.Path.GetFullPath(result);

			if (!result.StartsWith(RootPath))
            {
                throw new ArgumentException(path);
            }

            return result;
        }

        public override Task CreateDirectory(string path)
        {
            var full = FullPath(path);
            
            Directory.CreateDirectory(full);

            return Task.FromResult(true);
        }

        public override Task<bool> DirectoryExists(string path)
        {
            var full = FullPath(path);

            return Task.FromResult(Directory.Exists(full));
        }

        public override Task DeleteDirectory(string path)
        {
            // Any failure is swallowed, including a missing or non-empty directory or a rejected
            // path, so the returned task always completes successfully.
            try
            {
                Directory.Delete(FullPath(path));
            }
            catch
            {

            }
            return Task.FromResult(true);
        }

        public override Task<string[]> FileList(string path, string pattern = null)
        {
            return Task.Run<String[]>(() =>
            {
                // This runs inside the task, so a path rejected by FullPath faults the returned
                // task instead of throwing to the caller.
                var full = FullPath(path);

                var dir = new System.IO.DirectoryInfo(full);

                FileInfo[] files = null;

                // A null or empty pattern lists every file. If enumeration fails, files stays null
                // and an empty array is returned.
                try
                {
                    if (!String.IsNullOrEmpty(pattern))
                    {
                        files = dir.GetFiles(pattern);
                    }
                    else
                    {
                        files = dir.GetFiles();
                    }
                }
                catch
                {
                }

                var fileNames = new List<String>();

                if (files != null)
                {
                    foreach (var file in files)
                    {
						// Only bare file names are collected, not full paths.
						fileNames.Add (file.Name);
                    }
                }

                return fileNames.ToArray();
            });
        }
    }
}

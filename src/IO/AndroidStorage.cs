using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;

namespace telvelio.IO
{
    /// <summary>
    /// Document storage in the app's files folder, cache storage in its cache folder; Init gives
    /// the folders before first use.
    /// </summary>
    public class AndroidStorage : GenericStorage
    {
        static string documentPath;
        static string cachePath;

        public static void Init(Context context)
        {
            documentPath = context.FilesDir.AbsolutePath;
            cachePath = context.CacheDir.AbsolutePath;
        }

        public AndroidStorage(StorageTypes type) : base(type)
        {
            RootPath = System.IO.Path.GetFullPath(type == StorageTypes.Document ? documentPath : cachePath);
            Directory.CreateDirectory(RootPath);
        }

        public override Task<File> GetFile(string path)
        {
            return Task.FromResult<File>(new AndroidFile(this, FullPath(path)));
        }
    }
}

// Stand-in for the Java types that 002 calls: the peer base class, files and URLs.
using System;
using System.IO;
using System.Net.Http;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            // Path.GetFullPath also resolves dot segments, which Java's getAbsolutePath leaves in
            // place.
            AbsolutePath = Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly string _url;

        public URL(string url)
        {
            _url = url;
        }

        public Stream OpenStream()
        {
            return Client.GetStreamAsync(_url).GetAwaiter().GetResult();
        }
    }
}

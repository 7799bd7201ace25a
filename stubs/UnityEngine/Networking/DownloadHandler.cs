// Stand-in for UnityEngine.Networking's DownloadHandler, DownloadHandlerBuffer and DownloadHandlerTexture: they keep
// the body of a finished UnityWebRequest. The texture is made on first use (on the main thread): a Texture2D named
// after the URL, sized from a PNG/JPEG header when the body is one, else 1x1 (no image decoding).
using System;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        private byte[] received;
        internal string sourceUrl;

        // Called by the request's transfer task before it reports completion.
        internal void Receive(byte[] data) { Volatile.Write(ref received, data); }

        public bool isDone { get { return Volatile.Read(ref received) != null; } }
        public byte[] data { get { return Volatile.Read(ref received); } }

        public string text
        {
            get
            {
                byte[] d = data;
                return d == null ? "" : Encoding.UTF8.GetString(d);
            }
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D made;

        public DownloadHandlerTexture() { }
        public DownloadHandlerTexture(bool readable) { }

        public Texture2D texture
        {
            get
            {
                if (made == null && isDone)
                {
                    made = new Texture2D(1, 1);
                    made.name = sourceUrl ?? "";
                    made.LoadImage(data);
                }
                return made;
            }
        }
    }
}

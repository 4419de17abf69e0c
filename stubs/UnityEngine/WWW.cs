// Stand-in for the Unity engine's WWW: a GET request over HTTP that finishes in the background.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static int inFlight;
        volatile bool _done;
        byte[] _bytes;

        internal static int InFlight
        {
            get { return inFlight; }
        }

        public WWW(string url)
        {
            this.url = url;
            Interlocked.Increment(ref inFlight);
            Task.Run(async () =>
            {
                try
                {
                    using (var reply = await client.GetAsync(url))
                    {
                        if (reply.IsSuccessStatusCode)
                            _bytes = await reply.Content.ReadAsByteArrayAsync();
                        else
                            error = string.Format("{0} {1}", (int)reply.StatusCode, reply.ReasonPhrase);
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                _done = true;
                Interlocked.Decrement(ref inFlight);
            });
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return _done; }
        }

        public string error { get; private set; }

        public string text
        {
            get { return _bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(_bytes); }
        }

        /// <summary>A blank texture: nothing is decoded or drawn.</summary>
        public Texture2D texture
        {
            get { return _bytes == null ? null : new Texture2D { name = url }; }
        }

        /// <summary>
        /// Leaves a running request to finish, while Unity's Dispose aborts the download.
        /// </summary>
        public void Dispose() { }
    }
}

// Stand-in for Unity's WWW and WWWForm (UnityEngine): real HTTP through HttpClient on a background task.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            files.Add(new KeyValuePair<string, byte[]>(fieldName, contents));
        }

        internal HttpContent Content()
        {
            if (files.Count == 0)
                return new FormUrlEncodedContent(fields);
            var multipart = new MultipartFormDataContent();
            foreach (var f in fields)
                multipart.Add(new StringContent(f.Value ?? ""), f.Key);
            foreach (var f in files)
            {
                var bytes = new ByteArrayContent(f.Value);
                bytes.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
                multipart.Add(bytes, f.Key, "file.dat");
            }
            return multipart;
        }
    }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient Client = new HttpClient();

        volatile bool _done;
        byte[] _bytes;
        string _error;
        Texture2D _texture;

        public WWW(string url)
        {
            Start(url, null);
        }

        public WWW(string url, WWWForm form)
        {
            Start(url, form.Content());
        }

        public string url { get; private set; }
        public bool isDone { get { return _done; } }
        public bool keepWaiting => !isDone;
        /// <summary>
        /// This is 0 until the request ends and 1 after it, where Unity also reports values in
        /// between while downloading.
        /// </summary>
        public float progress { get { return _done ? 1f : 0f; } }
        public string error { get { return _done ? _error : null; } }
        public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }
        public string text { get { return _done && _bytes != null ? Encoding.UTF8.GetString(_bytes) : ""; } }

        /// <summary>
        /// The texture is built once and the same one is returned on each later read, where Unity
        /// makes a new Texture2D on every access; before the request ends it is null.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (_texture == null && _done)
                {
                    _texture = new Texture2D(2, 2);
                    _texture.LoadImage(_bytes ?? new byte[0]);
                }
                return _texture;
            }
        }

        void Start(string url, HttpContent content)
        {
            this.url = url;
            Task.Run(async () =>
            {
                try
                {
                    using (var response = content == null ? await Client.GetAsync(url) : await Client.PostAsync(url, content))
                    {
                        _bytes = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode)
                            _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    _error = e.InnerException != null ? e.InnerException.Message : e.Message;
                }
                _done = true;
            });
        }

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }

        /// <summary>
        /// This is empty, so the background request keeps running, where Unity's Dispose aborts a
        /// download that is still in progress.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

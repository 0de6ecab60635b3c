using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

using Vellatix.Json;
using JsonClass = System.Collections.Generic.Dictionary<string, object>;
using Vellatix;

namespace Vellatix
{
    public class Web
    {
        private const string RESULT = "result";
        private const string ERROR = "error";

        UnityEngine.WWW _query;
        string _server;
        string _path;
        Dictionary<string, object> _args = new Dictionary<string, object>();
        /// <summary>
        /// When true, a failed request is logged and its callback is not called. When false, the
        /// callback runs and can read error or call Check.
        /// </summary>
        bool _skipOnError = true;

        public Web()
        { }

        public Web(string server, string path)
        {
            this.server = server;
            this.path = path;
        }

        #region  properties
        public string server {
            get { return _server; }
            set { _server = value; }
        }

        public string path {
            get { return _path; }
            set { _path = value; }
        }

        public bool skipOnError {
            get { return _skipOnError; }
            set { _skipOnError = value; }
        }

        public IDictionary<string, object> args {
            get { return _args; }
        }

        public object this[string key] {
            // A missing key throws KeyNotFoundException here, as the dictionary does.
            get { return _args[key]; }
            set { _args[key] = value; }
        }

        public Texture2D texture {
            get { return _query == null ? null : _query.texture; }
        }

        public string text {
            get { return _query == null ? null : _query.text; }
        }

        public bool isDone {
            get { return _query == null ? false : _query.isDone; }
        }

        public JsonHash hash {
            // The text is parsed again on every access.
            get { return _query == null ? null : JsonHash.FromString(_query.text); }
        }

        public string error {
            get { return _query == null ? null : _query.error; }
        }
        #endregion

        /// <summary>
        /// Check web response error, throw error unless null/empty
        /// </summary>
        public void Check()
        {
            if (!string.IsNullOrEmpty(error))
            {
                throw new UnityEngine.UnityException(error);
            }
        }

        public void Post(Action<Web> completed = null)
        {
            // new Uri needs an absolute address, so server must include its scheme; otherwise a
            // UriFormatException is thrown.
            Uri uri = new Uri(server + "/" + path);
            var form = new WWWForm();
            foreach (var pair in args)
            {
                // Types are matched exactly: byte[] becomes a binary part, int uses the int
                // overload, and any other value uses its ToString. Each value must be non-null,
                // because GetType is called on it.
                if (pair.Value.GetType() == typeof (Byte[]))
                {
                    form.AddBinaryData(pair.Key, (Byte[]) (pair.Value));
                }
                else if (pair.Value.GetType() == typeof (int))
                {
                    form.AddField(pair.Key, (int) pair.Value);
                }
                else
                {
                    form.AddField(pair.Key, pair.Value.ToString());
                }
            }

            if (Application.isEditor)
            {
                // Only the path part is logged, not the host or the query.
                UnityEngine.Debug.Log(uri.AbsolutePath);
            }

            this.execute(new UnityEngine.WWW(uri.AbsoluteUri, form), completed);
        }

        public void Post(Action<string> completed)
        {
            this.Post(delegate(Web web) { completed(web.text); });
        }

        public void Post(Action<JsonHash> completed)
        {
            Post(delegate(Web web) { completed(web.hash); });
        }

        public void Get(Action<Web> completed = null)
        {
            var url = composeUri();
            Debug.Log(url);

            this.execute(new UnityEngine.WWW(url), completed);
        }

        public void Get(Action<string> completed)
        {
            Get(delegate(Web web) { completed(web.text); });
        }

        public void Get(Action<JsonHash> completed)
        {
            Get(delegate(Web web) { completed(web.hash); });
        }

        public void Get<T>(Action<T> completed) where T : ICoding
        {
            Get(delegate(Web web) {
                var result = this.hash;
                var instance = default(T);
                if (result != null && result.ContainsKey(RESULT)) {
                    // The payload sits under the "result" key and T must have a constructor taking
                    // it; an answer without it gives the default.
                    instance = (T)Activator.CreateInstance(typeof(T), result[RESULT]);
                }
                completed(instance);
            });
        }

        public void Get<T>(Action<T[]> completed) where T : ICoding
        {
            Get(delegate(Web web) {
                var result = this.hash;
                var instance = new T[0];
                // With a null hash, the callback still gets an empty array, not null.
                if (result != null)
                {
                    var list = new List<T>();
                    // Each element of the "result" list must be a JsonHash and becomes one T; an
                    // answer without the list gives none.
                    foreach (JsonHash item in result.GetList(RESULT, true))
                    {
                        list.Add((T)Activator.CreateInstance(typeof(T), item));
                    }
                    instance = list.ToArray();
                }
                completed(instance);
            });
        }

        #region utilities
        private void execute(UnityEngine.WWW www, Action<Web> completed = null)
        {
            // Clearing first makes isDone and text read false and null until this request ends.
            _query = null;

            RuntimeUtils.Wait(www, () => {
                // The query is stored before the error test, so error and text stay readable even
                // when the callback is skipped.
                _query = www;
                if (www.error != null)
                {
                    UnityEngine.Debug.LogError("Web error text: " + www.error);
                    if (_skipOnError) { return; }
                }
                else if (UnityEngine.Application.isEditor)
                {
                    UnityEngine.Debug.Log("Web result text: " + _query.text);
                }

                if (completed != null) { completed(this); }
            });
        }

        /// <summary>
        /// Keys go in as they are while values are escaped. Server S, path p and args id=5, q="a b"
        /// give S/p?id=5&amp;q=a+b, in the dictionary's enumeration order.
        /// </summary>
        private string composeUri()
        {
            // build parameter
            StringBuilder builder = new StringBuilder(server + "/" + path, 255);
            if (_args.Count > 0)
            {
                string eq = "?";
                foreach (KeyValuePair<string, object> pair in _args)
                {
                    builder.AppendFormat("{0}{1}={2}", eq, pair.Key, UnityEngine.WWW.EscapeURL(Convert.ToString(pair.Value)));
                    eq = "&";
                }
            }
            return builder.ToString();
        }
        #endregion
    }
}

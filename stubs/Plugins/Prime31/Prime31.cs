// Stand-in for the Prime31 plugin core (namespace Prime31): HTTPVerb, P31Error, Utils.logObject, and the runner that answers plugin calls on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Prime31
{
    public enum HTTPVerb
    {
        GET,
        POST,
        PUT,
        DELETE
    }

    public class P31Error
    {
        public P31Error(string message)
        {
            this.message = message;
        }

        public string message { get; private set; }

        public override string ToString()
        {
            return message;
        }
    }

    public static class Utils
    {
        public static void logObject(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            Debug.Log(sb.ToString());
        }

        static void Write(StringBuilder sb, object obj)
        {
            if (obj == null)
                sb.Append("null");
            else if (obj is string)
                sb.Append('"').Append(obj).Append('"');
            else if (obj is IDictionary)
            {
                sb.Append('{');
                var first = true;
                foreach (DictionaryEntry e in (IDictionary)obj)
                {
                    sb.Append(first ? "" : ", ").Append(e.Key).Append(": ");
                    Write(sb, e.Value);
                    first = false;
                }
                sb.Append('}');
            }
            else if (obj is IEnumerable)
            {
                sb.Append('[');
                var first = true;
                foreach (var o in (IEnumerable)obj)
                {
                    sb.Append(first ? "" : ", ");
                    Write(sb, o);
                    first = false;
                }
                sb.Append(']');
            }
            else
                sb.Append(obj);
        }
    }

    // Runs the plugins' answers on a later frame, as the device's callbacks arrive after the call returns.
    internal class StandInRunner : MonoBehaviour
    {
        static StandInRunner _runner;
        readonly List<KeyValuePair<int, Action>> _queue = new List<KeyValuePair<int, Action>>();

        internal static void Later(Action action)
        {
            if (_runner == null)
            {
                var go = new GameObject("PluginStandInRunner");
                DontDestroyOnLoad(go);
                _runner = go.AddComponent<StandInRunner>();
            }
            _runner._queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
        }

        void Update()
        {
            var due = _queue.FindAll(p => p.Key < Time.frameCount);
            _queue.RemoveAll(p => p.Key < Time.frameCount);
            foreach (var p in due)
            {
                try
                {
                    p.Value();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }
    }
}

using System;
using System.Collections;
using UnityEngine;

namespace Vellatix
{
    public static class RuntimeUtils
    {
        private class Runner : MonoBehaviour
        {
        }

        private static Runner _runner;

        /// <summary>
        /// Calls completed on the first frame www reports done. The coroutine runs on a hidden
        /// object that survives level loads, made on first use.
        /// </summary>
        public static void Wait(WWW www, Action completed)
        {
            if (_runner == null)
            {
                var go = new GameObject("RuntimeUtils");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<Runner>();
            }
            _runner.StartCoroutine(WaitFor(www, completed));
        }

        private static IEnumerator WaitFor(WWW www, Action completed)
        {
            while (!www.isDone)
                yield return null;
            completed();
        }
    }
}

// Stand-in for Unity's Application, AsyncOperation and the coroutine yield types (UnityEngine).
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // False stands for the editor outside play mode (scripts that run in edit mode check it).
        public static bool isPlaying { get; set; } = true;

        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>
        /// This is always Android, whatever machine runs the code, where Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>
        /// This is settable and defaults to a folder under the system temp path, where Unity's
        /// dataPath is read-only and set by the player.
        /// </summary>
        public static string dataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityData");

        public static string loadedLevelName { get; internal set; } = "";

        public static void LoadLevel(int index)
        {
            if (index < 0 || index >= Host.BuildScenes.Count)
            {
                Debug.LogError("Level index " + index + " is out of range of the build settings.");
                return;
            }
            LoadLevel(Host.BuildScenes[index]);
        }

        public static void LoadLevel(string name)
        {
            Host.pendingLevel = name;
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            var op = new AsyncOperation { level = levelName };
            if (Host.SceneExists(levelName))
            {
                Host.loads.Add(op);
            }
            else
            {
                Debug.LogError("Level '" + levelName + "' couldn't be loaded because it has not been added to the build settings.");
                op.isDone = true;
            }
            return op;
        }

        public static void Quit()
        {
            Host.QuitRequested = true;
        }

        internal static void Reset()
        {
            loadedLevelName = "";
            isPlaying = true;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            systemLanguage = SystemLanguage.English;
        }
    }

    public class YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string level;
        internal int steps;

        public bool isDone { get; internal set; }

        public float progress { get; internal set; }

        public int priority { get; set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal bool invoke, done;
        internal object wait;
        internal int frame;
        internal double until;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}

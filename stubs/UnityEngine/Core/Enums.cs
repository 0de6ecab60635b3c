// Stand-in for Unity's small enums and constants (UnityEngine) that the scripts name.
using System;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum RuntimePlatform
    {
        WindowsEditor,
        WindowsPlayer,
        IPhonePlayer,
        Android
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    /// <summary>
    /// This enum holds only a few languages, numbered from zero; Unity's enum has many more, so
    /// stored integer values do not match.
    /// </summary>
    public enum SystemLanguage
    {
        English,
        Russian,
        Ukrainian,
        Belarusian,
        German,
        French,
        Spanish,
        Unknown
    }

    public enum ThreadPriority
    {
        Low,
        BelowNormal,
        Normal,
        High
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}

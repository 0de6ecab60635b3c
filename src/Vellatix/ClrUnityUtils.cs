using System.Collections;
using System.Collections.Generic;

namespace Vellatix
{
    public static class ClrUnityUtils
    {
        /// <summary>
        /// Casts each item of an untyped list to T as it is enumerated.
        /// </summary>
        public static IEnumerable<T> Cast<T>(IEnumerable source)
        {
            foreach (var item in source)
                yield return (T)item;
        }
    }
}

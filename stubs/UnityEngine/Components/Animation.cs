// Stand-in for Unity's legacy Animation component (UnityEngine): src/ only finds it and toggles enabled.
namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
    }
}

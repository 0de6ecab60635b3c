// Stand-in for Unity 4's GameObject shortcut properties (UnityEngine): each is GetComponent of that type.
namespace UnityEngine
{
    public sealed partial class GameObject
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }
}

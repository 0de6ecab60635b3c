// Stand-in for Unity's Renderer, MeshRenderer and Material (UnityEngine): values kept and read back, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, object> _values = new Dictionary<string, object>();

        public int renderQueue = 2000;

        /// <summary>
        /// Unity has no parameterless Material constructor and needs a shader or another material;
        /// this one builds a material with no values set.
        /// </summary>
        public Material()
        {
            name = "Default-Material";
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            _values = new Dictionary<string, object>(source._values);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return Get<Texture>("_MainTex"); }
            set { _values["_MainTex"] = value; }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        T Get<T>(string key, T fallback = default(T))
        {
            object v;
            return _values.TryGetValue(key, out v) ? (T)v : fallback;
        }

        public void SetFloat(string propertyName, float value) { _values[propertyName] = value; }
        public float GetFloat(string propertyName) { return Get<float>(propertyName); }
        public void SetColor(string propertyName, Color color) { _values[propertyName] = color; }
        public Color GetColor(string propertyName) { return Get(propertyName, new Color(1f, 1f, 1f, 1f)); }
        public void SetTextureOffset(string propertyName, Vector2 offset) { _values[propertyName + "_Offset"] = offset; }
        public Vector2 GetTextureOffset(string propertyName) { return Get<Vector2>(propertyName + "_Offset"); }
        public void SetTextureScale(string propertyName, Vector2 scale) { _values[propertyName + "_Scale"] = scale; }
        public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "_Scale", new Vector2(1f, 1f)); }
    }

    public class Renderer : Component
    {
        Material _shared;
        int _instanceOwner;

        public bool enabled = true;

        public Material sharedMaterial
        {
            // With no material assigned, this getter makes and keeps a new default Material, where
            // Unity returns null.
            get { return _shared ?? (_shared = new Material()); }
            set { _shared = value; _instanceOwner = 0; }
        }

        // The first get makes this renderer its own copy of the shared material (as Unity does).
        public Material material
        {
            get
            {
                if (_instanceOwner != GetInstanceID())
                {
                    Material source = sharedMaterial;
                    _shared = new Material(source);
                    _shared.name = source.name + " (Instance)";
                    _instanceOwner = GetInstanceID();
                }
                return _shared;
            }
            set
            {
                _shared = value;
                _instanceOwner = GetInstanceID();
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}

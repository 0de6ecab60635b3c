// Stand-in for NGUI's UIAtlas: a texture and the named sprites cut from it (filled by the host, as a scene would).
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public Texture texture;
    public List<UISpriteData> spriteList = new List<UISpriteData>();
    public bool premultipliedAlpha { get; set; }

    public UISpriteData GetSprite(string name)
    {
        foreach (UISpriteData s in spriteList)
        {
            if (s.name == name)
            {
                return s;
            }
        }
        return null;
    }
}

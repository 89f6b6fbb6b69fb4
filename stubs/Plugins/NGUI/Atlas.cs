// Stand-in for NGUI's UIAtlas, UISpriteData and UIFont: an atlas is a list of named sprite entries; no textures.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int width;
    public int height;
    public int borderLeft;
    public int borderRight;
    public int borderTop;
    public int borderBottom;
    public int paddingLeft;
    public int paddingRight;
    public int paddingTop;
    public int paddingBottom;
}

public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        // Replacement atlases are not followed here, unlike NGUI's UIAtlas.
        return spriteList.Find(s => s != null && s.name == name);
    }

    public List<string> GetListOfSprites()
    {
        List<string> names = new List<string>();
        foreach (UISpriteData s in spriteList)
        {
            if (s != null)
            {
                names.Add(s.name);
            }
        }
        return names;
    }
}

public class UIFont : MonoBehaviour
{
    public bool isDynamic;
}

// Stand-in for NGUI's NGUITools and NGUIText helpers the client calls: adding children, finding the UI camera, colour codes and [symbol] stripping.
using System.Text;
using UnityEngine;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        Attach(go, parent);
        return go;
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        Attach(go, parent);
        return go;
    }

    private static void Attach(GameObject go, GameObject parent)
    {
        if (go == null || parent == null)
        {
            return;
        }
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (UICamera uiCam in UICamera.list)
        {
            Camera cam = uiCam.cachedCamera;
            if (cam != null && (cam.cullingMask & mask) != 0)
            {
                return cam;
            }
        }
        foreach (Camera cam in Object.FindObjectsOfType<Camera>())
        {
            if ((cam.cullingMask & mask) != 0)
            {
                return cam;
            }
        }
        return null;
    }

    public static Color ParseColor(string text, int offset = 0)
    {
        return NGUIText.ParseColor(text, offset);
    }

    public static string StripSymbols(string text)
    {
        return NGUIText.StripSymbols(text);
    }
}

public static class NGUIText
{
    // Reads "RRGGBB" at offset; a digit that is missing or not hex counts as F, as in NGUI.
    public static Color ParseColor(string text, int offset = 0)
    {
        return new Color(Hex(text, offset) / 255f, Hex(text, offset + 2) / 255f, Hex(text, offset + 4) / 255f, 1f);
    }

    private static int Hex(string text, int i)
    {
        return (Digit(text, i) << 4) | Digit(text, i + 1);
    }

    private static int Digit(string text, int i)
    {
        // Reading past the end gives F here. NGUI reads the characters directly, so a short string
        // throws.
        if (text == null || i < 0 || i >= text.Length)
        {
            return 0xF;
        }
        char c = text[i];
        if (c >= '0' && c <= '9')
        {
            return c - '0';
        }
        if (c >= 'a' && c <= 'f')
        {
            return c - 'a' + 10;
        }
        if (c >= 'A' && c <= 'F')
        {
            return c - 'A' + 10;
        }
        return 0xF;
    }

    private static bool IsHex(string text, int start, int count)
    {
        for (int i = start; i < start + count; i++)
        {
            if (!System.Uri.IsHexDigit(text[i]))
            {
                return false;
            }
        }
        return true;
    }

    private static readonly string[] Tags = { "-", "b", "i", "u", "s", "c", "t", "sub", "sup", "/b", "/i", "/u", "/s", "/c", "/t", "/sub", "/sup", "/url" };

    // Length of the [symbol] at index, or 0 if there is none: colours [RRGGBB] [RRGGBBAA] [AA] [-], styles, [url=...].
    private static int SymbolLength(string text, int index)
    {
        int close = text.IndexOf(']', index + 1);
        if (text[index] != '[' || close < 0)
        {
            return 0;
        }
        string inner = text.Substring(index + 1, close - index - 1);
        bool hex = (inner.Length == 2 || inner.Length == 6 || inner.Length == 8) && IsHex(inner, 0, inner.Length);
        if (hex || System.Array.IndexOf(Tags, inner) >= 0 || inner.StartsWith("url="))
        {
            return inner.Length + 2;
        }
        return 0;
    }

    public static string StripSymbols(string text)
    {
        if (text == null)
        {
            return null;
        }
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length;)
        {
            int n = SymbolLength(text, i);
            if (n > 0)
            {
                i += n;
            }
            else
            {
                sb.Append(text[i]);
                i++;
            }
        }
        return sb.ToString();
    }
}

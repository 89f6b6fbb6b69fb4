// Stand-in for NGUI's Localization: reads the "KEY,Language1,..." CSV that loadFunction (or Resources "Localization") gives; Get returns the key itself when it has no text.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    public delegate byte[] LoadFunction(string path);

    private static LoadFunction mLoad;
    private static bool mLoaded;
    private static string[] mLanguages = new string[0];
    private static Dictionary<string, string[]> mTable = new Dictionary<string, string[]>();
    private static string mLanguage;

    public static LoadFunction loadFunction
    {
        get { return mLoad; }
        set
        {
            mLoad = value;
            mLoaded = false;
        }
    }

    public static string Get(string key)
    {
        // No "<key> Mobile" entry is tried first here. NGUI looks for one on mobile builds.
        return Lookup(key) ?? key;
    }

    private static string Lookup(string key)
    {
        EnsureLoaded();
        string[] row;
        if (key == null || !mTable.TryGetValue(key, out row))
        {
            return null;
        }
        int col = System.Array.IndexOf(mLanguages, mLanguage);
        return col >= 0 && col < row.Length && row[col] != "" ? row[col] : null;
    }

    private static void EnsureLoaded()
    {
        if (mLoaded)
        {
            return;
        }
        byte[] bytes = null;
        if (mLoad != null)
        {
            bytes = mLoad("Localization");
        }
        else
        {
            TextAsset asset = Resources.Load<TextAsset>("Localization");
            bytes = asset != null ? asset.bytes : null;
        }
        if (bytes == null)
        {
            return;
        }
        mLoaded = true;
        mTable.Clear();
        List<List<string>> rows = ParseCsv(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));
        if (rows.Count == 0)
        {
            return;
        }
        mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
        string saved = PlayerPrefs.GetString("Language", "");
        mLanguage = System.Array.IndexOf(mLanguages, saved) >= 0 ? saved : mLanguages.Length > 0 ? mLanguages[0] : null;
        for (int r = 1; r < rows.Count; r++)
        {
            List<string> row = rows[r];
            if (row.Count > 1 && row[0] != "")
            {
                mTable[row[0]] = row.GetRange(1, row.Count - 1).ConvertAll(s => s.Replace("\\n", "\n")).ToArray();
            }
        }
    }

    private static List<List<string>> ParseCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                {
                    cell.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else
                {
                    cell.Append(c);
                }
            }
            else if (c == '"')
            {
                quoted = true;
            }
            else if (c == ',')
            {
                row.Add(cell.ToString());
                cell.Clear();
            }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }
                row.Add(cell.ToString());
                cell.Clear();
                rows.Add(row);
                row = new List<string>();
            }
            else
            {
                cell.Append(c);
            }
        }
        if (cell.Length > 0 || row.Count > 0)
        {
            row.Add(cell.ToString());
            rows.Add(row);
        }
        return rows;
    }
}

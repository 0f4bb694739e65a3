// Stands in for Daikon Forge GUI's dfLanguageManager and dfLanguageCode: localized strings read
// from a data file (first row "KEY,EN,RU,...", then one key per row) for the loaded language.
using System.Collections.Generic;
using UnityEngine;

public enum dfLanguageCode
{
    None,
    EN,
    RU
}

public class dfLanguageManager : MonoBehaviour
{
    public TextAsset DataFile;

    private Dictionary<string, string> _strings = new Dictionary<string, string>();

    public void LoadLanguage(dfLanguageCode language)
    {
        _strings.Clear();
        if (DataFile == null)
        {
            return;
        }
        string[] lines = DataFile.text.Replace("\r", "").Split('\n');
        int column = System.Array.IndexOf(SplitRow(lines[0]), language.ToString());
        for (int i = 1; i < lines.Length && column > 0; i++)
        {
            string[] row = SplitRow(lines[i]);
            if (row.Length > column && row[0].Length > 0)
            {
                _strings[row[0]] = row[column];
            }
        }
    }

    /// <summary>The key itself when the loaded language has no string for it.</summary>
    public string GetValue(string key)
    {
        string value;
        return _strings.TryGetValue(key, out value) ? value : key;
    }

    /// <summary>Comma-separated fields; a field in double quotes may hold commas and "" quotes.</summary>
    private static string[] SplitRow(string line)
    {
        List<string> fields = new List<string>();
        System.Text.StringBuilder field = new System.Text.StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
            {
                field.Append('"');
                i++;
            }
            else if (c == '"')
            {
                quoted = !quoted;
            }
            else if (c == ',' && !quoted)
            {
                fields.Add(field.ToString());
                field.Length = 0;
            }
            else
            {
                field.Append(c);
            }
        }
        fields.Add(field.ToString());
        return fields.ToArray();
    }
}

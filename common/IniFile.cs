using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// The suite's settings file: plain INI text ([section] and key=value lines), section and key
/// names compared without case as Windows' profile functions compare them. A bare file name is
/// resolved against the current directory. Linked into every program that keeps settings.
/// Each call holds one lock for its whole read-modify-write, so threads lose no write; the file
/// is opened so that other programs may read and write it, and a sharing error is retried briefly.
/// </summary>
public class IniFile
{
    private static readonly object Sync = new object();
    private readonly string path;

    public IniFile(string fileName)
    {
        path = Path.GetFullPath(fileName);
    }

    /// <summary>The file's full path.</summary>
    public string Jsonpath()
    {
        return path;
    }

    /// <summary>The value of key in section, or "" when the file, section or key is missing.</summary>
    public string Read(string key, string section)
    {
        lock (Sync)
        {
            List<string> lines = Load();
            int start, end;
            int index = FindKey(lines, key, section, out start, out end);
            if (index < 0)
                return "";
            string line = lines[index];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }
    }

    /// <summary>Sets key in section to value, creating the file, section and key as needed.</summary>
    public void Write(string key, string value, string section)
    {
        lock (Sync)
        {
            List<string> lines = Load();
            int start, end;
            int index = FindKey(lines, key, section, out start, out end);
            string entry = key + "=" + value;
            if (index >= 0)
                lines[index] = entry;
            else if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
            {
                int at = end;
                while (at > start + 1 && lines[at - 1].Trim().Length == 0)
                    at--;
                lines.Insert(at, entry);
            }
            Save(lines);
        }
    }

    /// <summary>Removes key from section; nothing happens when it is not there.</summary>
    public void DeleteKey(string key, string section)
    {
        lock (Sync)
        {
            List<string> lines = Load();
            int start, end;
            int index = FindKey(lines, key, section, out start, out end);
            if (index < 0)
                return;
            lines.RemoveAt(index);
            Save(lines);
        }
    }

    private List<string> Load()
    {
        List<string> lines = new List<string>();
        if (File.Exists(path))
            Retry(() =>
            {
                lines.Clear();
                using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    for (string line; (line = reader.ReadLine()) != null; )
                        lines.Add(line);
            });
        return lines;
    }

    private void Save(List<string> lines)
    {
        Retry(() =>
        {
            using (StreamWriter writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), new UTF8Encoding(false)))
                foreach (string line in lines)
                    writer.WriteLine(line);
        });
    }

    // Runs io again, for up to about a second, while another program holds the file.
    private static void Retry(Action io)
    {
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                io();
                return;
            }
            catch (IOException e) when (attempt < 40 && !(e is FileNotFoundException || e is DirectoryNotFoundException))
            {
                Thread.Sleep(25);
            }
        }
    }

    // The line of key in section, or -1; start is the section's header line (-1 when there is
    // none) and end the line after its last one.
    private static int FindKey(List<string> lines, string key, string section, out int start, out int end)
    {
        start = -1;
        end = lines.Count;
        for (int i = 0; i < lines.Count; i++)
        {
            string line = lines[i].Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                if (start >= 0)
                {
                    end = i;
                    break;
                }
                if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    start = i;
            }
        }
        if (start < 0)
            return -1;
        for (int i = start + 1; i < end; i++)
        {
            int eq = lines[i].IndexOf('=');
            if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                return i;
        }
        return -1;
    }
}

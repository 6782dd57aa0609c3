/*
 * Reads and writes launcher.cfg, a list of [key] sections with name, exe, xex_sha1 and data lines.
 * It also answers whether each listed game is present on disk. Config.Load builds GameDef records
 * in file order, resolving each exe against the launcher's folder while keeping the raw entry, and
 * Config.Save writes them back in a fixed field order. GameDef checks its files, hashes
 * default.xex against the recorded SHA-1 and loads cover art.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>One game of launcher.cfg: its exe, and the folder holding its default.xex.</summary>
class GameDef {
    public string Key, Name, Exe, Data, XexSha1;
    // The exe as launcher.cfg gives it, so Save keeps a relative path relative.
    public string ExeEntry;

    public bool Installed {
        get {
            // Only existence is checked, not the digest; an empty Data gives false before
            // Path.Combine is reached.
            return File.Exists(Exe) && !string.IsNullOrEmpty(Data)
                && File.Exists(Path.Combine(Data, "default.xex"));
        }
    }

    /// <summary>True when folder's default.xex is the release this game was built from.</summary>
    public bool XexMatches(string folder) {
        // An empty digest means nothing is recorded, so it never matches.
        if (string.IsNullOrEmpty(XexSha1)) return false;
        try {
            // BitConverter's hex loses its dashes and is compared ignoring case; a missing folder
            // or file throws here and yields false.
            using (SHA1 sha = SHA1.Create())
            using (FileStream f = File.OpenRead(Path.Combine(folder, "default.xex")))
                return string.Equals(BitConverter.ToString(sha.ComputeHash(f)).Replace("-", ""),
                    XexSha1, StringComparison.OrdinalIgnoreCase);
        } catch {
            return false;
        }
    }

    public Image LoadArt() {
        string p = Path.Combine(Config.Home, "art", Key + ".png");
        // Null when no art exists; Image.FromFile keeps the file open until the image is disposed.
        return File.Exists(p) ? Image.FromFile(p) : null;
    }
}

/// <summary>launcher.cfg beside the launcher: one [key] section a game.</summary>
static class Config {
    public static string PathOverride;

    public static string Home { get { return AppDomain.CurrentDomain.BaseDirectory; } }

    public static string FilePath { get { return PathOverride ?? Path.Combine(Home, "launcher.cfg"); } }

    public static List<GameDef> Load() {
        List<GameDef> games = new List<GameDef>();
        GameDef g = null;
        foreach (string raw in File.ReadAllLines(FilePath)) {
            string line = raw.Trim();
            if (line.Length == 0 || line[0] == '#') continue;
            if (line[0] == '[') {
                g = new GameDef { Key = line.Trim('[', ']').Trim() };
                games.Add(g);
                continue;
            }
            int eq = line.IndexOf('=');
            // Lines before any section or without '=' are skipped; splitting at the first '=' lets
            // a value itself hold '='.
            if (g == null || eq < 0) continue;
            string k = line.Substring(0, eq).Trim(), v = line.Substring(eq + 1).Trim();
            if (k == "name") g.Name = v;
            else if (k == "xex_sha1") g.XexSha1 = v;
            else if (k == "data") g.Data = v;
            else if (k == "exe") {
                g.ExeEntry = v;
                // An empty entry gives null; a relative one is resolved against Home, so pros.exe
                // becomes Home\pros.exe, while Path.Combine keeps a rooted one as it is.
                g.Exe = v.Length == 0 ? null : Path.GetFullPath(Path.Combine(Home, v));
            }
        }
        return games;
    }

    public static void Save(List<GameDef> games) {
        StringBuilder sb = new StringBuilder();
        foreach (GameDef g in games) {
            sb.Append("[" + g.Key + "]\r\n");
            sb.Append("name = " + g.Name + "\r\n");
            // A relative entry is written back relative; games built in code without ExeEntry fall
            // back to Exe.
            sb.Append("exe = " + (g.ExeEntry ?? g.Exe) + "\r\n");
            sb.Append("xex_sha1 = " + g.XexSha1 + "\r\n");
            sb.Append("data = " + g.Data + "\r\n\r\n");
        }
        // The whole file is rewritten, so comment lines and keys Load ignores do not survive a
        // Save.
        File.WriteAllText(FilePath, sb.ToString());
    }
}

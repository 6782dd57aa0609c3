using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>One roster in the library; the Id comes from its two files' content.</summary>
class RosterSet {
    public string Id, Name;

    // The combo box shows this.
    public override string ToString() { return Name; }
}

/// <summary>
/// The pros game reads its roster from PLAYER_DATA.CHK and SEASON_PLAYER_DATA.CHK in its data
/// folder. The library keeps other rosters beside them, in rosters/&lt;Id&gt;/ with a name.txt.
/// Errors come back as the message to show.
/// </summary>
static class RosterLibrary {
    static readonly string[] Files = { "PLAYER_DATA.CHK", "SEASON_PLAYER_DATA.CHK" };
    const string Missing = "PLAYER_DATA.CHK and SEASON_PLAYER_DATA.CHK";

    static string SetDir(string data, string id) { return Path.Combine(data, "rosters", id); }

    static string IdOf(byte[] player, byte[] season) {
        using (SHA1 sha = SHA1.Create()) {
            // The first file's length goes in too, so bytes moved from one file to the other
            // make another roster.
            sha.TransformBlock(BitConverter.GetBytes(player.Length), 0, 4, null, 0);
            sha.TransformBlock(player, 0, player.Length, null, 0);
            sha.TransformFinalBlock(season, 0, season.Length);
            return BitConverter.ToString(sha.Hash, 0, 6).Replace("-", "").ToLowerInvariant();
        }
    }

    // A folder's two roster files, or null when either is missing.
    static byte[][] ReadPair(string folder) {
        string p = Path.Combine(folder, Files[0]), s = Path.Combine(folder, Files[1]);
        if (!File.Exists(p) || !File.Exists(s)) return null;
        return new[] { File.ReadAllBytes(p), File.ReadAllBytes(s) };
    }

    public static List<RosterSet> List(string data) {
        List<RosterSet> sets = new List<RosterSet>();
        string lib = Path.Combine(data, "rosters");
        if (Directory.Exists(lib))
            foreach (string dir in Directory.GetDirectories(lib))
                sets.Add(new RosterSet { Id = Path.GetFileName(dir),
                    Name = File.ReadAllText(Path.Combine(dir, "name.txt")) });
        sets.Sort(delegate(RosterSet a, RosterSet b) {
            return string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
        });
        return sets;
    }

    /// <summary>The set the game folder's roster files are, or null.</summary>
    public static RosterSet Active(string data, List<RosterSet> sets) {
        byte[][] pair = ReadPair(data);
        if (pair == null) return null;
        string id = IdOf(pair[0], pair[1]);
        return sets.Find(delegate(RosterSet x) { return x.Id == id; });
    }

    public static string Activate(string data, RosterSet set) {
        try {
            foreach (string f in Files)
                File.Copy(Path.Combine(SetDir(data, set.Id), f), Path.Combine(data, f), true);
            Logs.Write("roster: activated \"" + set.Name + "\" (" + set.Id + ") in " + data);
            return null;
        } catch (Exception e) {
            Logs.Write("roster: activating \"" + set.Name + "\" FAILED: " + e.Message);
            return "Could not switch to \"" + set.Name + "\":\n" + e.Message;
        }
    }

    public static string ImportFolder(string data, string folder, string name, out RosterSet added) {
        added = null;
        try {
            byte[][] pair = ReadPair(folder);
            if (pair == null) return "That folder needs both " + Missing + ".";
            return Add(data, pair[0], pair[1], name, folder, out added);
        } catch (Exception e) {
            return Failed(folder, e);
        }
    }

    /// <summary>Takes the two files out of a roster update package (STFS, see stfs.md).</summary>
    public static string ImportPackage(string data, string file, out RosterSet added) {
        added = null;
        try {
            byte[] pkg = File.ReadAllBytes(file);
            string magic = pkg.Length < 0x1000 ? "" : Encoding.ASCII.GetString(pkg, 0, 4);
            if (magic != "CON " && magic != "LIVE" && magic != "PIRS")
                return Path.GetFileName(file) + " is not an Xbox 360 content package.";
            long start = (BigEndian(pkg, 0x340, 4) + 0xFFF) & ~0xFFFL;
            int shift = (pkg[0x37B] & 1) != 0 ? 0 : 1;
            int tableBlocks = pkg[0x37C] | pkg[0x37D] << 8;
            int tableStart = LittleEndian24(pkg, 0x37E);
            byte[] player = null, season = null;
            for (int i = 0; i < tableBlocks * 64; ++i) {
                int at = (int)(Offset(start, shift, tableStart + i / 64) + i % 64 * 0x40);
                if (pkg[at] == 0) break;
                if ((pkg[at + 0x28] & 0x80) != 0) continue;   // a folder
                string name = Encoding.ASCII.GetString(pkg, at, pkg[at + 0x28] & 0x3F);
                if (string.Equals(name, Files[0], StringComparison.OrdinalIgnoreCase))
                    player = Extract(pkg, start, shift, at);
                else if (string.Equals(name, Files[1], StringComparison.OrdinalIgnoreCase))
                    season = Extract(pkg, start, shift, at);
            }
            if (player == null || season == null)
                return Path.GetFileName(file) + " holds no roster: it lacks " + Missing + ".";
            string title = Encoding.BigEndianUnicode.GetString(pkg, 0x411, 0x80).TrimEnd('\0');
            return Add(data, player, season, title.Length > 0 ? title : Path.GetFileName(file),
                file, out added);
        } catch (Exception e) {
            return Failed(file, e);
        }
    }

    static long BigEndian(byte[] b, int at, int n) {
        long v = 0;
        for (int i = 0; i < n; ++i) v = v << 8 | b[at + i];
        return v;
    }

    static int LittleEndian24(byte[] b, int at) { return b[at] | b[at + 1] << 8 | b[at + 2] << 16; }

    // A block's place in the file, past the hash tables interleaved with the data blocks.
    static long Offset(long start, int shift, int block) {
        long backing = block + (((block + 0xAA) / 0xAA) << shift);
        if (block >= 0xAA) backing += ((block + 0x70E4) / 0x70E4) << shift;
        if (block >= 0x70E4) backing += 1 << shift;
        return start + backing * 0x1000;
    }

    // A read-only package's file lies in consecutive block numbers, each placed on its own.
    static byte[] Extract(byte[] pkg, long start, int shift, int entry) {
        byte[] content = new byte[BigEndian(pkg, entry + 0x34, 4)];
        int first = LittleEndian24(pkg, entry + 0x2F);
        for (int done = 0; done < content.Length; done += 0x1000)
            Array.Copy(pkg, Offset(start, shift, first + done / 0x1000), content, done,
                Math.Min(0x1000, content.Length - done));
        return content;
    }

    static string Add(string data, byte[] player, byte[] season, string name, string from,
            out RosterSet added) {
        added = null;
        string id = IdOf(player, season), dir = SetDir(data, id);
        if (Directory.Exists(dir))
            return "That roster is already in the library as \""
                + File.ReadAllText(Path.Combine(dir, "name.txt")) + "\".";
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, Files[0]), player);
        File.WriteAllBytes(Path.Combine(dir, Files[1]), season);
        File.WriteAllText(Path.Combine(dir, "name.txt"), name);
        added = new RosterSet { Id = id, Name = name };
        Logs.Write("roster: imported \"" + name + "\" (" + id + ") from " + from);
        return null;
    }

    static string Failed(string from, Exception e) {
        Logs.Write("roster: import from " + from + " FAILED: " + e.Message);
        return "Could not import " + Path.GetFileName(from) + ":\n" + e.Message;
    }
}

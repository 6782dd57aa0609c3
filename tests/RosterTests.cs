/*
 * Tests importing roster sets into a game's data folder and activating them. RosterFolder builds a
 * folder holding the two .CHK files, and Package builds a minimal LIVE package in memory with the
 * same files inside a subfolder. Imports add to RosterLibrary's list for that data folder without
 * touching the shipped files. Only activation, through Setup's roster combo or Activate, copies a
 * set over PLAYER_DATA.CHK and SEASON_PLAYER_DATA.CHK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class RosterTests {
    static string RosterFolder(string player, string season) {
        string d = Temp.Dir();
        File.WriteAllText(Path.Combine(d, "PLAYER_DATA.CHK"), player);
        // A null season leaves the folder with only the player file.
        if (season != null) File.WriteAllText(Path.Combine(d, "SEASON_PLAYER_DATA.CHK"), season);
        return d;
    }

    // A LIVE package as stfs.md describes: header size 0x971A puts the data area at 0xA000, and
    // with one hash table per level block b lies at 0xB000 + b * 0x1000 (under 170 blocks).
    // Block 0 holds the file table: a folder, then the two files inside it.
    static string Package(string title, string playerName, byte[] player, byte[] season) {
        byte[] p = new byte[0xF000];
        Encoding.ASCII.GetBytes("LIVE").CopyTo(p, 0);
        // The header size 0x971A, stored big-endian.
        p[0x342] = 0x97; p[0x343] = 0x1A;
        p[0x37B] = 1;
        p[0x37C] = 1;
        // The title is stored as UTF-16 big-endian; an empty title leaves the field zeroed.
        Encoding.BigEndianUnicode.GetBytes(title).CopyTo(p, 0x411);
        Entry(p, 0, "Roster", 0x80, 0, new byte[0]);
        Entry(p, 1, playerName, 0, 1, player);
        // The 0x1800-byte player file used below fills blocks 1 and 2, so the season file starts
        // at block 3, the last block that fits in 0xF000 bytes.
        Entry(p, 2, "SEASON_PLAYER_DATA.CHK", 0, 3, season);
        string file = Path.Combine(Temp.Dir(), "roster_update");
        File.WriteAllBytes(file, p);
        return file;
    }

    static void Entry(byte[] p, int index, string name, int flags, int block, byte[] content) {
        // Entries are 0x40 bytes each, packed from the start of block 0.
        int at = 0xB000 + index * 0x40;
        Encoding.ASCII.GetBytes(name).CopyTo(p, at);
        // The name length shares this byte with the flags.
        p[at + 0x28] = (byte)(flags | 0x40 | name.Length);
        p[at + 0x2F] = (byte)block;
        p[at + 0x32] = p[at + 0x33] = (byte)(flags != 0 ? 0xFF : 0);
        // The size is two big-endian bytes, so content must stay under 65536 bytes.
        p[at + 0x36] = (byte)(content.Length >> 8); p[at + 0x37] = (byte)content.Length;
        content.CopyTo(p, 0xB000 + block * 0x1000);
    }

    [Fact]
    public void ImportedFolderIsActivatedOverTheGameFolder() {
        Logs.DirOverride = Temp.Dir();
        string data = RosterFolder("shipped players", "shipped season");
        File.WriteAllText(Path.Combine(data, "default.xex"), "xex");
        File.WriteAllText(Path.Combine(data, "pros.exe"), "");
        GameDef pros = new GameDef { Key = "pros", Name = "Pros", Exe = Path.Combine(data, "pros.exe"), Data = data };
        RosterSet added;

        Assert.Null(RosterLibrary.ImportFolder(data, RosterFolder("week 5 players", "week 5 season"), "Week 5", out added));
        // Importing alone leaves no set active.
        Assert.Null(RosterLibrary.Active(data, RosterLibrary.List(data)));
        // Picked in Setup's roster row, as a user does.
        using (SetupForm f = new SetupForm(new List<GameDef> { pros })) {
            f.Show();
            // Selecting the combo entry activates the set, as the file and log checks below show.
            f.Controls.OfType<ComboBox>().Single().SelectedIndex = 0;
            Assert.Contains(f.Controls.OfType<Label>(), l => l.Text == "In use: Week 5");
        }

        Assert.Equal("week 5 players", File.ReadAllText(Path.Combine(data, "PLAYER_DATA.CHK")));
        Assert.Equal("week 5 season", File.ReadAllText(Path.Combine(data, "SEASON_PLAYER_DATA.CHK")));
        Assert.Equal(added.Id, RosterLibrary.Active(data, RosterLibrary.List(data)).Id);
        Assert.Contains("activated \"Week 5\"", File.ReadAllText(Logs.LauncherLog));
    }

    [Fact]
    public void PackageImportReadsTheFilesOutOfItsFolder() {
        Logs.DirOverride = Temp.Dir();
        string data = RosterFolder("shipped players", "shipped season");
        byte[] player = new byte[0x1800], season = Encoding.ASCII.GetBytes("season");
        // This pattern differs between the two blocks, so a misplaced or truncated block would
        // change the bytes read back.
        for (int i = 0; i < player.Length; ++i) player[i] = (byte)(i % 251);
        RosterSet added;

        // The lower-case file name inside the package is still found.
        Assert.Null(RosterLibrary.ImportPackage(data, Package("Oct 2011 Update", "player_data.chk", player, season), out added));
        Assert.Equal("Oct 2011 Update", added.Name);
        Assert.Null(RosterLibrary.Activate(data, added));
        Assert.Equal(player, File.ReadAllBytes(Path.Combine(data, "PLAYER_DATA.CHK")));
        Assert.Equal(season, File.ReadAllBytes(Path.Combine(data, "SEASON_PLAYER_DATA.CHK")));

        // Flipping one byte makes the second package a new roster rather than a duplicate of the
        // first.
        season[0] ^= 1;
        Assert.Null(RosterLibrary.ImportPackage(data, Package("", "PLAYER_DATA.CHK", player, season), out added));
        // With an empty title, the package's file name names the set.
        Assert.Equal("roster_update", added.Name);
    }

    [Fact]
    public void ImportsThatHoldNoNewRosterAreRefused() {
        Logs.DirOverride = Temp.Dir();
        string data = RosterFolder("shipped players", "shipped season");
        string week5 = RosterFolder("week 5 players", "week 5 season");
        string notPackage = Path.Combine(week5, "PLAYER_DATA.CHK");
        byte[] one = new byte[1];
        RosterSet added;

        Assert.Contains("SEASON_PLAYER_DATA.CHK", RosterLibrary.ImportFolder(data, RosterFolder("players", null), "Half", out added));
        Assert.Contains("not an Xbox 360 content package", RosterLibrary.ImportPackage(data, notPackage, out added));
        // A package without the roster files is refused and adds nothing.
        Assert.Contains("lacks", RosterLibrary.ImportPackage(data, Package("T", "README.TXT", one, one), out added));
        Assert.Null(added);
        Assert.Null(RosterLibrary.ImportFolder(data, week5, "Week 5", out added));
        // The same files under a new name are refused, and the message names the set that already
        // holds them.
        Assert.Contains("as \"Week 5\"", RosterLibrary.ImportFolder(data, week5, "Again", out added));
        Assert.Single(RosterLibrary.List(data));
    }
}

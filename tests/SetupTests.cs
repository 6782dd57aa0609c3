/*
 * Covers launcher.cfg round trips through Config, GameDef's install and digest checks, and
 * OptionsForm writing the chosen video and input settings. Each test works in a fresh temporary
 * folder, and Config.PathOverride points Load and Save at a scratch launcher.cfg there.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class SetupTests {
    [Fact]
    public void SavedFolderComesBackWithEveryOtherField() {
        string dir = Temp.Dir();
        Config.PathOverride = Path.Combine(dir, "launcher.cfg");
        File.WriteAllText(Config.PathOverride, "# games\n[pros]\nname = CYVERA Bobblehead Pros\n"
            + "exe = pros.exe\nxex_sha1 = 0a1b\ndata =\n\n[other]\nname = Other\n"
            + "exe = /games/other.exe\nxex_sha1 =\ndata = /games/other\n");
        List<GameDef> games = Config.Load();
        // Only this field changes, so every other value must survive Save and Load unchanged.
        games[0].Data = Path.Combine(dir, "pros data");

        Config.Save(games);
        List<GameDef> back = Config.Load();

        Assert.Equal(new[] { "pros", "other" }, back.Select(g => g.Key));
        Assert.Equal(new[] { "CYVERA Bobblehead Pros", "Other" }, back.Select(g => g.Name));
        // The relative pros.exe comes back resolved against Home, and the rooted path comes back
        // as written.
        Assert.Equal(new[] { Path.Combine(Config.Home, "pros.exe"), "/games/other.exe" }, back.Select(g => g.Exe));
        // An empty xex_sha1 line loads as an empty string, not null.
        Assert.Equal(new[] { "0a1b", "" }, back.Select(g => g.XexSha1));
        Assert.Equal(new[] { games[0].Data, "/games/other" }, back.Select(g => g.Data));
        // The file still holds the relative entry, not the resolved path.
        Assert.Contains("exe = pros.exe", File.ReadAllText(Config.PathOverride));
    }

    [Fact]
    public void InstalledNeedsTheExeAndTheXexMustMatchItsDigest() {
        string dir = Temp.Dir();
        File.WriteAllText(Path.Combine(dir, "default.xex"), "release");
        GameDef g = new GameDef { Exe = Path.Combine(dir, "pros.exe"), Data = dir,
            XexSha1 = "01F561AC4AB15D6A23A57976BBA4DBCC423B9CBB" };

        // The xex exists, but the exe does not yet.
        Assert.False(g.Installed);
        File.WriteAllText(g.Exe, "");
        Assert.True(g.Installed);
        Assert.True(g.XexMatches(dir));
        g.XexSha1 = "01f561ac4ab15d6a23a57976bba4dbcc423b9cbb";
        Assert.True(g.XexMatches(dir));
        // A folder without default.xex gives false rather than throwing.
        Assert.False(g.XexMatches(Temp.Dir()));
        g.XexSha1 = "56fd8d3ae0a1ae9d7ba4c3f0f7b4a0d7d08c7a8a";
        Assert.False(g.XexMatches(dir));
        g.XexSha1 = "";
        Assert.False(g.XexMatches(dir));
    }

    [Fact]
    public void OptionsSaveWritesEveryTomlThatExists() {
        string dir = Temp.Dir();
        string a = Path.Combine(dir, "a.toml"), b = Path.Combine(dir, "b.toml");
        File.WriteAllText(a, "[video]\nresolution = \"720p\"\nfullscreen = false\nvsync = true\n\n[input]\nmnk_mode = false\n");
        File.WriteAllText(b, "[video]\nresolution = \"4k\"\nfullscreen = true\nvsync = true\n");
        List<GameDef> games = new List<GameDef>();
        // Each exe's toml shares its name, so a and b have settings files and c has none.
        foreach (string exe in new[] { "a.exe", "b.exe", "c.exe" })
            games.Add(new GameDef { Exe = Path.Combine(dir, exe) });

        using (OptionsForm f = new OptionsForm(games)) {
            f.Show();
            ComboBox res = f.Controls.OfType<ComboBox>().Single();
            CheckBox[] boxes = f.Controls.OfType<CheckBox>().ToArray();
            // The opening state matches a.toml, with one box checked because only vsync is true
            // there.
            Assert.Equal(0, res.SelectedIndex);
            Assert.Equal(new[] { true, false, false }, boxes.Select(c => c.Checked));
            res.SelectedIndex = 2;
            // Every box is inverted, so vsync becomes false and fullscreen and mnk_mode become
            // true.
            foreach (CheckBox c in boxes) c.Checked = !c.Checked;
            f.Controls.OfType<RoundButton>().Single(x => x.Text == "Save").PerformClick();
        }

        foreach (string t in new[] { a, b }) {
            string[] lines = File.ReadAllLines(t).Select(l => l.Trim()).ToArray();
            // Both files get the same values, so b's 4k becomes 1440p and b gains an mnk_mode line
            // it never had.
            Assert.Contains("resolution = \"1440p\"", lines);
            Assert.Contains("fullscreen = true", lines);
            Assert.Contains("vsync = false", lines);
            Assert.Contains("mnk_mode = true", lines);
            Assert.DoesNotContain("vsync = true", lines);
        }
        // No toml is created for a game that lacked one.
        Assert.False(File.Exists(Path.Combine(dir, "c.toml")));
    }
}

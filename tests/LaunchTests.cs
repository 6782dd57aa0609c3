/*
 * Exercises game launching and the launcher's logs. Each test points the static Logs.DirOverride,
 * and where needed Config.PathOverride, at a fresh temporary directory before calling GameRun or
 * Logs, so all output lands there. The launch test runs pros.exe from the stubs folder and reads
 * back the session log that run writes.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

public class LaunchTests {
    /// <summary>
    /// Four levels above the test output folder.
    /// </summary>
    static readonly string Stubs = Path.GetFullPath(Path.Combine(
        AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));

    [Fact]
    public void StartRunsTheGameAgainstItsDataFolder() {
        // The space in the data path checks that the path reaches the game intact.
        string dir = Temp.Dir(), data = Path.Combine(dir, "my games", "pros");
        Directory.CreateDirectory(data);
        File.WriteAllText(Path.Combine(data, "default.xex"), "xex");
        Logs.DirOverride = Path.Combine(dir, "logs");
        Config.PathOverride = Path.Combine(dir, "launcher.cfg");
        File.WriteAllText(Config.PathOverride, "[pros]\nname = Pros\nexe = "
            + Path.Combine(Stubs, "pros.exe") + "\nxex_sha1 =\ndata = " + data + "\n");
        GameDef g = Config.Load()[0];

        // Start returns null on success and an error message otherwise.
        Assert.Null(GameRun.Start(g));

        Assert.Contains("start pros: \"" + g.Exe + "\"", File.ReadAllText(Logs.LauncherLog));
        string session = "";
        // Polls up to 100 times at 100 ms, about ten seconds, until the single pros_*.log contains
        // an mnk_mode line; the asserts below read that final text.
        for (int i = 0; i < 100 && !session.Contains("mnk_mode"); ++i) {
            Thread.Sleep(100);
            string[] logs = Directory.GetFiles(Logs.DirOverride, "pros_*.log");
            if (logs.Length == 1) session = File.ReadAllText(logs[0]);
        }
        Assert.Contains("game_data_root: " + data + "\n", session);
        Assert.Contains("default.xex: found", session);
        Assert.Contains("setting: resolution = \"1080p\"", session);
    }

    [Fact]
    public void FailedStartIsReportedAndLogged() {
        string dir = Temp.Dir();
        Logs.DirOverride = dir;
        // The exe sits in a folder that does not exist, so the start must fail.
        GameDef g = new GameDef { Key = "pros", Exe = Path.Combine(dir, "gone", "pros.exe"), Data = dir };

        Assert.NotNull(GameRun.Start(g));
        Assert.Contains("start pros FAILED", File.ReadAllText(Logs.LauncherLog));
    }

    [Fact]
    public void LauncherLogRotatesOncePastOneMegabyte() {
        Logs.DirOverride = Temp.Dir();
        string old = Path.Combine(Logs.DirOverride, "launcher.old.log");
        File.WriteAllText(old, "older");
        // Exactly 1048576 bytes: a write at that size does not rotate, but the first write once
        // the log is past it moves the log to launcher.old.log and starts afresh.
        File.WriteAllText(Logs.LauncherLog, new string('x', 1048576));

        Logs.Write("at the limit");
        Assert.Equal("older", File.ReadAllText(old));
        Logs.Write("past it");

        Assert.Contains("at the limit", File.ReadAllText(old));
        // Each entry ends with two spaces, the message and CRLF.
        Assert.EndsWith("  past it\r\n", File.ReadAllText(Logs.LauncherLog));
        Assert.DoesNotContain("x", File.ReadAllText(Logs.LauncherLog));
    }

    [Fact]
    public void SessionLogsArePrunedToTenPerGame() {
        string dir = Logs.DirOverride = Temp.Dir();
        for (int i = 0; i < 12; ++i) {
            string p = Path.Combine(dir, "pros_" + i + ".log");
            File.WriteAllText(p, "");
            // pros_0 is 20 minutes old and pros_11 is 9, so pros_0 to pros_2 are the three oldest.
            File.SetLastWriteTime(p, DateTime.Now.AddMinutes(i - 20));
        }
        string other = Path.Combine(dir, "other_0.log");
        File.WriteAllText(other, "");
        File.SetLastWriteTime(other, DateTime.Now.AddDays(-1));

        string next = Logs.NewGameLog("pros");

        Assert.StartsWith("pros_", Path.GetFileName(next));
        // Twelve minus three leaves nine; the returned file is not on disk yet, so nine old logs
        // plus the new one make ten.
        Assert.Equal(9, Directory.GetFiles(dir, "pros_*.log").Length);
        for (int i = 0; i < 12; ++i)
            Assert.Equal(i >= 3, File.Exists(Path.Combine(dir, "pros_" + i + ".log")));
        // Pruning counts each game on its own, so another game's older log stays.
        Assert.True(File.Exists(other));
    }
}

using System;
using System.Collections.Generic;
using System.IO;

/// <summary>Where launcher-owned logs live, and how old they're kept.</summary>
static class Logs {
    public static string DirOverride;

    public static string Dir {
        get {
            // A non-null DirOverride takes precedence. Otherwise logs go to
            // Documents\bobbleheadpros\logs.
            return DirOverride ?? Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.Personal), "bobbleheadpros", "logs");
        }
    }

    /// <summary>The launcher's own record of what it did — setup, roster
    /// imports, launches. One file, rotated when it outgrows 1 MB.</summary>
    public static string LauncherLog { get { return Path.Combine(Dir, "launcher.log"); } }

    public static void Write(string message) {
        try {
            Directory.CreateDirectory(Dir);
            FileInfo f = new FileInfo(LauncherLog);
            // The size is checked before writing, so the file can pass 1 MB by one line. The
            // previous launcher.old.log is replaced, so at most two files are kept.
            if (f.Exists && f.Length > 1048576) {
                string old = Path.Combine(Dir, "launcher.old.log");
                if (File.Exists(old)) File.Delete(old);
                File.Move(LauncherLog, old);
            }
            File.AppendAllText(LauncherLog,
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message + "\r\n");
        } catch { }
    }

    /// <summary>One full session log per launcher action, named
    /// "&lt;game&gt;_&lt;timestamp&gt;.log", with older logs for that game
    /// pruned down to ten.</summary>
    public static string NewGameLog(string key) {
        try {
            Directory.CreateDirectory(Dir);
            // Sorted newest first. Deleting from index 9 keeps nine old logs, and the returned
            // path makes ten.
            List<FileInfo> old = new List<FileInfo>(new DirectoryInfo(Dir).GetFiles(key + "_*.log"));
            old.Sort(delegate(FileInfo a, FileInfo b) {
                return b.LastWriteTime.CompareTo(a.LastWriteTime);
            });
            for (int i = 9; i < old.Count; ++i) {
                try { old[i].Delete(); } catch { }
            }
        } catch { }
        // The name is returned even if pruning failed. It is not created here, and launches within
        // the same second get the same name.
        return Path.Combine(Dir, key + "_"
            + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".log");
    }
}

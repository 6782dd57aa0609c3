using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Starts a game's exe against its data folder, with a fresh session log.
/// Returns null on success, else a short reason message.
/// </summary>
static class GameRun {
    public static string Start(GameDef g) {
        try {
            string log = Logs.NewGameLog(g.Key);
            // Quoting keeps paths containing spaces as single arguments.
            string a = "--game_data_root=\"" + g.Data + "\""
                + " --log_file=\"" + log + "\"";
            ProcessStartInfo psi = new ProcessStartInfo(g.Exe, a);
            // Relative paths the game opens resolve against the exe's own folder.
            psi.WorkingDirectory = Path.GetDirectoryName(g.Exe);
            psi.UseShellExecute = true;
            using (Process.Start(psi)) { }
            // This is reached only if Process.Start didn't throw. A throw logs FAILED and returns
            // the message for the caller to show.
            Logs.Write("start " + g.Key + ": \"" + g.Exe + "\" " + a);
            return null;
        } catch (Exception e) {
            Logs.Write("start " + g.Key + " FAILED: " + e.Message);
            return e.Message;
        }
    }
}

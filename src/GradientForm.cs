/*
 * Provides three windows on a shared painted backdrop: a base form, a setup dialog for choosing
 * each game's data folder and roster, and an options dialog that edits per-game toml settings. The
 * setup dialog lays out rows from the top with a running y, grows its height to fit, and writes
 * the config only from its Done button. Folder picks change the shared GameDef objects right away,
 * even before Done is pressed. The options dialog builds one toml path per exe, reads its values
 * from the first file, and on Save rewrites each file that exists, one key at a time, using
 * line-matching regexes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections.Generic;

/// <summary>Form base that paints the blue-to-purple backdrop.</summary>
class GradientForm : Form {
    public GradientForm() {
        DoubleBuffered = true;
        // Layouts use absolute positions, so the window is kept at a fixed size.
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        // This is only a fallback color: OnPaintBackground fills the whole client area with the
        // gradient, and labels with Transparent BackColor show that gradient behind them.
        BackColor = Color.FromArgb(28, 24, 48);
    }

    protected override void OnPaintBackground(PaintEventArgs e) {
        Theme.FillGradient(e.Graphics, ClientRectangle,
            ControlPaint.Dark(Theme.Blue, 0.5f), ControlPaint.Dark(Theme.Purple, 0.5f), 120f);
    }
}

/// <summary>Per-game data-path pickers with verification.</summary>
class SetupForm : GradientForm {
    /// <summary>
    /// This is the caller's list, edited in place. Config.Save writes it only when Done is clicked.
    /// </summary>
    List<GameDef> games;

    /// <summary>
    /// The height starts at 300. Rows start at y = 86 and step 58, and the pros roster row below
    /// them takes 98, so one game sits at 86 and its roster at 144, above the Done button at 242.
    /// More rows grow the window so that nothing reaches Done.
    /// </summary>
    public SetupForm(List<GameDef> g) {
        games = g;
        int h = 300;
        Text = "Setup";
        // A provisional size, set again once every row has been laid out.
        ClientSize = new Size(560, h);
        Label l = new Label { Text = "Game setup", ForeColor = Theme.Ink,
            Font = new Font("Segoe UI", 15f), AutoSize = true,
            Location = new Point(24, 18), BackColor = Color.Transparent };
        Controls.Add(l);
        Label sub = new Label { Text = "Point the launcher at each game's folder (the one containing default.xex).",
            ForeColor = Theme.Muted, Font = new Font("Segoe UI", 9f), AutoSize = true,
            Location = new Point(26, 52), BackColor = Color.Transparent };
        Controls.Add(sub);
        int y = 86;
        foreach (GameDef gd in games) BuildRow(gd, ref y);
        // The roster row appears only when a game with key "pros" exists, and it sits below all
        // the game rows.
        GameDef pros = games.Find(delegate(GameDef x) { return x.Key == "pros"; });
        if (pros != null) { BuildRosterRow(pros, y); y += 98; }
        // Example with three games plus pros: the rows end at 86 + 3*58 = 260, the roster brings y
        // to 358, h = 416, and Done lands at 358.
        h = Math.Max(h, y + 58);
        ClientSize = new Size(560, h);
        RoundButton save = new RoundButton { Text = "Done", Size = new Size(120, 42),
            Location = new Point(416, h - 58) };
        // This is the only place the config is saved. Closing the window any other way leaves the
        // in-memory Data changes unsaved.
        save.Click += delegate { Config.Save(games); Close(); };
        Controls.Add(save);
    }

    void BuildRow(GameDef gd, ref int y) {
        Label lbl = new Label { Text = gd.Name, ForeColor = Theme.Ink,
            Font = new Font("Segoe UI", 11f, FontStyle.Bold), AutoSize = true,
            Location = new Point(26, y), BackColor = Color.Transparent };
        Controls.Add(lbl);
        Label status = new Label { ForeColor = gd.Installed ? Theme.Good : Theme.Bad,
            Font = new Font("Segoe UI", 10f), AutoSize = true,
            Location = new Point(300, y + 1), BackColor = Color.Transparent };
        // Shows "Not found" when not installed, "Verified" when the default.xex under Data
        // matches, and otherwise "Installed".
        status.Text = !gd.Installed ? "Not found"
            : (gd.XexMatches(gd.Data) ? "Verified" : "Installed");
        Controls.Add(status);
        RoundButton browse = new RoundButton { Text = "Locate folder...",
            Size = new Size(150, 36), Location = new Point(390, y - 4) };
        // The handler captures this row's gd and status, so a pick updates only its own row.
        browse.Click += delegate {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog()) {
                dlg.Description = "Select the " + gd.Name + " folder (contains default.xex)";
                if (dlg.ShowDialog() == DialogResult.OK) {
                    string p = dlg.SelectedPath;
                    // A folder without default.xex is rejected before any verification.
                    if (File.Exists(Path.Combine(p, "default.xex"))) {
                        bool verified = gd.XexMatches(p);
                        Logs.Write("setup " + gd.Key + ": located " + p
                            + " (default.xex " + (verified ? "verified" : "does NOT match the expected version") + ")");
                        // The default button is No (Button2), so pressing Enter keeps the old
                        // folder and leaves status and Data unchanged.
                        if (!verified && MessageBox.Show(
                                "This default.xex is not the version " + gd.Name + " was built from.\n\n"
                                + "It may be a different region or version, or the files may have been "
                                + "modified. These builds were made from the Xbox Live Arcade release "
                                + "(World) and only work with that exact default.xex.\n\n"
                                + "Use this folder anyway?", "Setup",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                            return;
                        // Installed is read again after Data is set. If it is false even though
                        // default.xex exists, the label reads "Exe missing".
                        gd.Data = p;
                        status.ForeColor = gd.Installed
                            ? (verified ? Theme.Good : Theme.Bad) : Theme.Bad;
                        status.Text = !gd.Installed ? "Exe missing"
                            : (verified ? "Verified" : "Unverified copy");
                    } else {
                        MessageBox.Show("That folder has no default.xex.\n"
                            + "Pick the folder that contains the game's default.xex.",
                            "Setup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        };
        Controls.Add(browse);
        // Advances by one row height, and the caller sees the new y through ref.
        y += 58;
    }

    /// <summary>
    /// y is passed by value, so the caller adds the row's 98 itself.
    /// </summary>
    void BuildRosterRow(GameDef pros, int y) {
        Label lbl = new Label { Text = "Pros roster", ForeColor = Theme.Ink,
            Font = new Font("Segoe UI", 11f, FontStyle.Bold), AutoSize = true,
            Location = new Point(26, y), BackColor = Color.Transparent };
        Controls.Add(lbl);

        ComboBox pick = new ComboBox {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Location = new Point(28, y + 30), Width = 340,
            Font = new Font("Segoe UI", 10f) };
        Controls.Add(pick);
        Label status = new Label { Font = new Font("Segoe UI", 9f), AutoSize = true,
            Location = new Point(28, y + 62), BackColor = Color.Transparent,
            ForeColor = Theme.Muted };
        Controls.Add(status);

        // Set while refresh rebuilds the list, so that setting SelectedIndex does not trigger the
        // change handler, which would activate the set again and call refresh again.
        bool filling = false;
        Action refresh = null;
        refresh = delegate {
            filling = true;
            pick.Items.Clear();
            // Without a Pros folder, the list is left empty and disabled.
            if (!pros.Installed) {
                pick.Enabled = false;
                status.ForeColor = Theme.Muted;
                status.Text = "Locate the Pros folder first.";
                filling = false;
                return;
            }
            try {
                List<RosterSet> sets = RosterLibrary.List(pros.Data);
                foreach (RosterSet s in sets) pick.Items.Add(s);
                RosterSet active = RosterLibrary.Active(pros.Data, sets);
                // The active set is matched by Id. If no item matches, FindIndex gives -1 and the
                // combo shows no selection.
                if (active != null) pick.SelectedIndex = sets.FindIndex(
                    delegate(RosterSet s) { return s.Id == active.Id; });
                // Disabled when the library is empty.
                pick.Enabled = sets.Count > 0;
                status.ForeColor = Theme.Good;
                status.Text = active != null ? "In use: " + active.Name
                    : "The game folder's roster isn't in the library.";
            } catch (Exception ex) {
                pick.Enabled = false;
                status.ForeColor = Theme.Bad;
                status.Text = "Rosters unavailable: " + ex.Message;
            }
            filling = false;
        };
        refresh();
        // A pick activates at once. refresh runs even when activation fails, so the list and
        // status show what is really in use.
        pick.SelectedIndexChanged += delegate {
            if (filling) return;
            RosterSet chosen = pick.SelectedItem as RosterSet;
            if (chosen == null) return;
            string err = RosterLibrary.Activate(pros.Data, chosen);
            if (err != null)
                MessageBox.Show(err, "Rosters", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            refresh();
        };

        RoundButton import = new RoundButton { Text = "Import...", Size = new Size(150, 36),
            Location = new Point(390, y + 26) };
        // Both import sources end in Finish, which handles reporting and an optional activation.
        ContextMenuStrip menu = new ContextMenuStrip();
        menu.Items.Add("Roster update package (Oct 2011)...", null,
            delegate {
                using (OpenFileDialog dlg = new OpenFileDialog()) {
                    dlg.Title = "Choose the roster update package (inside 58410B7B\\00000002\\ of the extracted download)";
                    dlg.Filter = "Xbox 360 content package (*.*)|*.*";
                    if (dlg.ShowDialog() != DialogResult.OK) return;
                    RosterSet added;
                    string err = RosterLibrary.ImportPackage(pros.Data, dlg.FileName, out added);
                    Finish(err, added, pros, refresh);
                }
            });
        menu.Items.Add("Roster folder (PLAYER_DATA.CHK + SEASON_PLAYER_DATA.CHK)...", null,
            delegate {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog()) {
                    dlg.Description = "Select a folder containing PLAYER_DATA.CHK and SEASON_PLAYER_DATA.CHK";
                    if (dlg.ShowDialog() != DialogResult.OK) return;
                    // The name comes from the last path segment. The trailing backslash is trimmed
                    // first so GetFileName does not return an empty string.
                    string name = Path.GetFileName(dlg.SelectedPath.TrimEnd('\\'));
                    RosterSet added;
                    string err = RosterLibrary.ImportFolder(pros.Data, dlg.SelectedPath, name, out added);
                    Finish(err, added, pros, refresh);
                }
            });
        import.Click += delegate {
            // Every library call takes pros.Data, so importing waits until that folder is located.
            if (!pros.Installed) {
                MessageBox.Show("Locate the CYVERA Bobblehead Pros folder first.", "Rosters");
                return;
            }
            // Opens the menu just below the button's left edge.
            menu.Show(import, new Point(0, import.Height));
        };
        Controls.Add(import);
    }

    /// <summary>
    /// On error it only warns and skips refresh. On success it offers to activate the new set and
    /// then refreshes so the set appears in the list.
    /// </summary>
    static void Finish(string err, RosterSet added, GameDef pros, Action refresh) {
        if (err != null) {
            MessageBox.Show(err, "Rosters", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        if (MessageBox.Show("Added \"" + added.Name + "\".\nUse it now?", "Rosters",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
            string aerr = RosterLibrary.Activate(pros.Data, added);
            if (aerr != null)
                MessageBox.Show(aerr, "Rosters", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        refresh();
    }
}

/// <summary>Video and control options, applied to every *.toml beside the exes.</summary>
class OptionsForm : GradientForm {
    /// <summary>
    /// One path per game with a non-empty Exe. These files need not exist.
    /// </summary>
    readonly string[] Tomls;
    CheckBox cbFull, cbVsync, cbMnk;
    /// <summary>
    /// Matches the combo items by index, because Apply reads ResVals[SelectedIndex], so both lists
    /// must keep the same order and length.
    /// </summary>
    static readonly string[] ResVals = { "720p", "1080p", "1440p", "4k" };
    ComboBox cbRes;

    CheckBox Make(string text, int y) {
        CheckBox cb = new CheckBox { Text = text, ForeColor = Theme.Ink,
            Font = new Font("Segoe UI", 11f), AutoSize = true,
            Location = new Point(28, y), BackColor = Color.Transparent };
        Controls.Add(cb);
        return cb;
    }

    public OptionsForm(List<GameDef> games) {
        // One config per game, each named by its exe. Applying writes
        // every copy that exists.
        List<string> paths = new List<string>();
        foreach (GameDef g in games) {
            if (string.IsNullOrEmpty(g.Exe)) continue;
            // A game whose exe path makes ChangeExtension throw is left out.
            try { paths.Add(Path.ChangeExtension(g.Exe, ".toml")); } catch { }
        }
        Tomls = paths.ToArray();
        Text = "Options";
        ClientSize = new Size(440, 332);
        Label head = new Label { Text = "Options", ForeColor = Theme.Ink,
            Font = new Font("Segoe UI", 15f), AutoSize = true,
            Location = new Point(26, 18), BackColor = Color.Transparent };
        Controls.Add(head);

        cbVsync = Make("V-Sync", 62);
        cbMnk = Make("Keyboard controls (play without a gamepad)", 98);
        cbFull = Make("Fullscreen", 134);
        Label lr = new Label { Text = "Resolution", ForeColor = Theme.Ink,
            Font = new Font("Segoe UI", 11f), AutoSize = true,
            Location = new Point(28, 176), BackColor = Color.Transparent };
        Controls.Add(lr);
        cbRes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList,
            Location = new Point(230, 172), Width = 180,
            Font = new Font("Segoe UI", 11f) };
        cbRes.Items.AddRange(new object[] { "720p", "1080p", "1440p (downsampled)", "4K (downsampled)" });
        Controls.Add(cbRes);

        // Must run after the checkboxes and combo exist, since it sets them.
        LoadCurrent();

        RoundButton save = new RoundButton { Text = "Save", Size = new Size(120, 42),
            Location = new Point(230, 254) };
        save.Click += delegate { Apply(); Close(); };
        Controls.Add(save);
        RoundButton cancel = new RoundButton { Text = "Cancel", Size = new Size(120, 42),
            Location = new Point(90, 254) };
        cancel.Click += delegate { Close(); };
        Controls.Add(cancel);
    }

    static bool ReadBool(string t, string key, bool def) {
        // Matches only lowercase true or false at the start of a line. For example, "vsync = 0"
        // yields def.
        Match m = Regex.Match(t, "(?m)^\\s*" + Regex.Escape(key) + "\\s*=\\s*(true|false)");
        return m.Success ? m.Groups[1].Value == "true" : def;
    }

    void LoadCurrent() {
        // Defaults: 1080p and all three boxes checked. These stay when no file exists or reading
        // it fails.
        cbRes.SelectedIndex = 1;
        cbFull.Checked = true;
        cbVsync.Checked = true;
        cbMnk.Checked = true;
        try {
            // Read the first game's config; the others should match it.
            if (Tomls.Length > 0 && File.Exists(Tomls[0])) {
                string text = File.ReadAllText(Tomls[0]);
                Match m = Regex.Match(text, "(?m)^\\s*resolution\\s*=\\s*\"?([0-9a-zA-Z]+)\"?");
                if (m.Success) {
                    // The value is lowercased before lookup, so "4K" finds "4k" at index 3. An
                    // unknown value keeps 1080p.
                    int i = Array.IndexOf(ResVals, m.Groups[1].Value.ToLower());
                    if (i >= 0) cbRes.SelectedIndex = i;
                }
                cbFull.Checked = ReadBool(text, "fullscreen", true);
                cbVsync.Checked = ReadBool(text, "vsync", true);
                cbMnk.Checked = ReadBool(text, "mnk_mode", true);
            }
        } catch { }
    }

    void Apply() {
        // LoadCurrent always sets an index, and DropDownList lets no one clear it, so the lookup
        // stays in range.
        string res = ResVals[cbRes.SelectedIndex];
        foreach (string t in Tomls) {
            try {
                // Missing files are skipped, never created.
                if (!File.Exists(t)) continue;
                string text = File.ReadAllText(t);
                text = SetKey(text, "resolution", "\"" + res + "\"");
                text = SetKey(text, "fullscreen", cbFull.Checked ? "true" : "false");
                text = SetKey(text, "vsync", cbVsync.Checked ? "true" : "false");
                text = SetKey(text, "mnk_mode", cbMnk.Checked ? "true" : "false");
                File.WriteAllText(t, text);
            } catch (Exception ex) {
                // Each failure is reported on its own, and the remaining files are still written.
                MessageBox.Show("Could not write " + t + "\n" + ex.Message, "Options");
            }
        }
    }

    static string SetKey(string text, string key, string val) {
        // Replaces only the first line that defines key with "key = val", dropping its indentation
        // and anything after the equals sign. For example, "  vsync = true" becomes "vsync =
        // false".
        Regex rx = new Regex("(?m)^\\s*" + Regex.Escape(key) + "\\s*=.*$");
        if (rx.IsMatch(text))
            return rx.Replace(text, key + " = " + val, 1);
        // When the key is absent, it is appended on a new CRLF line after trailing whitespace is
        // trimmed.
        return text.TrimEnd() + "\r\n" + key + " = " + val + "\r\n";
    }
}

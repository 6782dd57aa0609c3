using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

static class Program {
    [STAThread]
    static void Main() {
        Application.EnableVisualStyles();
        Application.Run(new MainForm(Config.Load()));
    }
}

/// <summary>The main window: a tile per game, and the Setup and Options buttons.</summary>
class MainForm : GradientForm {
    public MainForm(List<GameDef> games) {
        Text = "Launcher";
        // Tiles are 300x400, 24 px apart; the window is at least wide enough for both buttons.
        ClientSize = new Size(Math.Max(24 + games.Count * 324, 324), 552);
        Controls.Add(new Label { Text = "Your games", ForeColor = Theme.Ink,
            Font = new Font("Segoe UI", 15f), AutoSize = true,
            Location = new Point(24, 18), BackColor = Color.Transparent });
        Action setup = delegate {
            using (SetupForm f = new SetupForm(games)) f.ShowDialog(this);
            // A newly located game now shows as ready.
            Invalidate(true);
        };
        for (int i = 0; i < games.Count; ++i)
            Controls.Add(new Card(games[i]) { OnSetup = setup, Size = new Size(300, 400),
                Location = new Point(24 + i * 324, 64) });
        RoundButton setupButton = new RoundButton { Text = "Setup", Size = new Size(120, 42),
            Location = new Point(ClientSize.Width - 288, 488) };
        setupButton.Click += delegate { setup(); };
        Controls.Add(setupButton);
        RoundButton options = new RoundButton { Text = "Options", Size = new Size(120, 42),
            Location = new Point(ClientSize.Width - 144, 488) };
        options.Click += delegate {
            using (OptionsForm f = new OptionsForm(games)) f.ShowDialog(this);
        };
        Controls.Add(options);
    }
}

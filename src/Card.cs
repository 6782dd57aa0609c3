/*
 * Draws a rounded, clickable tile for one game and sends each click either to a launch or to the
 * setup callback. The constructor loads the art once and wires hover and click. OnResize reshapes
 * the control to rounded corners. OnPaint stacks five layers in order: a gradient body, the art
 * cropped by Cover and tinted with a color matrix, a bottom scrim, a gradient border, and the
 * shadowed name. When the game is not installed it adds a warning line. Installed is read again at
 * every paint and click, and hover changes only through mouse enter and leave, each of which
 * repaints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

/// <summary>
/// One game tile: cover art, game name, and a "not installed" badge.
/// Clicking a ready tile launches the game; clicking an unready one
/// jumps straight to setup.
/// </summary>
class Card : Panel {
    /// <summary>
    /// Installed is read from this object at paint and click time, so a tile follows setup changes
    /// once it repaints.
    /// </summary>
    GameDef g;
    /// <summary>
    /// Loaded once. When it is null, the art layer is skipped and only the gradient body shows.
    /// </summary>
    Image img;
    /// <summary>
    /// True between MouseEnter and MouseLeave. It brightens the art and border and thickens the
    /// border pen from 2 to 3.
    /// </summary>
    bool hover;
    /// <summary>
    /// Invoked when an uninstalled tile is clicked. With no handler attached, such a click does
    /// nothing.
    /// </summary>
    public Action OnSetup;

    public Card(GameDef game) {
        g = game;
        img = g.LoadArt();
        // Every hover change repaints all layers, so double buffering avoids visible flicker.
        DoubleBuffered = true;
        Cursor = Cursors.Hand;
        MouseEnter += delegate { hover = true; Invalidate(); };
        MouseLeave += delegate { hover = false; Invalidate(); };
        Click += delegate { Activate(); };
    }

    void Activate() {
        if (!g.Installed) {
            if (OnSetup != null) OnSetup();
            return;
        }
        // A null result means the launch went through; any other value is the reason shown to the
        // user.
        string err = GameRun.Start(g);
        if (err != null)
            MessageBox.Show("Failed to launch:\n" + err, "Launcher",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    protected override void OnResize(EventArgs e) {
        base.OnResize(e);
        // Rebuilt on every resize because the radius-24 shape depends on Width and Height, and the
        // region also limits where the tile takes clicks.
        using (GraphicsPath p = Theme.Rounded(new Rectangle(0, 0, Width, Height), 24))
            Region = new Region(p);
    }

    // Center-crop rect that fills `box` while preserving the source aspect.
    static Rectangle Cover(Size src, Size box) {
        // Example: art 1600x900 (sa about 1.78) in a 300x400 box (ba 0.75). Since sa > ba, h = 400
        // and w = 711, so x = (300 - 711) / 2 = -205 and the overflow is cut evenly from both
        // sides.
        float sa = (float)src.Width / src.Height;
        float ba = (float)box.Width / box.Height;
        int w, h;
        if (sa > ba) { h = box.Height; w = (int)(h * sa); }
        else { w = box.Width; h = (int)(w / sa); }
        return new Rectangle((box.Width - w) / 2, (box.Height - h) / 2, w, h);
    }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics gr = e.Graphics;
        gr.SmoothingMode = SmoothingMode.AntiAlias;
        gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
        gr.PixelOffsetMode = PixelOffsetMode.HighQuality;

        // Read once so that every layer of one paint agrees on the state.
        bool ready = g.Installed;

        // Card body.
        Color a = ready ? ControlPaint.Dark(Theme.Blue, 0.4f) : Color.FromArgb(42, 44, 50);
        Color b = ready ? ControlPaint.Dark(Theme.Purple, 0.4f) : Color.FromArgb(28, 29, 34);
        Theme.FillGradient(gr, new Rectangle(0, 0, Width, Height), a, b, 115f);

        // Cover art: center-cropped to fill, clipped to shape.
        if (img != null) {
            ColorMatrix cm;
            if (ready) {
                cm = new ColorMatrix();           // identity
                // Matrix33 scales alpha, so the art is drawn at 75% opacity, or 95% when hovered,
                // over the gradient body.
                cm.Matrix33 = hover ? 0.95f : 0.75f;
            } else {
                // Grayscale: each color channel becomes 0.3R + 0.59G + 0.11B, and alpha is cut to
                // 0.3, dimming the art of uninstalled games.
                cm = new ColorMatrix(new float[][] {
                    new float[] {0.3f, 0.3f, 0.3f, 0, 0},
                    new float[] {0.59f, 0.59f, 0.59f, 0, 0},
                    new float[] {0.11f, 0.11f, 0.11f, 0, 0},
                    new float[] {0, 0, 0, 0.3f, 0},
                    new float[] {0, 0, 0, 0, 1}});
            }
            ImageAttributes ia = new ImageAttributes();
            ia.SetColorMatrix(cm);
            Rectangle r = Cover(img.Size, new Size(Width, Height));
            // The clip is restored after the art so that the scrim, border and text are not bound
            // by the art path.
            Region save = gr.Clip;
            using (GraphicsPath path = Theme.Rounded(
                    new Rectangle(0, 0, Width, Height), 24))
            gr.SetClip(path, CombineMode.Intersect);
            gr.DrawImage(img, r, 0, 0, img.Width, img.Height,
                GraphicsUnit.Pixel, ia);
            gr.Clip = save;
            save.Dispose();
            ia.Dispose();
        }

        // Scrim behind the bottom label.
        LinearGradientBrush scrim = new LinearGradientBrush(
            new Rectangle(0, Height - 104, Width, 104),
            Color.FromArgb(0, 0, 0, 0), Color.FromArgb(215, 8, 6, 22), 90f);
        // The 104-px band fades downward from transparent to near-opaque dark, so the name stays
        // readable over any art.
        try { gr.FillRectangle(scrim, new Rectangle(0, Height - 104, Width, 104)); }
        finally { scrim.Dispose(); }

        // Border.
        using (GraphicsPath p = Theme.Rounded(
                new Rectangle(1, 1, Width - 3, Height - 3), 23)) {
            // The border path is inset by 1 and shrunk by 3 with radius 23, so the pen stays
            // inside the rounded region.
            Color c1, c2;
            if (ready) {
                c1 = hover ? ControlPaint.Light(Theme.Blue, 0.35f) : Theme.Blue;
                c2 = hover ? ControlPaint.Light(Theme.Purple, 0.35f) : Theme.Purple;
            } else {
                c1 = Color.FromArgb(96, 100, 110);
                c2 = Color.FromArgb(72, 76, 86);
            }
            using (LinearGradientBrush border = new LinearGradientBrush(
                    new Rectangle(0, 0, Width, Height), c1, c2, 45f))
            using (Pen pen = new Pen(border, hover ? 3f : 2f))
                gr.DrawPath(pen, p);
        }

        // Bottom label: drop shadow under, white text on top.
        using (Font f = new Font("Segoe UI", 15f, FontStyle.Bold))
        using (SolidBrush hi = new SolidBrush(Color.White))
        using (SolidBrush sh = new SolidBrush(Color.FromArgb(205, 0, 0, 0)))
        using (StringFormat center = new StringFormat()) {
            center.Alignment = StringAlignment.Center;
            center.LineAlignment = StringAlignment.Far;
            // The box ends 10 px above the bottom edge, and Far line alignment sets the name on
            // that bottom edge.
            RectangleF box = new RectangleF(10, Height - 62, Width - 20, 52);
            // The shadow is drawn first, shifted 1 px right and down, so the white text covers all
            // of it except an offset edge.
            gr.DrawString(g.Name, f, sh, new RectangleF(box.X + 1, box.Y + 1, box.Width, box.Height), center);
            gr.DrawString(g.Name, f, hi, box, center);
        }

        if (!ready) {
            using (Font f = new Font("Segoe UI", 11f, FontStyle.Bold))
            using (SolidBrush bad = new SolidBrush(Theme.Bad))
            using (StringFormat center = new StringFormat()) {
                center.Alignment = StringAlignment.Center;
                // Centered across the tile, in a 24-px band straddling the vertical middle.
                gr.DrawString("Not installed - click to set up", f, bad,
                    new RectangleF(10, Height / 2 - 12, Width - 20, 24), center);
            }
        }
    }
}

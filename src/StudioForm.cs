using System;
using System.Drawing;
using System.Windows.Forms;

// Our base form: carries the studio background and foreground colours, paints
// without flicker, redraws on resize, and runs the language pass once the
// controls exist.
internal class StudioForm : Form {
    internal StudioForm() {
        BackColor = StudioTheme.Panel;
        ForeColor = Color.FromArgb(232, 234, 239);
        // Flicker-free painting.
        SetStyle(ControlStyles.ResizeRedraw
               | ControlStyles.AllPaintingInWmPaint
               | ControlStyles.OptimizedDoubleBuffer, true);
    }

    protected override void OnLoad(EventArgs e) {
        L.Apply(this);               // after InitializeComponent: now all text is live
        // Runs before base.OnLoad, so handlers subscribed to Load already see the applied text.
        base.OnLoad(e);
    }

    /// <summary>
    /// Fills only the clip rectangle; ResizeRedraw invalidates the whole client area on resize, so
    /// nothing stale is left.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e) {
        using (var b = new SolidBrush(BackColor))
            e.Graphics.FillRectangle(b, e.ClipRectangle);
    }
}

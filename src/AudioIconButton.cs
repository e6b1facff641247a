/*
 * Draws a 28×28 flat button whose face is a line icon painted by hand in OnPaint. The icon is a
 * circular-arrow reset glyph when ResetIcon is set. Otherwise it is a speaker outline with an X
 * when Muted is set, or with two sound-wave arcs when it is not. ResetIcon and Muted are plain
 * fields, so callers must call Invalidate after changing them for the icon to update.
 */
using System.Drawing;
using System.Windows.Forms;

internal sealed class AudioIconButton : Button
{
    internal bool ResetIcon;
    internal bool Muted;

    internal AudioIconButton()
    {
        Size = new Size(28, 28);
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderSize = 0;
        Cursor = Cursors.Hand;
        // UserPaint + AllPaintingInWmPaint: imleç hover'ında arka plan silinmez → titreme biter.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // UserPaint with AllPaintingInWmPaint skips the usual background erase, so the face is
        // cleared here first; without it, old strokes would stay visible.
        e.Graphics.Clear(BackColor);
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        var color = Muted ? StudioTheme.Muted : Color.Gainsboro;
        using (var pen = new Pen(color, 1.8f))
        {
            // Integer division gives the centre; at the default 28×28 size, cx = cy = 14, and
            // every offset below stays within about 9 pixels of it.
            var cx = Width / 2;
            var cy = Height / 2;
            if (ResetIcon)
            {
                // The arc starts at 215° and sweeps 290°, leaving a gap at the upper left where
                // the L-shaped arrowhead ending at (cx-1, cy-1) is drawn.
                e.Graphics.DrawArc(pen, cx - 7, cy - 7, 14, 14, 215, 290);
                e.Graphics.DrawLines(pen, new[] {new Point(cx - 8, cy - 8), new Point(cx - 8, cy - 1), new Point(cx - 1, cy - 1)});
            }
            else
            {
                e.Graphics.DrawPolygon(
                    pen,
                    new[] {new Point(cx - 8, cy - 3), new Point(cx - 5, cy - 3), new Point(cx - 1, cy - 7), new Point(cx - 1, cy + 7),
                        new Point(cx - 5, cy + 3), new Point(cx - 8, cy + 3)
                    }
                );
                if (Muted)
                {
                    e.Graphics.DrawLine(pen, cx + 3, cy - 4, cx + 9, cy + 4);
                    e.Graphics.DrawLine(pen, cx + 3, cy + 4, cx + 9, cy - 4);
                }
                else
                {
                    // Both arcs are centred at (cx+1, cy), with radii 5 and 8, and span -60° to
                    // +60°, so they open to the right of the speaker.
                    e.Graphics.DrawArc(pen, cx - 4, cy - 5, 10, 10, -60, 120);
                    e.Graphics.DrawArc(pen, cx - 7, cy - 8, 16, 16, -60, 120);
                }
            }
        }
        if (Focused)
        {
            ControlPaint.DrawFocusRectangle(e.Graphics, new Rectangle(1, 1, Width - 2, Height - 2));
        }
    }
}

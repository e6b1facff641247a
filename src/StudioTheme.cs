/*
 * Supplies a dark WinForms look. StudioTheme holds the shared palette and helpers that style
 * forms, build flat buttons and load the embedded logo and icon. The Studio controls paint
 * themselves with that palette instead of the system look. Each control turns on user painting and
 * redraws its whole surface in OnPaint, so any state that changes the picture needs an Invalidate.
 * VolumeFader shows a linear gain from 0 to 2 on a decibel scale from -60 dB to about +6 dB. It
 * turns mouse positions and keys back into gain and raises GainChanged whenever the stored value
 * moves.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

internal static class StudioTheme
{
    /// <summary>
    /// Shared palette; the controls below read these fields instead of system colours, so changing
    /// one restyles every control that uses it.
    /// </summary>
    internal static readonly Color Background = Color.FromArgb(30, 31, 34);
    internal static readonly Color Panel = Color.FromArgb(39, 40, 44);
    internal static readonly Color Input = Color.FromArgb(51, 53, 58);
    internal static readonly Color Muted = Color.FromArgb(160, 166, 178);
    internal static readonly Color Accent = Color.FromArgb(70, 143, 240);

    /// <summary>
    /// Sets colours, font, centring on the owner and the embedded icon; the form's own controls are
    /// not touched here.
    /// </summary>
    internal static void Apply(Form f)
    {
        f.BackColor = Panel;
        f.ForeColor = Color.FromArgb(232, 234, 239);
        f.Font = new Font("Segoe UI", 9f);
        f.StartPosition = FormStartPosition.CenterParent;
        f.Icon = AppIcon();
        f.ShowIcon = true;
    }

    internal static Button Button(string text, Action action)
    {
        // Fixed 120 by 32 size with AutoSize off, so the button does not grow with its text; the
        // flat style plus zero border size removes the system outline.
        Button b = new Button { Text = text, AutoSize = false, Width = 120, Height = 32, FlatStyle = FlatStyle.Flat, BackColor = Input, ForeColor = Color.White, Cursor = Cursors.Hand, Margin = new Padding(4) };
        b.FlatAppearance.BorderSize = 0;
        // The click handler calls the action with no arguments, so the caller captures any state
        // it needs in the action itself.
        b.Click += delegate { action(); };
        return b;
    }

    internal static Image Logo()
    {
        using (Stream stream = typeof(StudioTheme).Assembly.GetManifestResourceStream("CamPort.Logo"))
        using (Bitmap resource = stream == null ? null : new Bitmap(stream))
        {
            // GDI+ needs a Bitmap's stream for its whole life, so the copy, which needs none, is
            // returned before both close. Returns null when the resource is absent.
            return resource == null ? null : new Bitmap(resource); // the caller owns and must dispose it
        }
    }

    internal static Icon AppIcon()
    {
        using (Stream stream = typeof(StudioTheme).Assembly.GetManifestResourceStream("CamPort.Icon"))
        using (Icon resource = stream == null ? null : new Icon(stream))
        {
            // The icon is cloned before the stream and loaded icon are disposed, so the result is
            // independent of both. When the resource is missing, a clone of the system application
            // icon is returned instead, so the caller always gets an icon it may dispose.
            return resource == null ? (Icon)SystemIcons.Application.Clone() : (Icon)resource.Clone();
        }
    }
}

internal sealed class StudioComboBox : ComboBox
{
    internal StudioComboBox()
    {
        // DropDownList with OwnerDrawFixed is the combination where OnDrawItem paints each list
        // row; UserPaint then hands the closed box to OnPaint.
        DropDownStyle = ComboBoxStyle.DropDownList;
        DrawMode = DrawMode.OwnerDrawFixed;
        FlatStyle = FlatStyle.Flat;
        ItemHeight = 24;
        BackColor = StudioTheme.Input;
        ForeColor = Color.White;
        SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(Enabled ? StudioTheme.Input : StudioTheme.Panel);
        // The text rectangle stops 34 pixels short of the right edge, leaving room for the chevron
        // drawn around Width - 17.
        TextRenderer.DrawText(e.Graphics, L.T(GetItemText(SelectedItem)), Font, new Rectangle(8, 0, Math.Max(0, Width - 34), Height), Enabled ? ForeColor : StudioTheme.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        using (Pen pen = new Pen(StudioTheme.Muted, 1.2f))
        {
            int x = Width - 17, y = Height / 2;
            // Chevron points up while the list is open and down while it is closed, so it depends
            // on DroppedDown.
            e.Graphics.DrawLines(pen, DroppedDown ? new[] { new Point(x - 5, y + 2), new Point(x, y - 3), new Point(x + 5, y + 2) } : new[] { new Point(x - 5, y - 2), new Point(x, y + 3), new Point(x + 5, y - 2) });
        }
        if (Focused && !DroppedDown) ControlPaint.DrawFocusRectangle(e.Graphics, new Rectangle(2, 2, Width - 4, Height - 4), ForeColor, BackColor);
    }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
        // A negative index means there is no item to draw, so the row is left untouched.
        if (e.Index < 0) return;
        using (SolidBrush brush = new SolidBrush((e.State & DrawItemState.Selected) != 0 ? Color.FromArgb(42, 130, 211) : StudioTheme.Input))
            e.Graphics.FillRectangle(brush, e.Bounds);
        TextRenderer.DrawText(e.Graphics, L.T(GetItemText(Items[e.Index])), Font, new Rectangle(e.Bounds.X + 7, e.Bounds.Y, e.Bounds.Width - 12, e.Bounds.Height), ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
    }
    /// <summary>
    /// OnPaint reads SelectedItem, DroppedDown and Focused, so each change of those forces a
    /// repaint; without these the closed box could show a stale item, arrow or focus rectangle.
    /// </summary>
    protected override void OnSelectedIndexChanged(EventArgs e) { base.OnSelectedIndexChanged(e); Invalidate(); }
    protected override void OnDropDown(EventArgs e) { base.OnDropDown(e); Invalidate(); }
    protected override void OnDropDownClosed(EventArgs e) { base.OnDropDownClosed(e); Invalidate(); }
    protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
    protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }
}

internal sealed class StudioCheckBox : CheckBox
{
    internal StudioCheckBox()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        Height = 28;
        Cursor = Cursors.Hand;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(BackColor);
        // Box side scales with screen DPI but never drops below 12: 14 pixels at 96 DPI, 21 at 144
        // DPI.
        int size = Math.Max(12, (int)(14 * e.Graphics.DpiX / 96f));
        Rectangle box = new Rectangle(2, (Height - size) / 2, size, size);
        using (SolidBrush fill = new SolidBrush(Checked ? Color.FromArgb(230, 230, 230) : Color.FromArgb(31, 31, 31))) e.Graphics.FillRectangle(fill, box);
        using (Pen pen = new Pen(Enabled ? Color.Silver : StudioTheme.Muted)) e.Graphics.DrawRectangle(pen, box);
        if (Checked)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(Color.FromArgb(55, 55, 55), 2f))
                e.Graphics.DrawLines(pen, new[] { new Point(box.Left + 3, box.Top + size / 2), new Point(box.Left + size / 2 - 1, box.Bottom - 3), new Point(box.Right - 2, box.Top + 3) });
        }
        TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(box.Right + 7, 0, Math.Max(0, Width - box.Right - 7), Height), Enabled ? ForeColor : StudioTheme.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        if (Focused) ControlPaint.DrawFocusRectangle(e.Graphics, ClientRectangle);
    }
}

internal sealed class StudioTextBox : UserControl
{
    /// <summary>
    /// The borderless inner TextBox fills the padded area, so the UserControl's matching background
    /// acts as the visible frame.
    /// </summary>
    private readonly TextBox edit = new TextBox { BorderStyle = BorderStyle.None, Dock = DockStyle.Fill, BackColor = Color.FromArgb(31, 31, 31), ForeColor = Color.White };

    internal StudioTextBox()
    {
        BackColor = edit.BackColor;
        Padding = new Padding(8, 6, 8, 5);
        Height = 30;
        Controls.Add(edit);
        // Re-raises the inner box's TextChanged as this control's own event, so listeners can
        // attach to the wrapper instead of the inner box.
        edit.TextChanged += delegate { OnTextChanged(EventArgs.Empty); };
    }

    public override string Text
    {
        get { return edit.Text; }
        set { edit.Text = value; }
    }

    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);
        if (edit != null)
        {
            edit.Font = Font;
            // Height follows the new font's line height plus room for the vertical padding, so the
            // text stays centred after a font change.
            Height = edit.PreferredHeight + 12;
        }
    }
}

internal sealed class StudioNumber : UserControl
{
    private readonly NumericUpDown edit = new NumericUpDown { BorderStyle = BorderStyle.None, BackColor = Color.FromArgb(31, 31, 31), ForeColor = Color.White };
    private readonly Panel arrows = new Panel { Dock = DockStyle.Right, Width = 20 };

    internal decimal Value
    {
        get { return edit.Value; }
        // NumericUpDown rejects values outside Minimum and Maximum with an exception, so values
        // set here must already be in range.
        set { edit.Value = value; }
    }

    internal StudioNumber(decimal value, decimal min, decimal max, int decimals)
    {
        BackColor = edit.BackColor;
        Height = 30;
        Padding = new Padding(8, 5, 0, 4);
        // Minimum and Maximum are set before Value, and the initial value is clamped, so a
        // starting value outside the range ends up at the nearer bound instead of failing.
        edit.Minimum = min;
        edit.Maximum = max;
        edit.DecimalPlaces = decimals;
        // Any decimal setting steps by 0.05, for example 0.00, 0.05, 0.10; whole-number editors
        // step by 1.
        edit.Increment = decimals > 0 ? 0.05M : 1M;
        edit.Value = Math.Max(min, Math.Min(max, value));
        edit.Dock = DockStyle.Fill;
        Controls.Add(edit);
        Controls.Add(arrows);
        // Hides the NumericUpDown's built-in spinner, the first child control; the arrows panel
        // replaces it.
        edit.Controls[0].Visible = false;
        arrows.Cursor = Cursors.Hand;
        arrows.Paint += delegate(object s, PaintEventArgs e)
        {
            using (Pen pen = new Pen(Color.Silver))
            {
                int x = arrows.Width / 2, y = arrows.Height / 4;
                e.Graphics.DrawLines(pen, new[] { new Point(x - 4, y + 2), new Point(x, y - 2), new Point(x + 4, y + 2) });
                y = arrows.Height * 3 / 4;
                e.Graphics.DrawLines(pen, new[] { new Point(x - 4, y - 2), new Point(x, y + 2), new Point(x + 4, y - 2) });
            }
        };
        arrows.MouseDown += delegate(object s, MouseEventArgs e)
        {
            edit.Focus();
            // The upper half of the panel steps up and the lower half steps down; focus moves to
            // the editor first so typing goes there afterwards.
            if (e.Y < arrows.Height / 2) edit.UpButton(); else edit.DownButton();
        };
    }
}

internal sealed class VolumeFader : Control
{
    /// <summary>
    /// Equals 20·log10(2), the decibel value of the largest allowed gain 2, so the scale ends
    /// exactly at the top of the gain range.
    /// </summary>
    private const double MaxDb = 6.020599913;
    private float gain = 1f;

    internal event EventHandler GainChanged;

    internal VolumeFader()
    {
        Height = 40;
        TabStop = true;
        Cursor = Cursors.Hand;
        AccessibleName = "Ses düzeyi";
        AccessibleRole = AccessibleRole.Slider;
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }

    internal float Gain
    {
        get { return gain; }
        set
        {
            // Gain is kept between 0 and 2. Changes smaller than 1e-6 are ignored, so repeated
            // mouse moves over one pixel raise no extra events.
            float clamped = Math.Max(0f, Math.Min(2f, value));
            if (Math.Abs(clamped - gain) < 1e-06) return;
            gain = clamped;
            AccessibleDescription = DbText;
            Invalidate();
            if (GainChanged != null) GainChanged(this, EventArgs.Empty);
        }
    }

    internal string DbText
    {
        // Converts linear gain to decibels: 0.5 shows "-6.0 dB" and 2 shows "6.0 dB"; zero has no
        // logarithm and is shown as minus infinity.
        get { return gain <= 0f ? "−∞ dB" : (20.0 * Math.Log10(gain)).ToString("0.0") + " dB"; }
    }

    private int Position(double db)
    {
        // Maps -60 dB to x = 9 and MaxDb to Width - 9; lower values are clamped to -60. For Width
        // 418, 0 dB gives 9 + (int)(60 / 66.02 × 400) = 9 + 363 = 372.
        return 9 + (int)(((Math.Max(-60.0, db) + 60.0) / (MaxDb + 60.0)) * Math.Max(1, Width - 18));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(BackColor);
        int y = Height - 12;
        using (Font tiny = new Font("Segoe UI", 6.5f))
        {
            // Labels at every 10 dB on narrow faders and every 5 dB from 430 pixels up, so the
            // 26-pixel-wide labels do not crowd each other.
            int step = Width < 430 ? 10 : 5;
            for (int db = -60; db <= 0; db += step)
            {
                int x = Position(db);
                TextRenderer.DrawText(e.Graphics, db.ToString(), tiny, new Rectangle(x - 13, 0, 26, 14), StudioTheme.Muted, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPadding);
            }
        }
        // Zero gain is drawn at the -60 dB end because its logarithm is undefined.
        int thumb = Position(gain == 0f ? -60.0 : 20.0 * Math.Log10(gain));
        using (Pen track = new Pen(Color.FromArgb(66, 68, 73), 4f)) e.Graphics.DrawLine(track, 9, y, Width - 9, y);
        using (Pen fill = new Pen(Color.FromArgb(52, 119, 208), 4f)) e.Graphics.DrawLine(fill, 9, y, thumb, y);
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using (SolidBrush brush = new SolidBrush(Color.FromArgb(63, 137, 234))) e.Graphics.FillRectangle(brush, thumb - 8, y - 5, 16, 10);
        using (Pen pen = new Pen(Color.FromArgb(111, 171, 245))) e.Graphics.DrawRectangle(pen, thumb - 8, y - 5, 16, 10);
        if (Focused) ControlPaint.DrawFocusRectangle(e.Graphics, new Rectangle(1, 17, Width - 2, Height - 18));
    }

    private void SetFromMouse(int x)
    {
        double fraction = Math.Max(0.0, Math.Min(1.0, (x - 9.0) / Math.Max(1, Width - 18)));
        // The reverse of Position: the far left maps exactly to gain 0 (silence), not to the -60
        // dB value of 0.001; the far right gives 10^(6.02/20) = 2.
        Gain = fraction == 0.0 ? 0f : (float)Math.Pow(10.0, ((-60.0 + fraction * (MaxDb + 60.0)) / 20.0));
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button != MouseButtons.Left) return;
        Focus();
        // Capture keeps mouse moves coming after the pointer leaves the control, so dragging past
        // either end pins the gain at 0 or 2.
        Capture = true;
        SetFromMouse(e.X);
    }
    protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); if (Capture) SetFromMouse(e.X); }
    protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); Capture = false; }
    protected override bool IsInputKey(Keys key)
    {
        // Arrow keys would otherwise move focus to the next control instead of reaching OnKeyDown.
        return key == Keys.Left || key == Keys.Right || key == Keys.Up || key == Keys.Down || base.IsInputKey(key);
    }
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        double db = gain == 0f ? -60.0 : 20.0 * Math.Log10(gain);
        if (e.KeyCode == Keys.Home) Gain = 0f;
        else if (e.KeyCode == Keys.End) Gain = 2f;
        else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Down) Gain = db <= -59.0 ? 0f : (float)Math.Pow(10.0, (db - 1.0) / 20.0);
        else if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Up) Gain = (float)Math.Pow(10.0, (db + 1.0) / 20.0);
        else return;
        // Only keys the fader used reach here; others return above and keep their default
        // handling.
        e.Handled = true;
        e.SuppressKeyPress = true;
    }
}

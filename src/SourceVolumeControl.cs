/*
 * Builds one source's card: a name label and dB readout on top, with a fader, mute button and
 * reset button below. The constructor seeds the controls from the Source. Each fader change or
 * mute click then writes back into that Source, refreshes the readout or icon, and calls the
 * changed callback. Reset only sets Fader.Gain to 1 and writes nothing to the Source itself. Each
 * time a tooltip pops up, the tooltip texts are set again through L.T.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

// Tek karttan dB kaynak denetimi: ses düzeyi, sustur, 0 dB sıfırla ve canlı okuma.
internal sealed class SourceVolumeControl : UserControl
{
    internal readonly VolumeFader Fader = new() {Dock = DockStyle.Fill};
    internal readonly AudioIconButton MuteButton = new() {AccessibleName = "Sesi kapat / aç"};
    internal readonly AudioIconButton ResetButton = new() {ResetIcon = true, AccessibleName = "Ses düzeyini sıfırla (0 dB / %100)"};
    private readonly Label readout = new() {Dock = DockStyle.Right, Width = 85, TextAlign = ContentAlignment.MiddleRight};
    private readonly ToolTip tips = new();

    internal SourceVolumeControl(Source source, Action changed)
    {
        Height = 68;
        BackColor = StudioTheme.Panel;
        Margin = new Padding(8, 3, 8, 0);
        var top = new Panel {Dock = DockStyle.Top, Height = 24};
        top.Controls.Add(new Label {Tag = L.KeepText, Text = source.Name, Dock = DockStyle.Fill, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft});
        top.Controls.Add(readout);
        // A width of 64 holds both 28-pixel buttons plus ResetButton's 4-pixel left margin (60 in
        // total), and the top padding of 14 pushes them down within the row.
        var buttons = new FlowLayoutPanel {Dock = DockStyle.Right, Width = 64, Padding = new Padding(0, 14, 0, 0), WrapContents = false};
        MuteButton.Margin = Padding.Empty;
        ResetButton.Margin = new Padding(4, 0, 0, 0);
        buttons.Controls.Add(MuteButton);
        buttons.Controls.Add(ResetButton);
        var row = new Panel {Dock = DockStyle.Fill};
        row.Controls.Add(Fader);
        row.Controls.Add(buttons);
        // The Fill panels are added before their docked siblings because WinForms lays out the
        // last-added control first; the Top and Right controls take their space and the Fill
        // controls get the rest.
        Controls.Add(row);
        Controls.Add(top);
        // These values are seeded before the handlers below are attached, so seeding neither
        // writes back to the Source nor calls changed.
        Fader.Gain = source.Volume;
        MuteButton.Muted = source.Muted;
        readout.Text = Fader.DbText;
        // These raw texts are only the initial values; the Popup handler replaces them with L.T
        // results before a tooltip is shown.
        tips.SetToolTip(Fader, "Ses düzeyi · Ok tuşları: 1 dB");
        tips.SetToolTip(MuteButton, "Sesi kapat / aç");
        tips.SetToolTip(ResetButton, "Sıfırla · 0 dB / %100");
        tips.Popup += (_, _) =>
        {
            tips.SetToolTip(Fader, L.T("Ses düzeyi · Ok tuşları: 1 dB"));
            tips.SetToolTip(MuteButton, L.T("Sesi kapat / aç"));
            tips.SetToolTip(ResetButton, L.T("Sıfırla · 0 dB / %100"));
        };
        Fader.GainChanged += (_, _) =>
        {
            source.Volume = Fader.Gain;
            readout.Text = Fader.DbText;
            changed();
        };
        MuteButton.Click += (_, _) =>
        {
            source.Muted = !source.Muted;
            // Muted is a plain field on the button, so Invalidate is needed to repaint the speaker
            // icon.
            MuteButton.Muted = source.Muted;
            MuteButton.Invalidate();
            changed();
        };
        ResetButton.Click += (_, _) => Fader.Gain = 1;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The ToolTip is a component rather than a child control, so disposing the control
            // tree does not release it; it is disposed here explicitly.
            tips.Dispose();
        }

        base.Dispose(disposing);
    }
}

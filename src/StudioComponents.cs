/*
 * Gives menus a dark look from StudioTheme colors and builds a modal settings dialog of labelled
 * rows. Callers use Page to pick the current page and then add fields; each field goes on that
 * page's grid and is stored under its key. After the dialog closes, Str, Num and Bool read the
 * values back by key. With categories on, a side list shows one page at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
sealed class StudioMenuRenderer:ToolStripProfessionalRenderer{internal StudioMenuRenderer():base(new StudioMenuColors()){}protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e){e.ArrowColor=!e.Item.Enabled?StudioTheme.Muted:e.Item.Selected?Color.White:Color.Gainsboro;base.OnRenderArrow(e);}}
/// <summary>
/// Drop-downs and the image margin share the panel color, so the margin blends in, while hover and
/// press use the input color.
/// </summary>
sealed class StudioMenuColors:ProfessionalColorTable {public override Color ToolStripDropDownBackground{get{return StudioTheme.Panel;}}public override Color ImageMarginGradientBegin{get{return StudioTheme.Panel;}}public override Color ImageMarginGradientMiddle{get{return StudioTheme.Panel;}}public override Color ImageMarginGradientEnd{get{return StudioTheme.Panel;}}public override Color MenuItemSelected{get{return StudioTheme.Input;}}public override Color MenuItemSelectedGradientBegin{get{return StudioTheme.Input;}}public override Color MenuItemSelectedGradientEnd{get{return StudioTheme.Input;}}public override Color MenuItemPressedGradientBegin{get{return StudioTheme.Input;}}public override Color MenuItemPressedGradientEnd{get{return StudioTheme.Input;}}}
/// <summary>
/// grid is the page that new rows go into, and Page changes it. The navigation list is only shown
/// when categories are on.
/// </summary>
sealed class Fields:StudioForm {private TableLayoutPanel grid;private readonly Dictionary<string,Control> fields=new Dictionary<string,Control>();private readonly Dictionary<string,TableLayoutPanel> pages=new Dictionary<string,TableLayoutPanel>();private readonly Panel content=new Panel{Dock=DockStyle.Fill};private readonly ListBox navigation=new ListBox{Dock=DockStyle.Left,Width=155,BorderStyle=BorderStyle.None,BackColor=StudioTheme.Background,ForeColor=Color.White,Font=new Font("Segoe UI",11),ItemHeight=48,DrawMode=DrawMode.OwnerDrawFixed,IntegralHeight=false};internal Fields(string title):this(title,false){}
 /// <summary>
 /// Only the page whose name matches the selected list item stays visible. The fill panel is added
 /// before the docked list and buttons because WinForms docks later-added controls first, which
 /// leaves the remaining space to content.
 /// </summary>
 internal Fields(string title,bool categories){Text=title;Size=categories?new Size(900,620):new Size(650,580);MinimumSize=new Size(570,400);StudioTheme.Apply(this);navigation.DrawItem+=delegate(object sender,DrawItemEventArgs e){if(e.Index<0)return;using(SolidBrush brush=new SolidBrush((e.State&DrawItemState.Selected)!=0?StudioTheme.Input:StudioTheme.Background))e.Graphics.FillRectangle(brush,e.Bounds);TextRenderer.DrawText(e.Graphics,L.T(navigation.Items[e.Index].ToString()),navigation.Font,new Rectangle(e.Bounds.X+18,e.Bounds.Y,e.Bounds.Width-20,e.Bounds.Height),Color.White,TextFormatFlags.VerticalCenter);};Controls.Add(content);if(categories){Controls.Add(navigation);navigation.SelectedIndexChanged+=delegate{foreach(KeyValuePair<string,TableLayoutPanel> page in pages)page.Value.Visible=page.Key==(string)navigation.SelectedItem;};}
   // The buttons carry DialogResult values, so they close the dialog without handler code, and
   // right-to-left flow puts OK on the right.
   FlowLayoutPanel buttons=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=62,FlowDirection=FlowDirection.RightToLeft,Padding=new Padding(12),BackColor=StudioTheme.Background};Button ok=StudioTheme.Button("Tamam",delegate{});ok.DialogResult=DialogResult.OK;ok.BackColor=StudioTheme.Accent;Button cancel=StudioTheme.Button("İptal",delegate{});cancel.DialogResult=DialogResult.Cancel;buttons.Controls.Add(ok);buttons.Controls.Add(cancel);Controls.Add(buttons);AcceptButton=ok;CancelButton=cancel;Page(categories?"Genel":"Özellikler");}
 /// <summary>
 /// An existing name only makes that page current again through the out argument. A new page is
 /// visible only if it is the first, and it starts with one 100% row that Add keeps last as filler.
 /// </summary>
 internal void Page(string name){if(pages.TryGetValue(name,out grid))return;grid=new TableLayoutPanel{Dock=DockStyle.Fill,Padding=new Padding(22),ColumnCount=2,AutoScroll=true,Visible=pages.Count==0};grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,38));grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,62));grid.RowCount=1;grid.RowStyles.Add(new RowStyle(SizeType.Percent,100));pages[name]=grid;content.Controls.Add(grid);navigation.Items.Add(name);if(navigation.SelectedIndex<0)navigation.SelectedIndex=0;}
 /// <summary>
 /// Each row is inserted just above the filler. With RowCount 1 the control goes in row 0, RowCount
 /// becomes 2 and the filler style moves to index 1. A repeated key replaces the dictionary entry
 /// but leaves the earlier control on screen.
 /// </summary>
 private void Add(string key,string label,Control control,int height=52){int row=grid.RowCount-1;grid.RowCount++;grid.RowStyles.Insert(row,new RowStyle(SizeType.Absolute,height));grid.Controls.Add(new Label{Text=label,AutoSize=true,Anchor=AnchorStyles.Left,MaximumSize=new Size(200,0),ForeColor=StudioTheme.Muted},0,row);control.Anchor=AnchorStyles.Left|AnchorStyles.Right;control.Margin=new Padding(6,10,0,10);control.BackColor=control is StudioTextBox||control is StudioNumber?Color.FromArgb(31,31,31):control is Label||control is CheckBox?StudioTheme.Panel:StudioTheme.Input;control.ForeColor=Color.White;grid.Controls.Add(control,1,row);fields[key]=control;}
 /// <summary>
 /// Notes get a random key because they are never read back, and text with a line break gets a
 /// taller row.
 /// </summary>
 internal void Note(string title,string value){Add(Guid.NewGuid().ToString(),title,new Label{Text=value,AutoSize=true,MaximumSize=new Size(460,0)},value.Contains("\n")?110:65);}
 internal void FolderButton(string key){Button button=StudioTheme.Button("Klasör seç…",delegate{
  // key must name a field added earlier, since it is looked up at click time. The dialog starts at
  // that field's text and writes back only on OK.
  using(var dialog=new FolderBrowserDialog{SelectedPath=fields[key].Text}) if(dialog.ShowDialog(this)==DialogResult.OK)fields[key].Text=dialog.SelectedPath;});Add(Guid.NewGuid().ToString(),"",button,52);}
 internal void TextField(string key,string label,string value){Add(key,label,new StudioTextBox{Text=value},52);}
 /// <summary>
 /// Format changes only the shown text, so Str returns the raw item, such as avc. A value not in
 /// the list falls back to the first item, which needs values to be non-empty.
 /// </summary>
 internal void Choice(string key,string label,string[] values,string value){StudioComboBox box=new StudioComboBox();box.FormattingEnabled=true;box.Format+=delegate(object sender,ListControlConvertEventArgs e){if(Convert.ToString(e.ListItem)=="avc")e.Value="AVC/H.264";else if(Convert.ToString(e.ListItem)=="jpg")e.Value="MJPEG";else e.Value=L.T(Convert.ToString(e.ListItem));};box.Items.AddRange(values);box.SelectedItem=value;if(box.SelectedIndex<0)box.SelectedIndex=0;Add(key,label,box,52);}
 internal void Number(string key,string label,decimal value,decimal min,decimal max,int decimals){Add(key,label,new StudioNumber(value,min,max,decimals),52);}  internal void Check(string key,string label,bool value){Add(key,"",new StudioCheckBox{Checked=value,Text=label},52);}
 /// <summary>
 /// A combo box yields its selected item, or an empty string when nothing is selected, and other
 /// controls give their trimmed text. Num and Bool cast the stored control, so a key for another
 /// field type throws.
 /// </summary>
 internal string Str(string key){ComboBox box=fields[key] as ComboBox;if(box!=null)return Convert.ToString(box.SelectedItem);return fields[key].Text.Trim();}  internal float Num(string key){return (float)((StudioNumber)fields[key]).Value;}  internal bool Bool(string key){return ((CheckBox)fields[key]).Checked;}
}

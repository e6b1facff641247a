/*
 * Translates the interface at runtime from Turkish source strings. Initialize restores the saved
 * language from language.txt, and any error or unsupported value leaves "tr". T looks up a JSON
 * catalog embedded as a resource, which is loaded on first use and cached per language. Apply
 * walks the control and menu trees and stores each element's untranslated text in weak tables.
 * Because of this, SetLanguage can retranslate every open form from the Turkish text instead of
 * from earlier translations, and then raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

static class L
{
 /// <summary>
 /// Turkish is the source language, so T returns text unchanged while this is "tr".
 /// </summary>
 internal static string Language="tr";
 /// <summary>
 /// A control whose Tag equals this value is skipped by Apply, together with all of its children.
 /// </summary>
 internal const string KeepText="KeepUserText";
 internal static event EventHandler Changed;
 static readonly Dictionary<string,Dictionary<string,string>> catalogs=new Dictionary<string,Dictionary<string,string>>();
 static string settingsPath;
 /// <summary>
 /// Weak tables tie each binding's lifetime to its control, so a closed form's controls are not
 /// kept alive here.
 /// </summary>
 static readonly ConditionalWeakTable<Control,TextBinding> controls=new ConditionalWeakTable<Control,TextBinding>();
 static readonly ConditionalWeakTable<ToolStripItem,TextBinding> items=new ConditionalWeakTable<ToolStripItem,TextBinding>();

 /// <summary>
 /// Raw holds the untranslated text. Updating mutes the TextChanged handlers while translated text
 /// is being written, which keeps the translation from being saved as the new Raw.
 /// </summary>
 sealed class TextBinding { internal string Raw; internal bool Updating; }

 internal static void Initialize(string folder)
 {
  settingsPath=Path.Combine(folder,"language.txt");
  try{
   var saved=File.Exists(settingsPath)?File.ReadAllText(settingsPath).Trim():"tr";
   Language=Supported(saved)?saved:"tr";
  }catch{Language="tr";}
 }
 internal static bool Supported(string language)=>language=="tr"||language=="en"||language=="es";
 internal static string T(string text)
 {
  if(string.IsNullOrEmpty(text)||Language=="tr")return text;
  Dictionary<string,string> catalog;
  // A missing resource returns the text uncached, so the load is tried again on the next call.
  if(!catalogs.TryGetValue(Language,out catalog)){
   using(var stream=typeof(L).Assembly.GetManifestResourceStream("VelviLio.Locale."+Language)){
    if(stream==null)return text;
    // Not Storage.Json: Mono's JavaScriptSerializer trims object keys, which would lose the
    // prefixes' trailing ": " and the spaces that the status texts end with.
    catalog=(Dictionary<string,string>)new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Dictionary<string,string>),new System.Runtime.Serialization.Json.DataContractJsonSerializerSettings{UseSimpleDictionaryFormat=true}).ReadObject(stream);
   }
   catalogs[Language]=catalog;
  }
  string value;
  // An exact match wins. Keys of 8 characters or fewer never act as prefixes.
  if(catalog.TryGetValue(text,out value))return value;
  // Mixed information strings show translated labels here and preserve routes, numbers, errors and hostnames.
  foreach(var prefix in catalog.Keys.Where(k=>k.Length>8&&(k.EndsWith(": ")||k.EndsWith(" · ")||k.EndsWith("\n"))).OrderByDescending(k=>k.Length))
   if(text.StartsWith(prefix,StringComparison.Ordinal))return catalog[prefix]+text.Substring(prefix.Length);
  return text;
 }
 internal static void SetLanguage(string language)
 {
  if(!Supported(language))throw new ArgumentException("Unsupported language.");
  // The choice is written only after Initialize has set the path; otherwise the language changes
  // in memory alone.
  if(settingsPath!=null){Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));File.WriteAllText(settingsPath,language);}
  Language=language;
  // Loops over a copy of OpenForms. PerformLayout and Invalidate let the new text lengths take
  // effect.
  foreach(var form in Application.OpenForms.Cast<Form>().ToArray()){Apply(form);form.PerformLayout();form.Invalidate(true);}
  if(Changed!=null)Changed(null,EventArgs.Empty);
 }
 static void Refresh(Control control,TextBinding binding)
 {binding.Updating=true;try{control.Text=T(binding.Raw);}finally{binding.Updating=false;}}
 internal static void Apply(Control control)
 {
  if(Equals(control.Tag,KeepText)||control is TextBoxBase||control is StudioTextBox||control is StudioNumber||control is NumericUpDown)return;
  // ComboBox and ListBox text is not bound, but their children are still walked below.
  if(!(control is ComboBox)&&!(control is ListBox)){
   TextBinding b;
   if(!controls.TryGetValue(control,out b)){
    b=new TextBinding{Raw=control.Text};
    controls.Add(control,b);
    // Each control gets its handlers once. Code that later assigns Turkish text is re-recorded as
    // Raw and translated at once, and controls added after Apply get translated too.
    control.TextChanged+=delegate{if(b.Updating)return;b.Raw=control.Text;Refresh(control,b);};
    control.ControlAdded+=delegate(object sender,ControlEventArgs e){Apply(e.Control);};
   }
   Refresh(control,b);
  }
  var strip=control as ToolStrip;
  if(strip!=null)foreach(ToolStripItem item in strip.Items)ApplyItem(item);
  foreach(Control child in control.Controls)Apply(child);
  control.Invalidate();
 }
 static void ApplyItem(ToolStripItem item)
 {
  TextBinding b;
  if(!items.TryGetValue(item,out b)){
   b=new TextBinding{Raw=item.Text};
   items.Add(item,b);
   item.TextChanged+=delegate{if(b.Updating)return;b.Raw=item.Text;b.Updating=true;try{item.Text=T(b.Raw);}finally{b.Updating=false;}};
  }
  b.Updating=true;try{item.Text=T(b.Raw);}finally{b.Updating=false;}
  var menu=item as ToolStripMenuItem;
  if(menu!=null){
   // Menu items tagged with a supported code are language choices, and only the current one is
   // checked.
   if(menu.Tag is string&&Supported((string)menu.Tag))menu.Checked=(string)menu.Tag==Language;
   foreach(ToolStripItem child in menu.DropDownItems)ApplyItem(child);
  }
 }
 internal static Image Flag(string language)
 {
  // English uses the "us" flag. The image is copied into a new Bitmap so the resource stream can
  // be disposed, and null is returned when the resource is missing.
  var code=language=="en"?"us":language;
  using(var stream=typeof(L).Assembly.GetManifestResourceStream("VelviLio.Flag."+code))
   if(stream!=null)using(var image=Image.FromStream(stream))return new Bitmap(image);
  return null;
 }
 internal static DialogResult Show(string text)=>MessageBox.Show(T(text));
 internal static DialogResult Show(string text,string title)=>MessageBox.Show(T(text),T(title));
 internal static DialogResult Show(IWin32Window owner,string text)=>MessageBox.Show(owner,T(text));
 internal static DialogResult Show(IWin32Window owner,string text,string title)=>MessageBox.Show(owner,T(text),T(title));
 internal static DialogResult Show(string text,string title,MessageBoxButtons buttons,MessageBoxIcon icon)=>MessageBox.Show(T(text),T(title),buttons,icon);
 internal static DialogResult Show(IWin32Window owner,string text,string title,MessageBoxButtons buttons,MessageBoxIcon icon)=>MessageBox.Show(owner,T(text),T(title),buttons,icon);
}

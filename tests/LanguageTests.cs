/*
 * Checks that choosing English relabels the open window and is read back from language.txt after a
 * restart. It also checks that the English and Spanish tables share their keys and that L.T
 * translates a known prefix while keeping the rest of the text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using Xunit;

public class LanguageTests
{
 [Fact]
 public void EnglishRelabelsTheOpenWindowAndHoldsAfterARestart()
 {
  using var s=new Studio();
  for(int run=0;run<2;run++)
  {
   // The second run closes the window, resets the static language to Turkish and reinitializes
   // from the folder, so English can only come from the saved file.
   if(run==0)s.Menu("Dil","English");else{s.Client.Close();L.Language="tr";L.Initialize(s.Folder);s.Open();}
   Assert.Equal(new[]{"File","View","Language","Help"},s.Client.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i=>i.Text));
   Studio.Find<Button>(s.Client,"Start recording");Studio.Find<Button>(s.Client,"+ Add device");
   Assert.Equal("30.0 FPS   ·   0 video sources ready   ·   Connect a phone to begin",s.Status);
  }
  Assert.Equal("en",File.ReadAllText(Path.Combine(s.Folder,"language.txt")));
 }

 [Fact]
 public void TranslationKeepsAPrefixedTailAndPassesUnknownTextThrough()
 {
  var keys=new[]{"en","es"}.Select(code=>((Dictionary<string,string>)new DataContractJsonSerializer(typeof(Dictionary<string,string>),new DataContractJsonSerializerSettings{UseSimpleDictionaryFormat=true})
   .ReadObject(typeof(L).Assembly.GetManifestResourceStream("VelviLio.Locale."+code))).Keys.OrderBy(k=>k)).ToArray();
  Assert.Equal(keys[0],keys[1]);
  try
  {
   L.Language="es";
   Assert.Equal("Guardado: /tmp/CamPort-1.png",L.T("Kaydedildi: /tmp/CamPort-1.png"));
   L.Language="en";
   // A trailing run of spaces survives translation, and text with no entry comes back unchanged.
   Assert.Equal(("Transform and filter · Kamera","● REC   ","Bilinmeyen metin"),(L.T("Dönüştür ve filtrele · Kamera"),L.T("● KAYIT   "),L.T("Bilinmeyen metin")));
  }
  finally{L.Language="tr";}
 }
}

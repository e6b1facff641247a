/*
 * Drives the studio window end to end through a Studio test harness that clicks captions, fills
 * dialogs and reads the saved scene, then checks each user action against three places: the source
 * list, the native engine (through Native calls) and the saved file. Each test owns its own Studio
 * in a using block. Tests that start recording or the virtual camera stop it before returning.
 * Pixel checks read a full canvas snapshot through the Grey helper.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class StudioJobTests
{
 /// <summary>
 /// Copies the whole canvas (4 bytes per pixel), requires the copy to succeed, and tests only the
 /// first byte of pixel (x,y). For example, (1000,100) at 1920 wide reads index (100*1920+1000)*4 =
 /// 772000. Pass width and height when the canvas has been rescaled.
 /// </summary>
 static bool Grey(int x,int y,int width=1920,int height=1080){var pixels=new byte[width*height*4];Assert.Equal(1,Native.cp_snapshot_copy(pixels,pixels.Length));return pixels[(y*width+x)*4]==0x80;}

 [Fact]
 public void OtherAddsATextSourceAndNumbersARepeatedName()
 {
  using var s=new Studio();
  // The second pass reuses the same name, so the list must number it rather than reject it.
  for(int i=0;i<2;i++){s.Fill("type","Metin","name","Başlık","text","Merhaba");s.Click("+ Diğer");s.Answered();}
  Assert.Equal(new[]{"Başlık","Başlık 2"},s.Names);
  var saved=s.Saved.Sources[1];
  Assert.Equal(("Başlık 2","text_gdiplus_v3","Merhaba"),(saved.Name,saved.Type,saved.Value("text","")));
  // Engine slot 1 is the second text source, which must be live once it has been added.
  Assert.Equal(1,Native.cp_source_ready(1));
 }

 [Fact]
 public void RemoveVisibilityAndOrderKeepListEngineAndFileInStep()
 {
  using var s=new Studio(Studio.Scene(Studio.Text("A"),Studio.Text("B"),Studio.Text("C")));
  s.Select(0);s.Click("Görünürlük");
  // A hidden source is marked with a circle prefix in the list, saved as not visible, and reported
  // as not ready by the engine.
  Assert.Equal("○  A",s.List.Items[0].ToString());Assert.False(s.Saved.Sources[0].Visible);Assert.Equal(0,Native.cp_source_ready(0));
  s.Click("↓");
  Assert.Equal(new[]{"B","A","C"},s.Names);Assert.Equal(s.Names,s.Saved.Sources.Select(x=>x.Name));
  // Readiness moves with the item: hidden A is now in slot 1, so slot 1 reports 0 and slot 0
  // reports 1.
  Assert.Equal((1,0),(Native.cp_source_ready(0),Native.cp_source_ready(1)));
  // The second click happens with A already at the top, so the order must stay A, B, C.
  s.Click("↑");s.Click("↑");
  Assert.Equal(new[]{"A","B","C"},s.Names);Assert.Equal(0,Native.cp_source_ready(0));
  s.Click("− Kaldır");
  Assert.Equal(new[]{"B","C"},s.Names);Assert.Equal(s.Names,s.Saved.Sources.Select(x=>x.Name));
  // Removing the hidden source leaves two live sources, and slot 2 no longer exists.
  Assert.Equal((1,1,0),(Native.cp_source_ready(0),Native.cp_source_ready(1),Native.cp_source_ready(2)));
 }

 [Fact]
 public void TransformReachesSourceEngineAndFileAndRefusesBadNames()
 {
  using var s=new Studio(Studio.Scene(Studio.Text("A"),Studio.Text("B")));
  // B is hidden so that only A can paint the canvas.
  s.Select(1);s.Click("Görünürlük");s.Select(0);
  s.Fill("name","Logo","x",960,"w",960,"brightness",0.5).Click("Dönüştür / Filtreler");
  var saved=s.Saved.Sources[0];
  Assert.Equal(("Logo",960f,960f,0.5f),(saved.Name,saved.X,saved.Width,saved.Brightness));
  // With x and width both 960, the source fills only the right half. Pixel 1000 is covered and
  // pixel 100 is not.
  Assert.Equal("Logo",s.Names[0]);Assert.True(Grey(1000,100));Assert.False(Grey(100,100));
  // Both a blank name and the existing name "B" must be refused. Neither may apply the x=0 that
  // comes with them.
  foreach(var name in new[]{" ","B"})s.Fill("name",name,"x",0).Click("Dönüştür / Filtreler");
  Assert.Equal(2,s.Messages.Count(m=>m=="CamPort.Client: Kaynak adı boş veya başka bir kaynakla aynı olamaz."));
  Assert.Equal(("Logo",960f),(s.Saved.Sources[0].Name,s.Saved.Sources[0].X));Assert.False(Grey(100,100));
 }

 [Fact]
 public void PhonePropertiesSurviveTheRestartAndARefusalRestoresThem()
 {
  using var s=new Studio(Studio.Scene(Studio.Phone("Telefon",4747)));
  // Changing phone properties restarts the source. The status check confirms that the engine is
  // still producing frames afterwards.
  s.Select(0);s.Fill("port",5000,"resolution","1280x720").Click("Özellikler");s.Answered();
  Assert.Equal(("5000","1280x720"),(s.Saved.Sources[0].Value("port",""),s.Saved.Sources[0].Value("resolution","")));
  Assert.Equal(new[]{"Telefon"},s.Names);Assert.StartsWith("30.0 FPS   ·   1 görüntü",s.Status);
  s.Select(0);s.Fill("name","Yeni","host","::1").Click("Özellikler");s.Answered();
  Assert.Contains("CamPort.Client: Invalid IPv4 host.",s.Messages);
  var source=(Source)s.List.Items[0];
  // After the invalid host is refused, the earlier name and address come back in both the list
  // item and the saved file.
  Assert.Equal(("Telefon","127.0.0.1","5000"),(source.Name,source.Value("ip_address",""),source.Value("port","")));
  Assert.Equal("127.0.0.1",s.Saved.Sources[0].Value("ip_address",""));
 }

 [Fact]
 public void MixerSetsVolumeAndMuteAndSavesThem()
 {
  using var s=new Studio(Studio.Scene(Studio.Text("Mikrofon")));
  var card=Studio.All<SourceVolumeControl>(s.Client).Single();
  // Home drives the fader to its minimum, which is saved as a volume of 0.
  Studio.Key(card.Fader,Keys.Home);
  Assert.Equal(0f,s.Saved.Sources[0].Volume);
  card.MuteButton.PerformClick();
  Assert.True(s.Saved.Sources[0].Muted);
  card.ResetButton.PerformClick();
  // Reset restores the volume to 1 but leaves the mute state as it was.
  Assert.Equal((1f,true),(s.Saved.Sources[0].Volume,s.Saved.Sources[0].Muted));
 }

 [Fact]
 public void RecordingWritesAFileAndTheButtonAndStatusFollow()
 {
  using var s=new Studio();
  s.Click("Kaydı başlat");
  Assert.Single(Directory.GetFiles(s.Output,"CamPort-*.mkv"));
  Assert.StartsWith("● KAYIT   30.0 FPS",s.Status);
  s.Click("Kaydı durdur");
  // Stopping first reports that the file is being finalized. The test waits for the record button
  // to come back before checking that the engine is idle.
  Assert.Equal("Kayıt dosyası tamamlanıyor…",s.Status);
  s.Wait(()=>Studio.All<Button>(s.Client).Any(b=>b.Text=="Kaydı başlat"&&b.Enabled),"the record button");
  Assert.StartsWith("30.0 FPS",s.Status);Assert.Equal(0,Native.cp_record_active());
 }

 [Fact]
 public void PhotoAndCtrlSSaveAPngOfTheCanvas()
 {
  using var s=new Studio(Studio.Scene(Studio.Text("A")));
  s.Click("Fotoğraf");
  s.Wait(()=>Directory.Exists(s.Output)&&Directory.GetFiles(s.Output,"*.png").Length==1,"the photo");
  Studio.Key(s.Client,Keys.Control|Keys.S);
  s.Wait(()=>Directory.GetFiles(s.Output,"*.png").Length==2,"the Ctrl+S photo");
  // Both captures, from the button and from Ctrl+S, must be full 1920x1080 canvas images.
  foreach(var file in Directory.GetFiles(s.Output,"*.png"))using(var image=new Bitmap(file))Assert.Equal(new Size(1920,1080),image.Size);
  Assert.StartsWith("Kaydedildi: "+s.Output,s.Status);
 }

 [Fact]
 public void VirtualCameraStartsAndStops()
 {
  using var s=new Studio();
  s.Click("Sanal kamerayı başlat");
  Assert.Equal(1,Native.cp_virtual_active());
  s.Click("Sanal kamerayı durdur");
  // Find also confirms that the button caption has switched back to start.
  Assert.Equal(0,Native.cp_virtual_active());Studio.Find<Button>(s.Client,"Sanal kamerayı başlat");
 }

 [Fact]
 public void SettingsSaveTrayAndFolderAndScaleTheCanvasUnlessRecording()
 {
  var moved=new Source{Name="A",Type="text_gdiplus_v3",X=150,Width=960};
  using var s=new Studio(Studio.Scene(moved));
  string folder=Path.Combine(s.Folder,"videos");
  s.Fill("tray",false,"folder",folder,"resolution","1280x720").Menu("Dosya","Ayarlar");
  Assert.Equal(("False",folder),(File.ReadAllText(Path.Combine(s.Folder,"tray.txt")),File.ReadAllText(Path.Combine(s.Folder,"output-folder.txt"))));
  var saved=s.Saved;
  // Scaling from 1920 to 1280 multiplies by 2/3, so X goes from 150 to 100 and width from 960 to
  // 640.
  Assert.Equal((1280,720,100f,640f),(saved.Width,saved.Height,saved.Sources[0].X,saved.Sources[0].Width));
  // The scaled source now starts at x=100, so pixel 110 is covered and pixel 90 is not.
  Assert.True(Grey(110,10,1280,720));Assert.False(Grey(90,10,1280,720));
  s.Click("Kaydı başlat");
  s.Fill("resolution","1920x1080").Menu("Dosya","Ayarlar");
  Assert.Contains("CamPort.Client: Video ayarlarını değiştirmeden önce kayıt ve sanal kamerayı durdurun.",s.Messages);
  // The refused resolution leaves the width at 1280. The single mkv in the new folder shows that
  // the folder setting took effect.
  Assert.Equal(1280,s.Saved.Width);Assert.Single(Directory.GetFiles(folder,"*.mkv"));
  s.Click("Kaydı durdur");
 }

 [Fact]
 public void FullScreenFromTheMenuF11AndEsc()
 {
  using var s=new Studio();
  s.Menu("Görünüm","Tam ekran    F11");
  Assert.Equal(FormBorderStyle.None,s.Client.FormBorderStyle);
  Studio.Key(s.Client,Keys.F11);
  Assert.Equal(FormBorderStyle.Sizable,s.Client.FormBorderStyle);
  // Escape after re-entering full screen must restore both the border and the normal window state.
  Studio.Key(s.Client,Keys.F11);Studio.Key(s.Client,Keys.Escape);
  Assert.Equal((FormBorderStyle.Sizable,FormWindowState.Normal),(s.Client.FormBorderStyle,s.Client.WindowState));
 }

 [Fact]
 public void FolderItemsOpenTheFoldersInExplorer()
 {
  // Logging has to start before the window opens, so the window is opened only after the spy is
  // installed.
  using var s=new Studio(open:false);
  Diagnostics.Start(s.Folder);
  try
  {
   var log=s.Spy("explorer.exe");s.Open();
   s.Menu("Dosya","Kayıt klasörünü aç");
   s.Wait(()=>File.Exists(log)&&File.ReadAllText(log).Contains("explorer.exe: "+s.Output),"explorer");
   s.Menu("Yardım","Günlük Dosyaları","Günlük Dosyalarını Göster");
   s.Wait(()=>File.ReadAllText(log).Contains("explorer.exe: "+Diagnostics.LogFolder),"explorer on the logs");
   Assert.Contains("-app.log",File.ReadAllText(log));
  }
  finally{Diagnostics.Stop();}
 }

 [Fact]
 public void ClosingWhileRecordingAsksAndNoKeepsTheWindow()
 {
  using var s=new Studio();
  s.Click("Kaydı başlat");
  // Answering No to the close prompt must leave the window visible and the recording running.
  s.Reply("No");s.Client.Close();s.Answered();Studio.Pump();
  Assert.Equal("CamPort.Client: Kayıt veya sanal kamera açık. Kapatılsın mı?",s.Messages.Single());
  Assert.True(s.Client.Visible);Assert.Equal(1,Native.cp_record_active());
  s.Click("Kaydı durdur");
 }
}

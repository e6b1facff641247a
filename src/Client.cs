/*
 * Main studio window that drives a native video engine through the Native calls, keeping a Project
 * model, the source list box, the audio mixer and the engine's source slots in the same order, so
 * one index addresses all of them. The project is loaded from project.json in the constructor, and
 * the engine is started on Load by Initialize, which recreates every saved source. Edits go to the
 * engine by index and are then saved. Canvas changes, imports and phone-source property edits
 * instead shut the engine down and call Initialize again. A one-second timer polls the engine for
 * status. In self-test mode the Shown handler runs SelfTest, which checks rendering, filters,
 * recording, the virtual camera and the phone protocol, and then closes the window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using CamPortStudio;

internal sealed class Client : StudioForm
{
 /// <summary>
 /// Current project; replaced by Import. Every engine index used below refers to a position in its
 /// Sources list.
 /// </summary>
 Project project=new Project();
 readonly Panel preview=new Panel{BackColor=Color.FromArgb(14,18,23),Dock=DockStyle.Fill};
 readonly ListBox sources=new ListBox{Dock=DockStyle.Fill,BorderStyle=BorderStyle.None,BackColor=Color.FromArgb(24,29,37),ForeColor=Color.White,ItemHeight=30,IntegralHeight=false};
 readonly Label status=new Label{Dock=DockStyle.Bottom,Height=32,TextAlign=ContentAlignment.MiddleLeft,Padding=new Padding(16,0,0,0)};
 readonly Label summary=new Label{AutoSize=true,ForeColor=Color.FromArgb(137,153,174),Margin=new Padding(0,6,0,18)};
 readonly Button virtualButton=new Button();
 readonly Button recordButton=new Button();
 /// <summary>
 /// Ticks once a second to call UpdateStatus. It is started at the end of Initialize and stopped
 /// before each engine shutdown, so UpdateStatus never polls a stopped engine.
 /// </summary>
 readonly System.Windows.Forms.Timer timer=new System.Windows.Forms.Timer{Interval=1000};
 readonly NotifyIcon tray=new NotifyIcon{Icon=StudioTheme.AppIcon(),Text="CamPort.Client"};
 /// <summary>
 /// initialized is true only between a successful cp_init and the next cp_shutdown, and every
 /// handler that calls the engine checks it. closing stops FormClosing from running its shutdown
 /// twice. recordingWasActive lets UpdateStatus detect the tick on which a recording ends.
 /// </summary>
 bool initialized,closing,recordingWasActive,fullScreen;
 FormWindowState previousState;
 /// <summary>
 /// Default folder for recordings and snapshots; the constructor and Settings can replace it with
 /// the path stored in output-folder.txt.
 /// </summary>
 string outputFolder=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),"CamPort");
 /// <summary>
 /// Root folder passed to cp_init as its first path argument.
 /// </summary>
 readonly string root;
 readonly string appDir=AppDomain.CurrentDomain.BaseDirectory;
 readonly bool selfTest;
 bool minimizeToTray=true;
 readonly FlowLayoutPanel mixer=new FlowLayoutPanel{Dock=DockStyle.Fill,AutoScroll=true,FlowDirection=FlowDirection.TopDown,WrapContents=false};
 readonly Label selection=new Label{Tag=L.KeepText,AutoSize=false,Width=250,Height=38,TextAlign=ContentAlignment.MiddleLeft,AutoEllipsis=true};
 /// <summary>
 /// Project file inside Storage.Folder that is read at startup and written by Save.
 /// </summary>
 string savedPath { get { return Path.Combine(Storage.Folder,"project.json"); } }
 /// <summary>
 /// Builds the window and wires its events but does not start the engine; that happens in the Load
 /// handler, once the preview panel has a window handle to render into.
 /// </summary>
 internal Client(string obsRoot,bool test){
  SuspendLayout();root=obsRoot;selfTest=test;
  // The MinimumSize set here is later replaced by the one BuildStudio sets, which is the size
  // SelfTest shrinks the window to.
  Width=1320;Height=820;MinimumSize=new Size(1040,680);Icon=StudioTheme.AppIcon();Text="CamPort.Client";
  // A saved output folder is ignored in self-test mode, so test runs keep the default path.
  string output=Path.Combine(Storage.Folder,"output-folder.txt");if(!test&&File.Exists(output))outputFolder=File.ReadAllText(output).Trim();
  StartPosition=FormStartPosition.CenterScreen;BackColor=Color.FromArgb(16,20,27);ForeColor=Color.FromArgb(227,233,242);Font=new Font("Segoe UI",10);
  // A damaged project file only produces a message; the empty Project created at field
  // initialisation is kept and the window still opens.
  if(!test&&File.Exists(savedPath))try{project=Storage.Load(savedPath);}catch(Exception ex){L.Show("Kayıtlı proje yüklenemedi: "+ex.Message);}
  // Minimising to the tray stays on unless tray.txt exists and holds exactly "False", which is the
  // text Settings writes for a false bool.
  minimizeToTray=!File.Exists(Path.Combine(Storage.Folder,"tray.txt"))||File.ReadAllText(Path.Combine(Storage.Folder,"tray.txt"))!="False";
  BuildStudio();
  // Before initialisation there is no engine to resize; Initialize sends the first size itself.
  preview.Resize+=((_,__)=>{if(initialized)Native.cp_resize(preview.Width,preview.Height);});
  // When initialisation fails, a self-test run writes the exception to self-test-failure.txt and
  // sets exit code 1 instead of showing a dialog. In both cases the window is closed.
  Load+=((_,__)=>{try{Initialize();}catch(Exception ex){if(selfTest){File.WriteAllText(Path.Combine(appDir,"self-test-failure.txt"),ex.ToString());Environment.ExitCode=1;}else Error(ex);Close();}});
  // SelfTest runs only after a successful Initialize; a failure is written to the same failure
  // file as a Load failure.
  Shown+=(async(_,__)=>{if(selfTest&&initialized){try{await SelfTest();}catch(Exception ex){File.WriteAllText(Path.Combine(appDir,"self-test-failure.txt"),ex.ToString());Environment.ExitCode=1;Close();}}});
  timer.Tick+=((_,__)=>UpdateStatus());
  // The closing flag makes a second FormClosing pass a no-op; Close is called again from SelfTest
  // and from the tray menu while the form may already be shutting down.
  FormClosing+=((_,__)=>{if(closing)return;
   // Closing is cancelled only when the user declines the prompt while recording or the virtual
   // camera is running. Self-test runs skip the prompt.
   if(!selfTest&&initialized&&(Native.cp_record_active()!=0||Native.cp_virtual_active()!=0)
    &&L.Show(this,"Kayıt veya sanal kamera açık. Kapatılsın mı?","CamPort.Client",MessageBoxButtons.YesNo,MessageBoxIcon.Question)!=DialogResult.Yes){__.Cancel=true;return;}
   // The project is saved before cp_shutdown, and self-test runs never save, so test sources stay
   // out of the user's project file.
   closing=true;timer.Stop();tray.Visible=false;
   if(initialized){if(!selfTest)Save();Native.cp_shutdown();initialized=false;}tray.Dispose();});
  // Minimising hides the window and shows the tray icon; the tray's double-click and menu item
  // bring it back.
  Resize+=((_,__)=>{if(WindowState==FormWindowState.Minimized&&!selfTest&&minimizeToTray){tray.Visible=true;Hide();}});
  tray.DoubleClick+=((_,__)=>{Show();WindowState=FormWindowState.Normal;Activate();});var trayMenu=new ContextMenuStrip();
  trayMenu.Items.Add("CamPort.Client'i aç",null,((_,__)=>{Show();WindowState=FormWindowState.Normal;Activate();}));
  trayMenu.Items.Add("Çıkış",null,((_,__)=>Close()));tray.ContextMenuStrip=trayMenu;L.Apply(trayMenu);
  // F11 toggles full screen, Ctrl+S takes a snapshot through Guard so errors become dialogs, and
  // Escape only leaves full screen.
  KeyPreview=true;KeyDown+=(async(s,e)=>{if(e.KeyCode==Keys.F11){ToggleFullscreen();e.Handled=true;}
   if(e.Control&&e.KeyCode==Keys.S){await Guard(Snapshot);e.Handled=true;}
   if(e.KeyCode==Keys.Escape&&fullScreen)ToggleFullscreen();});
  // The language handler is removed on Disposed so it does not keep a disposed form alive.
  L.Changed+=LanguageChanged;Disposed+=((_,__)=>L.Changed-=LanguageChanged);
  ResumeLayout(true);
 }
 /// <summary>
 /// Resets the placeholder selection text only when nothing is selected, because the label
 /// otherwise shows a source name. It then redraws the status line and the tray menu.
 /// </summary>
 void LanguageChanged(object sender,EventArgs e){if(sources.SelectedItem==null)selection.Text=L.T("Kaynak seçilmedi");UpdateStatus();L.Apply(tray.ContextMenuStrip);}
 static Label Heading(string text){return new Label{Text=text,AutoSize=true,Font=new Font("Segoe UI",11,FontStyle.Bold),Margin=new Padding(0,18,0,10)};}
 /// <summary>
 /// Creates a styled button whose click action runs inside try/catch, so any exception from the
 /// action is shown through Error instead of escaping the event handler.
 /// </summary>
 Button Button(string text,Action click,bool accent=false){var b=new Button();StyleButton(b,text,accent);
  b.Click+=((_,__)=>{try{click();}catch(Exception ex){Error(ex);}});return b;}
 void StyleButton(Button b,string text,bool accent=false){b.Text=text;b.Height=36;b.Width=216;b.FlatStyle=FlatStyle.Flat;b.FlatAppearance.BorderSize=0;
  b.BackColor=accent?Color.FromArgb(47,111,237):Color.FromArgb(38,46,59);b.ForeColor=Color.White;
  b.Margin=new Padding(0,0,0,8);b.Cursor=Cursors.Hand;}
 /// <summary>
 /// Starts the engine for the current canvas size and fps, shutting it down again if cp_init fails.
 /// It then recreates the project's sources one by one. A source that throws is reported and
 /// dropped from project.Sources, and the next one takes its index (loaded.Count), so later engine
 /// indexes still match list positions. For example, if the second of three sources fails, the
 /// third is applied at index 1. The list, timer and status are refreshed afterwards.
 /// </summary>
 void Initialize(){Directory.CreateDirectory(Storage.Folder);string obsDll=Path.Combine(appDir,"camport-obs.dll"),dataDir=Path.Combine(appDir,"data");try{Native.Check(Native.cp_init(preview.Handle,Native.Utf8(root),Native.Utf8(obsDll),Native.Utf8(dataDir),Native.Utf8(Storage.Folder),project.Width,project.Height,project.Fps));}catch{Native.cp_shutdown();throw;}Diagnostics.Log("INFO","Engine initialized " + project.Width + "x" + project.Height + " @ " + project.Fps);initialized=true;Native.cp_resize(preview.Width,preview.Height);var problems=new System.Collections.Generic.List<string>();var loaded=new System.Collections.Generic.List<Source>();foreach(var s in project.Sources){try{Create(s);Apply(loaded.Count,s);loaded.Add(s);}catch(Exception ex){problems.Add(s.Name+": "+ex.Message);}}project.Sources=loaded;RefreshList(0);timer.Start();UpdateStatus();if(problems.Count>0)L.Show(this,string.Join("\n",problems),"Yüklenemeyen kaynaklar");}
 /// <summary>
 /// For a phone source on USB (selected_device is not "wifi"), a forward is set up on the video
 /// port plus one before the engine source is created; with the default 4747 that is 4748. The
 /// settings dictionary is passed to cp_add as JSON.
 /// </summary>
 void Create(Source s){if(s.Type=="camport_source"&&s.Value("selected_device","wifi")!="wifi")Devices.ForwardJpeg(s.Value("selected_device",""),int.Parse(s.Value("port","4747"))+1);Native.Check(Native.cp_add(Native.Utf8(s.Type),Native.Utf8(s.Name),Native.Utf8(Storage.Json.Serialize(s.Settings))));}
 /// <summary>
 /// Sends visibility, transform and volume for the source at index. The colour filter is sent only
 /// when some filter value is set, so unfiltered sources do not get a filter call.
 /// </summary>
 void Apply(int index,Source s=null){if(s==null)s=project.Sources[index];Native.cp_visible(index,s.Visible?1:0);
  Native.cp_transform(index,s.X,s.Y,s.Width,s.Height,s.Rotation,s.Mirror?1:0,s.CropLeft,s.CropTop,s.CropRight,s.CropBottom);
  Native.cp_volume(index,s.Volume,s.Muted?1:0);
  if(s.Brightness!=0||s.Contrast!=0||s.Saturation!=0||s.Chroma)Native.cp_filter(index,s.Brightness,s.Contrast,s.Saturation,s.Chroma?1:0);}
 /// <summary>
 /// Adds a new source after all existing ones, with a limit of 32 sources.
 /// </summary>
 void Add(Source s){if(project.Sources.Count>=32)throw new InvalidOperationException("En fazla 32 kaynak eklenebilir.");
  // Duplicate names get a counter suffix: adding "Camera" when "Camera" and "Camera 2" exist gives
  // "Camera 3".
  string baseName=s.Name;int number=2;while(project.Sources.Any(x=>x.Name==s.Name))s.Name=baseName+" "+(number++);
  Diagnostics.Log("INFO","Add source type="+s.Type);
  // New sources are sized to the full canvas. Create runs before the source joins the list, so a
  // failed engine add leaves the project unchanged.
  s.Width=project.Width;s.Height=project.Height;Create(s);project.Sources.Add(s);Apply(project.Sources.Count-1);RefreshList(project.Sources.Count-1);Save();}
 /// <summary>
 /// Returns the project source behind the list selection and throws a user message when nothing is
 /// selected. Several actions call it only for that check.
 /// </summary>
 Source Selected(){if(sources.SelectedIndex<0)throw new InvalidOperationException("Önce bir kaynak seçin.");return project.Sources[sources.SelectedIndex];}
 /// <summary>
 /// Rebuilds the list from project.Sources and clamps the requested index. With 3 items, a request
 /// for 5 selects 2, and a request for -1 selects 0. The mixer is rebuilt as well.
 /// </summary>
 void RefreshList(int selected){sources.Items.Clear();foreach(var s in project.Sources)sources.Items.Add(s);
  if(sources.Items.Count>0)sources.SelectedIndex=Math.Max(0,Math.Min(selected,sources.Items.Count-1));RebuildMixer();}
 /// <summary>
 /// A failed save is shown in the status bar and does not throw, so the change already made in the
 /// engine stays in place.
 /// </summary>
 void Save(){try{Storage.Save(savedPath,project);}catch(Exception ex){status.Text="Proje kaydedilemedi: "+ex.Message;}}
 /// <summary>
 /// Asks for phone connection details, prefilled from a discovered device or with defaults when
 /// device is null, and adds a phone source.
 /// </summary>
 void Phone(Device device){using(var f=new Fields("Telefon bağlantısı")){
  f.TextField("name","Kaynak adı",device==null?L.T("CamPort Telefon"):device.Name);
  f.TextField("host","Telefondaki Wi-Fi IP",device==null?"":device.Host);
  f.Number("port","Video portu (kontrol değil)",device==null?4747:device.Port,1024,65534,0);f.TextField("serial","USB seri no (isteğe bağlı)",device==null?"":(device.Serial??""));
  f.Choice("resolution","Çözünürlük",new[]{"640x480","1280x720","1920x1080","2560x1440","3840x2160"},"1920x1080");
  f.Choice("codec","Video codec",new[]{"avc","jpg"},"avc");f.Check("reconnect","Otomatik yeniden bağlan",true);
  f.Check("unbuffered","Düşük gecikme",true);
  if(f.ShowDialog(this)!=DialogResult.OK)return;
  string host=f.Str("host"),serial=f.Str("serial");
  // The host must be a name or an IPv4 address; CheckHostName returns Unknown for invalid input,
  // and IPv6 is rejected as well.
  if(string.IsNullOrWhiteSpace(f.Str("name"))||Uri.CheckHostName(host)==UriHostNameType.Unknown||Uri.CheckHostName(host)==UriHostNameType.IPv6)throw new InvalidOperationException("Geçerli bir kaynak adı ve IPv4 / sunucu girin.");
  // The USB serial may contain only letters, digits and the characters . _ - : and an empty serial
  // means Wi-Fi.
  if(serial.Any(c=>!(char.IsLetterOrDigit(c)||c=='.'||c=='_'||c=='-'||c==':')))throw new InvalidOperationException("Geçersiz USB seri numarası.");
  int port=(int)f.Num("port");
  // When a USB phone is added, its port must not be used by another USB phone source, because each
  // forward is set up on that port plus one.
  if(serial.Length>0&&project.Sources.Any(s=>s.Type=="camport_source"&&s.Value("selected_device","wifi")!="wifi"&&s.Value("port","")==port.ToString()))throw new InvalidOperationException("İkinci USB telefon için farklı bir port kullanın ve mobil uygulamada da aynı portu ayarlayın.");
  // Audio is switched off and the source keeps running while hidden; an empty serial is stored as
  // "wifi".
  Add(new Source{Name=f.Str("name"),Settings=new System.Collections.Generic.Dictionary<string,object>{{"ip_address",host},{"port",port},{"selected_device",serial.Length==0?"wifi":serial},{"resolution",f.Str("resolution")},{"codec",f.Str("codec")},{"auto_reconnect",f.Bool("reconnect")},{"unbuffered",f.Bool("unbuffered")},{"audio_enabled",false},{"deactivate_when_hidden",false}}});
 }}
 /// <summary>
 /// Adds a non-phone source. The chosen type label selects the engine source type and its settings;
 /// image and video types also ask for a file and return quietly if that dialog is cancelled.
 /// </summary>
 void AddOther(){using(var f=new Fields("Kaynak ekle")){f.Choice("type","Kaynak türü",new[]{"Görüntü / logo","Video dosyası","Metin","Mikrofon","Sistem sesi","Ekran"},"Görüntü / logo");
   f.TextField("name","Kaynak adı",L.T("Yeni kaynak"));f.TextField("text","Metin içeriği","CamPort");
   if(f.ShowDialog(this)!=DialogResult.OK)return;var s=new Source{Name=f.Str("name")};if(string.IsNullOrWhiteSpace(s.Name))throw new InvalidOperationException("Kaynak adı boş olamaz.");
   // Images are stored under "file" and videos under "local_file", and videos are also marked as
   // local and looping.
   switch(f.Str("type")){case "Görüntü / logo":case "Video dosyası":bool image=f.Str("type")=="Görüntü / logo";using(var dialog=new OpenFileDialog{Filter=image?L.T("Görüntü|*.png;*.jpg;*.jpeg;*.bmp;*.gif"):L.T("Video|*.mp4;*.mkv;*.mov;*.webm;*.avi")}){if(dialog.ShowDialog(this)!=DialogResult.OK)return;s.Type=image?"image_source":"ffmpeg_source";s.Settings[image?"file":"local_file"]=dialog.FileName;if(!image){s.Settings["is_local_file"]=true;s.Settings["looping"]=true;}}break;
    // Text sources get a default font dictionary of 72-point Segoe UI.
    case "Metin":s.Type="text_gdiplus_v3";s.Settings["text"]=f.Str("text");s.Settings["font"]=new System.Collections.Generic.Dictionary<string,object>{{"face","Segoe UI"},{"size",72},{"flags",1}};break;
    case "Mikrofon":s.Type="wasapi_input_capture";s.Settings["device_id"]="default";break;
    case "Sistem sesi":s.Type="wasapi_output_capture";s.Settings["device_id"]="default";break;
    case "Ekran":s.Type="monitor_capture";s.Settings["monitor"]=0;s.Settings["capture_cursor"]=true;break;}
   Add(s);
  }}
 /// <summary>
 /// Removes the source at the selected index from the engine first, then from the project, then
 /// reselects the same position (clamped by RefreshList).
 /// </summary>
 void Remove(){Selected();int i=sources.SelectedIndex;Native.cp_remove(i);project.Sources.RemoveAt(i);RefreshList(i);Save();}
 /// <summary>
 /// Moves the selected source one step up (-1) or down (+1); a move past either end does nothing.
 /// The engine is reordered with the same direction before the list changes, so indexes stay
 /// aligned.
 /// </summary>
 void Reorder(int direction){Selected();int a=sources.SelectedIndex,b=a+direction;if(b<0||b>=project.Sources.Count)return;Native.cp_order(a,direction);
  var s=project.Sources[a];project.Sources.RemoveAt(a);project.Sources.Insert(b,s);RefreshList(b);Save();}
 /// <summary>
 /// Edits the selected source's name, position, size, rotation, crop and colour filter in one
 /// dialog, then applies them to the engine.
 /// </summary>
 void Transform(){var s=Selected();using(var f=new Fields("Dönüştür ve filtrele · "+s.Name)){
   f.TextField("name","Ad",s.Name);f.Number("x","X",(decimal)s.X,-8192,8192,0);f.Number("y","Y",(decimal)s.Y,-8192,8192,0);f.Number("w","Genişlik",(decimal)s.Width,1,8192,0);f.Number("h","Yükseklik",(decimal)s.Height,1,8192,0);
   f.Number("rotation","Döndürme",(decimal)s.Rotation,-360,360,0);f.Check("mirror","Yatay aynala",s.Mirror);f.Number("cl","Soldan kırp",s.CropLeft,0,4096,0);f.Number("ct","Üstten kırp",s.CropTop,0,4096,0);f.Number("cr","Sağdan kırp",s.CropRight,0,4096,0);f.Number("cb","Alttan kırp",s.CropBottom,0,4096,0);f.Number("brightness","Parlaklık",(decimal)s.Brightness,-1,1,2);f.Number("contrast","Kontrast",(decimal)s.Contrast,-2,2,2);f.Number("saturation","Doygunluk",(decimal)s.Saturation,-1,5,2);f.Check("chroma","Yeşil perde",s.Chroma);
   if(f.ShowDialog(this)!=DialogResult.OK)return;
   // The new name must be non-empty and must not match any other source. The source itself is
   // excluded, so keeping the same name passes.
   if(string.IsNullOrWhiteSpace(f.Str("name"))||project.Sources.Any(x=>x!=s&&x.Name==f.Str("name")))throw new InvalidOperationException("Kaynak adı boş veya başka bir kaynakla aynı olamaz.");
   s.Name=f.Str("name");s.X=f.Num("x");s.Y=f.Num("y");s.Width=f.Num("w");s.Height=f.Num("h");s.Rotation=f.Num("rotation");s.Mirror=f.Bool("mirror");s.CropLeft=(int)f.Num("cl");s.CropTop=(int)f.Num("ct");s.CropRight=(int)f.Num("cr");s.CropBottom=(int)f.Num("cb");s.Brightness=f.Num("brightness");s.Contrast=f.Num("contrast");s.Saturation=f.Num("saturation");s.Chroma=f.Bool("chroma");
   // cp_filter is sent even when all filter values are zero, because Apply skips it in that case,
   // and without this call a filter set earlier would stay active.
   Apply(sources.SelectedIndex);Native.cp_filter(sources.SelectedIndex,s.Brightness,s.Contrast,s.Saturation,s.Chroma?1:0);RefreshList(sources.SelectedIndex);Save();}}
 /// <summary>
 /// Volume is stored as a fraction but edited as a percentage: 0.75 shows as 75, and an entered 150
 /// is stored as 1.5.
 /// </summary>
 void Volume(){var s=Selected();using(var f=new Fields("Ses · "+s.Name)){f.Number("volume","Ses (%)",(decimal)s.Volume*100,0,200,0);f.Check("muted","Sessiz",s.Muted);if(f.ShowDialog(this)!=DialogResult.OK)return;s.Volume=f.Num("volume")/100f;s.Muted=f.Bool("muted");Native.cp_volume(sources.SelectedIndex,s.Volume,s.Muted?1:0);Save();}}
 /// <summary>
 /// Lets the user pick a discovered device and opens the phone dialog prefilled with it.
 /// </summary>
 async Task Discover()
 {
  using (var f = new DevicePicker())
  {
   if (f.ShowDialog(this) == DialogResult.OK)
   {
    Phone(f.SelectedDevice);
   }
  }
  await Task.FromResult(0);
 }
 /// <summary>
 /// Returns the selected source if it is a phone source and throws a user message otherwise.
 /// </summary>
 Source PhoneSource(){Source s=Selected();if(s.Type!="camport_source")throw new InvalidOperationException("Telefon kaynağını seçin.");return s;}
 string Host(Source s){return s.Value("selected_device","wifi")=="wifi"?s.Value("ip_address",""):"127.0.0.1";}
 /// <summary>
 /// Sends a camera command as an HTTP PUT to the phone's video port plus one.
 /// </summary>
 async Task Remote(string command){var s=PhoneSource();int port=int.Parse(s.Value("port","4747"))+1;await Devices.Request(Host(s),port,"PUT","/v1/camera/"+command);status.Text="Telefon komutu uygulandı.";}
 /// <summary>
 /// Reads the phone name and battery info with two GETs on the same port and shows both in one
 /// message.
 /// </summary>
 async Task PhoneInfo(){var s=PhoneSource();int port=int.Parse(s.Value("port","4747"))+1;string name=await Devices.Request(Host(s),port,"GET","/v1/phone/name"),battery=await Devices.Request(Host(s),port,"GET","/v1/phone/battery_info");L.Show(this,name+L.T("\n\nPil: ")+battery,"Telefon bilgisi");}
 /// <summary>
 /// Toggles recording. Stopping disables the button until UpdateStatus sees that recording has
 /// ended, because the file is still being finalised.
 /// </summary>
 void Record(){Diagnostics.Log("INFO","Recording toggle");if(Native.cp_record_active()!=0){Native.cp_record_stop();recordButton.Enabled=false;status.Text="Kayıt dosyası tamamlanıyor…";return;}
  // File names carry a timestamp down to milliseconds, so rapid restarts do not reuse a name.
  // Setting recordingWasActive lets UpdateStatus report a recording error when the recording
  // stops.
  Directory.CreateDirectory(outputFolder);string name=Path.Combine(outputFolder,"CamPort-"+DateTime.Now.ToString("yyyyMMdd-HHmmss-fff")+".mkv");Native.Check(Native.cp_record(Native.Utf8(name)));recordingWasActive=true;UpdateStatus();}
 /// <summary>
 /// Asks the engine for one frame of the canvas and polls until it has copied one. cp_snapshot_end
 /// runs on success, on timeout and on failure.
 /// </summary>
 async Task<byte[]> CaptureFrame()
 {
  byte[] pixels;
  Native.cp_snapshot_begin();
  try
  {
   // Four bytes per pixel at canvas size; 1920x1080 gives 8,294,400 bytes.
   pixels = new byte[project.Width * project.Height * 4];
   // 40 tries 50 ms apart give the engine about two seconds to deliver a frame before the timeout.
   for (int i = 0; i < 40; i++)
   {
    await Task.Delay(50);
    if (Native.cp_snapshot_copy(pixels, pixels.Length) > 0)
    {
     return pixels;
    }
   }
   throw new TimeoutException("Ekran görüntüsü alınamadı.");
  }
  finally
  {
   Native.cp_snapshot_end();
  }
 }
 /// <summary>
 /// Writes a raw 32-bit frame of canvas size to a PNG. The bytes are copied unchanged, so they must
 /// already be in the Format32bppArgb memory order (blue, green, red, alpha).
 /// </summary>
 void WritePng(string path, byte[] pixels)
 {
  using (var image = new Bitmap(project.Width, project.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
  {
   var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height),
    System.Drawing.Imaging.ImageLockMode.WriteOnly, image.PixelFormat);
   try
   {
    // The copy fills the bitmap only when the buffer length equals width × height × 4, the size
    // CaptureFrame allocates.
    System.Runtime.InteropServices.Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
   }
   finally
   {
    image.UnlockBits(data);
   }
   image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
  }
 }
 /// <summary>
 /// Captures one frame and saves it as a timestamped PNG in the output folder.
 /// </summary>
 async Task Snapshot(){Directory.CreateDirectory(outputFolder);string path=Path.Combine(outputFolder,"CamPort-"+DateTime.Now.ToString("yyyyMMdd-HHmmss-fff")+".png");var pixels=await CaptureFrame();WritePng(path,pixels);status.Text="Kaydedildi: "+path;}
 /// <summary>
 /// Shows the settings dialog and applies the tray option and output folder right away. A changed
 /// canvas size or fps restarts the engine.
 /// </summary>
 void Settings(){using(var f=new Fields("Ayarlar",true)){
  f.Page("Genel");f.Note("Çalışma alanı","CamPort Studio · Türkçe · Koyu tema");f.Check("tray","Sistem tepsisine küçült",minimizeToTray);
  f.Page("Video");f.Choice("resolution","Tuval",new[]{"640x480","1280x720","1920x1080","2560x1440","3840x2160"},project.Width+"x"+project.Height);f.Choice("fps","FPS",new[]{"24","25","30","60"},project.Fps.ToString());
  f.Page("Genel");f.TextField("folder","Kayıt ve görüntü klasörü",outputFolder);f.FolderButton("folder");
  f.Page("Ses");f.Note("Ses biçimi","48 kHz · Stereo · AAC");f.Note("Ses kaynakları","Mikrofon ve sistem sesini Kaynaklar panelinden ekleyin.\nSes düzeylerini Ses Karıştırıcısı üzerinden ayarlayın.\nTelefon uygulaması henüz ses göndermiyor.");
  f.Page("Kısayollar");f.Note("F11","Tam ekran");f.Note("Ctrl + S","Ekran görüntüsü kaydet");f.Note("Esc","Tam ekrandan çık");
  f.Page("Gelişmiş");f.Note("Video işleyici","Direct3D 11");f.Note("Bağlantı","Wi-Fi / USB\nOtomatik yeniden bağlanma kaynak özelliklerindedir.");
  if(f.ShowDialog(this)!=DialogResult.OK)return;
  // Stored as "True" or "False", which the constructor reads back.
  minimizeToTray=f.Bool("tray");File.WriteAllText(Path.Combine(Storage.Folder,"tray.txt"),minimizeToTray.ToString());
  // The folder is made absolute and created before it is stored, so a bad path throws here and the
  // previous folder stays in use.
  string folder=Path.GetFullPath(f.Str("folder"));Directory.CreateDirectory(folder);outputFolder=folder;File.WriteAllText(Path.Combine(Storage.Folder,"output-folder.txt"),folder);
  // Resolution choices have the form "WIDTHxHEIGHT"; "1280x720" splits into 1280 and 720.
  string[] parts=f.Str("resolution").Split('x');int newW=int.Parse(parts[0]),newH=int.Parse(parts[1]),newFps=int.Parse(f.Str("fps"));
  if(newW!=project.Width||newH!=project.Height||newFps!=project.Fps){
    // The engine is restarted for new video settings, so an active recording or virtual camera
    // blocks the change.
    if(Native.cp_record_active()!=0||Native.cp_virtual_active()!=0){throw new InvalidOperationException("Video ayarlarını değiştirmeden önce kayıt ve sanal kamerayı durdurun.");}
    timer.Stop();Native.cp_shutdown();initialized=false;
    // Scales every source by the ratio of new to old canvas size so that the layout keeps its
    // proportions. From 1280x720 to 1920x1080 both factors are 1.5, and a source at X=100 with
    // width 640 moves to X=150 with width 960.
    foreach(var s in project.Sources){s.X*=(float)newW/project.Width;s.Y*=(float)newH/project.Height;s.Width*=(float)newW/project.Width;s.Height*=(float)newH/project.Height;}
    // The project is updated before Initialize, so cp_init receives the new size and fps.
    project.Width=newW;project.Height=newH;project.Fps=newFps;Initialize();
  }
  Save();
 }}
 /// <summary>
 /// Writes the current project to a file the user chooses; the engine is not touched.
 /// </summary>
 void Export(){using(var dialog=new SaveFileDialog{Filter=L.T("CamPort projesi|*.camport.json"),FileName="Studio.camport.json"})if(dialog.ShowDialog(this)==DialogResult.OK)Storage.Save(dialog.FileName,project);}
 /// <summary>
 /// Loads the file first, so a bad file throws before the running engine is stopped. It then
 /// restarts the engine on the imported project and makes it the saved project.
 /// </summary>
 void Import(){if(Native.cp_record_active()!=0||Native.cp_virtual_active()!=0)throw new InvalidOperationException("Önce kayıt ve sanal kamerayı durdurun.");using(var dialog=new OpenFileDialog{Filter=L.T("CamPort projesi|*.json")}){if(dialog.ShowDialog(this)!=DialogResult.OK)return;var loaded=Storage.Load(dialog.FileName);timer.Stop();Native.cp_shutdown();initialized=false;project=loaded;Initialize();Save();}}
 /// <summary>
 /// Entering full screen removes the border and maximises, remembering the previous window state;
 /// leaving restores the sizable border and that state.
 /// </summary>
 void ToggleFullscreen(){if(!fullScreen){previousState=WindowState;FormBorderStyle=FormBorderStyle.None;WindowState=FormWindowState.Maximized;}else{FormBorderStyle=FormBorderStyle.Sizable;WindowState=previousState;}fullScreen=!fullScreen;}
 /// <summary>
 /// Polls the engine and updates the button labels, summary and status line. It returns early while
 /// the engine is stopped.
 /// </summary>
 void UpdateStatus(){if(!initialized)return;bool recording=Native.cp_record_active()!=0,virt=Native.cp_virtual_active()!=0;
  // The record button is re-enabled only once recording has really stopped, which ends the
  // disabled period Record starts.
  recordButton.Text=recording?"Kaydı durdur":"Kaydı başlat";virtualButton.Text=virt?"Sanal kamerayı durdur":"Sanal kamerayı başlat";if(!recording)recordButton.Enabled=true;
  // The recording error is read only on the tick where recording goes from active to inactive, so
  // each stop is reported at most once.
  if(recordingWasActive&&!recording){string error=Native.Text(Native.cp_record_error());if(!string.IsNullOrEmpty(error))L.Show(this,error,"Kayıt hatası");}recordingWasActive=recording;
  // Counts the sources the engine reports ready, by index.
  summary.Text=project.Width+" × "+project.Height+"  /  "+project.Fps+" FPS";int ready=0;for(int i=0;i<project.Sources.Count;i++)if(Native.cp_source_ready(i)!=0)ready++;
  status.Text=(recording?L.T("● KAYIT   "):"")+(virt?L.T("● SANAL KAMERA   "):"")+string.Format(L.T("{0:F1} FPS   ·   {1} görüntü kaynağı hazır   ·   {2}"),Native.cp_fps(),ready,project.Sources.Count==0?L.T("Başlamak için telefon bağlayın"):"CamPort.Client");
 }
 /// <summary>
 /// Logs the full exception and shows only its message to the user.
 /// </summary>
 void Error(Exception ex){Diagnostics.Log("ERROR",ex.ToString());L.Show(this,ex.Message,"CamPort.Client",MessageBoxButtons.OK,MessageBoxIcon.Error);}
 /// <summary>
 /// Runs an async action and routes any exception to Error; used by the async button and key
 /// handlers so exceptions do not escape async void handlers.
 /// </summary>
 async Task Guard(Func<Task> action){try{await action();}catch(Exception ex){Error(ex);}}
 /// <summary>
 /// End-to-end check run in self-test mode. Each step changes the engine, reads back a frame or a
 /// file, and throws on mismatch; the Shown handler turns the exception into the failure file.
 /// Artifacts are written to test-artifacts, and result.txt is written only when every step passes.
 /// </summary>
 async Task SelfTest()
 {
   string art=Path.Combine(appDir,"test-artifacts");Directory.CreateDirectory(art);
   // A 320x180 solid image in RGB (20,200,80) serves as the input, so a rendered pixel can be
   // checked by colour.
   string img=Path.Combine(art,"input.png");using(var b=new Bitmap(320,180)){using(var g=Graphics.FromImage(b))g.Clear(Color.FromArgb(20,200,80));b.Save(img,System.Drawing.Imaging.ImageFormat.Png);}
   Add(new Source{Name="Test image",Type="image_source",Settings=new System.Collections.Generic.Dictionary<string,object>{{"file",img}}});
   // Add sizes the image to the whole canvas, so the centre pixel should be green. Its byte offset
   // is (row × width + column) × 4; at 1920x1080 that is (540 × 1920 + 960) × 4 = 4,151,040.
   await Task.Delay(1000);var px=await CaptureFrame();int i=(project.Height/2*project.Width+project.Width/2)*4;
   // With the blue, green, red byte order, i+1 is green and i+2 is red; the input is green 200 and
   // red 80.
   if(px[i+1]<140||px[i+2]>80)throw new Exception("Rendered image pixel verification failed: "+px[i]+","+px[i+1]+","+px[i+2]);
   WritePng(Path.Combine(art,"preview.png"),px);
   // Source transform: a half-size source leaves the lower right quarter empty.
   Native.cp_transform(0,0,0,project.Width/2,project.Height/2,0,0,0,0,0,0);
   await Task.Delay(250);px=await CaptureFrame();
   // Offset of the point at three quarters of width and height, which lies outside the half-size
   // source; at 1920x1080 it is (810 × 1920 + 1440) × 4 = 6,226,560.
   int i2=(project.Height*3/4*project.Width+project.Width*3/4)*4;
   // A low green value there means the source no longer covers that area.
   if(px[i2+1]>40)throw new Exception("Source transform did not shrink the image.");
   // Saturation filter makes the bright green grayscale.
   Apply(0);if(Native.cp_filter(0,0,0,-1,0)==0)throw new Exception("Color filter is unavailable.");
   await Task.Delay(250);px=await CaptureFrame();
   // Saturation -1 should remove colour, so green and red at the centre must be within 15 of each
   // other.
   if(Math.Abs(px[i+1]-px[i+2])>15)throw new Exception("Saturation filter did not produce grayscale.");
   Native.cp_filter(0,0,0,0,0);
   using(var bmp=new Bitmap(Width,Height)){DrawToBitmap(bmp,new Rectangle(0,0,Width,Height));bmp.Save(Path.Combine(art,"interface.png"),System.Drawing.Imaging.ImageFormat.Png);}
   // Shrinks the window to its minimum size and lets the layout settle, so the header can be
   // checked at its tightest.
   Size original=Size;Size=MinimumSize;PerformLayout();await Task.Delay(100);
   Control title=Controls.Find("BrandTitle",true)[0],subtitle=Controls.Find("BrandSubtitle",true)[0];
   // The subtitle must start below the title and fit inside its container.
   if(title.Bottom>subtitle.Top||subtitle.Bottom>subtitle.Parent.ClientSize.Height)throw new Exception("Header overlaps at minimum size.");
   using(var bmp=new Bitmap(Width,Height)){DrawToBitmap(bmp,new Rectangle(0,0,Width,Height));bmp.Save(Path.Combine(art,"interface-minimum.png"),System.Drawing.Imaging.ImageFormat.Png);}
   Size=original;
   // With the source hidden, the centre pixel must lose its green.
   Native.cp_visible(0,0);await Task.Delay(250);px=await CaptureFrame();
   if(px[i+1]>40)throw new Exception("Hidden source still visible.");
   Native.cp_visible(0,1);
   // MKV recording: about 2 seconds, then wait until the file is finalized.
   Native.Check(Native.cp_record(Native.Utf8(Path.Combine(art,"recording.mkv"))));await Task.Delay(2200);
   // Waits up to 60 × 100 ms, six seconds, for the engine to finish the file after the stop.
   Native.cp_record_stop();for(int wait=0;wait<60&&Native.cp_record_active()!=0;wait++)await Task.Delay(100);
   if(!File.Exists(Path.Combine(art,"recording.mkv")) || new FileInfo(Path.Combine(art,"recording.mkv")).Length<1000)throw new Exception("Recording file was not finalized.");
   // The virtual camera is started, checked and stopped again.
   Native.Check(Native.cp_virtual(1));await Task.Delay(250);if(Native.cp_virtual_active()==0)throw new Exception("Virtual camera did not start.");Native.cp_virtual(0);
   // Project roundtrip of image source settings.
   Storage.Save(Path.Combine(art,"project.json"),project);var loaded=Storage.Load(Path.Combine(art,"project.json"));if(loaded.Sources.Count!=1)throw new Exception("Project roundtrip failed.");
   // Real CamPort TCP contracts through an in-process phone.
   Native.cp_remove(0);project.Sources.Clear();
   // Re-encodes the test image as JPEG for the first mock phone run.
   byte[] jpeg;using(var image=new Bitmap(img)){using(var ms=new MemoryStream()){image.Save(ms,System.Drawing.Imaging.ImageFormat.Jpeg);jpeg=ms.ToArray();}}
   await TestPhone(jpeg,true);
   // The H264 payload is a prebuilt fixture file; without it the test fails with a message naming
   // the script that makes it.
   string fixture=Path.Combine(appDir,"test-fixtures","frame.h264");
   if(!File.Exists(fixture))throw new Exception("Missing H264 test fixture. Run tests/run.ps1.");
   await TestPhone(File.ReadAllBytes(fixture),false);
   File.WriteAllText(Path.Combine(art,"result.txt"),"PASS: D3D11 preview pixel, source transform, saturation filter, source visibility, PNG snapshot, H264/AAC MKV recording, virtual camera start/stop, project roundtrip, fragmented TCP JPEG fallback, reconnect, H264 phone decoding.\r\n");
   Close();
 }
 /// <summary>
 /// Adds a phone source that points at an in-process MockPhone serving the payload, waits for a
 /// frame and checks its centre pixel. The source is always removed in the finally block, so the
 /// next run again starts at index 0.
 /// </summary>
 async Task TestPhone(byte[] payload,bool reconnect)
 {
  using(var phone=new MockPhone(payload))
  {
   var source=new Source{Name="Protocol test",Settings=new System.Collections.Generic.Dictionary<string,object>{
    {"ip_address","127.0.0.1"},{"port",phone.Port},{"selected_device","wifi"},{"codec","avc"},
    {"resolution","1920x1080"},{"auto_reconnect",true},{"unbuffered",true}}};
   Add(source);
   try
   {
    // Waits up to 100 × 100 ms, ten seconds, for the engine to report the source ready.
    for(int i=0;i<100&&Native.cp_source_ready(0)==0;i++)await Task.Delay(100);
    var pixels=await CaptureFrame();int p=(project.Height/2*project.Width+project.Width/2)*4;
    if(pixels[p+1]<120||pixels[p+2]>90)throw new Exception("Phone frame pixel verification failed.");
    if(reconnect)
    {
     // The reconnect check waits up to ten seconds for the mock phone to see a second connection,
     // with auto_reconnect turned on in the settings.
     for(int i=0;i<100&&phone.Connections<2;i++)await Task.Delay(100);
     if(phone.Connections<2)throw new Exception("Phone did not reconnect.");
    }
    // Errors raised inside the mock phone surface here even when the frame check passed.
    if(phone.Failure!=null)throw new Exception(phone.Failure);
   }
   finally { Native.cp_remove(0);project.Sources.Clear();RefreshList(0); }
  }
 }
 /// <summary>
 /// Appends items to the help menu that open the log and crash folders and show version info.
 /// SetMenuText runs last so the new items also get white text.
 /// </summary>
 void AddDiagnosticsMenu(ToolStripMenuItem help)
 {
  help.DropDownItems.Add(new ToolStripSeparator());
  ToolStripMenuItem logs = new ToolStripMenuItem("Günlük Dosyaları");
  logs.DropDownItems.Add(
    "Günlük Dosyalarını Göster",
    null,
    delegate(object sender, EventArgs arguments) {
     try
     {
      Diagnostics.OpenFolder(Diagnostics.LogFolder);
     }
     catch(Exception exception)
     {
      Error(exception);
     }
    }
   );
  ToolStripMenuItem crashes = new ToolStripMenuItem("Çökme Raporları");
  crashes.DropDownItems.Add(
    "Çökme Raporlarını Göster",
    null,
    delegate(object sender, EventArgs arguments) {
     try
     {
      Diagnostics.OpenFolder(Diagnostics.CrashFolder);
     }
     catch(Exception exception)
     {
      Error(exception);
     }
    }
   );
  help.DropDownItems.Add(logs);
  help.DropDownItems.Add(crashes);
  help.DropDownItems.Add(
    "Hakkında",
    null,
    delegate(object sender, EventArgs arguments) {
     L.Show(
      this,
      L.T("CamPort Studio\nSürüm ") + GetType().Assembly.GetName().Version + L.T(
"\n\nGünlükler ve çökme raporları bu bilgisayarda saklanır.\nOtomatik olarak gönderilmez."),
      "Hakkında"
     );
    }
   );
  SetMenuText(help);
 }
 /// <summary>
 /// Recursively sets white text on a menu item and all of its dropdown items.
 /// </summary>
 void SetMenuText(ToolStripMenuItem item)
 {
  item.ForeColor=Color.White;
  foreach(ToolStripItem child in item.DropDownItems)
  {
   child.ForeColor=Color.White;
   if(child is ToolStripMenuItem)SetMenuText((ToolStripMenuItem)child);
  }
 }
 /// <summary>
 /// Builds the menu, the header with brand and main buttons, and the content grid of preview,
 /// toolbar and bottom docks; it also wires the list and mixer events. It runs before the engine
 /// exists, so none of this code calls Native.
 /// </summary>
 void BuildStudio()
 {
  BackColor=StudioTheme.Background;Text="CamPort Studio";MinimumSize=new Size(1000,700);
  var menu=new MenuStrip{BackColor=StudioTheme.Panel,ForeColor=ForeColor,Padding=new Padding(12,5,0,5)};
  var file=new ToolStripMenuItem("Dosya");
  file.DropDownItems.Add("Kayıt klasörünü aç",null,((_,__)=>{try{Directory.CreateDirectory(outputFolder);System.Diagnostics.Process.Start("explorer.exe","\""+Path.GetFullPath(outputFolder)+"\"");}catch(Exception ex){Error(ex);}}));
  file.DropDownItems.Add("Projeyi dışa aktar…",null,((_,__)=>{try{Export();}catch(Exception ex){Error(ex);}}));
  file.DropDownItems.Add("Projeyi içe aktar…",null,((_,__)=>{try{Import();}catch(Exception ex){Error(ex);}}));
  file.DropDownItems.Add("Ayarlar",null,((_,__)=>{try{Settings();}catch(Exception ex){Error(ex);}}));
  file.DropDownItems.Add("Çıkış",null,((_,__)=>Close()));
  var view=new ToolStripMenuItem("Görünüm");view.DropDownItems.Add("Tam ekran    F11",null,((_,__)=>ToggleFullscreen()));
  var lang=new ToolStripMenuItem("Dil");
  foreach(var item in new[]{new[]{"tr","Türkçe"},new[]{"en","English"},new[]{"es","Español"}})
  {
   // Each language entry keeps its code in Tag, and the entry for the current language starts
   // checked.
   string code=item[0];ToolStripMenuItem langItem=new ToolStripMenuItem(item[1],L.Flag(code)){Tag=code,Checked=L.Language==code};
   langItem.Click+=((_,__)=>{try{L.SetLanguage(code);}catch(Exception ex){Error(ex);}});lang.DropDownItems.Add(langItem);
  }
  SetMenuText(lang);
  var help=new ToolStripMenuItem("Yardım");
  help.DropDownItems.Add("Bağlantı rehberi",null,((_,__)=>L.Show(this,"Telefonda CamPort uygulamasını açın.\nWi-Fi: Telefon ve bilgisayarı aynı ağa bağlayın.\nUSB: USB hata ayıklamayı açın ve bilgisayara izin verin.\nCihaz ekle ile arayın veya Wi-Fi IP adresini girin.","CamPort bağlantı rehberi")));
  AddDiagnosticsMenu(help);
  SetMenuText(file);SetMenuText(view);
  menu.Renderer=new StudioMenuRenderer();menu.Items.AddRange(new ToolStripItem[]{file,view,lang,help});MainMenuStrip=menu;

  // Header: logo + title + primary actions always visible.
  var header=new Panel{Name="StudioHeader",Dock=DockStyle.Top,Height=82,BackColor=StudioTheme.Panel,Padding=new Padding(16,8,16,8)};
  // The 60-pixel first column holds the logo and the second takes the rest for the title stack;
  // SelfTest finds the two labels by their names.
  var brand=new TableLayoutPanel{Dock=DockStyle.Left,Width=400,ColumnCount=2,RowCount=1,Margin=Padding.Empty};
  brand.RowStyles.Add(new RowStyle(SizeType.Percent,100));brand.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,60));brand.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
  brand.Controls.Add(new PictureBox{Image=StudioTheme.Logo(),SizeMode=PictureBoxSizeMode.Zoom,Dock=DockStyle.Fill,Margin=new Padding(0,4,10,4)},0,0);
  var titleStack=new FlowLayoutPanel{Dock=DockStyle.Fill,FlowDirection=FlowDirection.TopDown,WrapContents=false,Padding=new Padding(0,2,0,0)};
  titleStack.Controls.Add(new Label{Name="BrandTitle",Text="CamPort",AutoSize=true,Margin=Padding.Empty,Font=new Font("Segoe UI Semibold",19)});
  titleStack.Controls.Add(new Label{Name="BrandSubtitle",Text="STUDIO  /  TELEFONUNDAN STÜDYONA",AutoSize=true,Margin=new Padding(2,2,0,0),Font=new Font("Segoe UI",8),ForeColor=StudioTheme.Muted});
  brand.Controls.Add(titleStack,1,0);header.Controls.Add(brand);
  var primary=new FlowLayoutPanel{Dock=DockStyle.Right,Width=475,FlowDirection=FlowDirection.RightToLeft,Padding=new Padding(0,5,0,0)};
  // Toggles the virtual camera against its current engine state and refreshes the labels without
  // waiting for the next timer tick.
  StyleButton(virtualButton,"Sanal kamerayı başlat",true);virtualButton.Width=180;virtualButton.Click+=((_,__)=>{try{Native.Check(Native.cp_virtual(Native.cp_virtual_active()==0?1:0));UpdateStatus();}catch(Exception ex){Error(ex);}});
  StyleButton(recordButton,"Kaydı başlat",false);recordButton.Width=125;recordButton.Click+=((_,__)=>{try{Record();}catch(Exception ex){Error(ex);}});primary.Controls.Add(virtualButton);primary.Controls.Add(recordButton);
  // The snapshot runs through its own async handler wrapped in Guard.
  var snapshot=Button("Fotoğraf",()=>{},false);snapshot.Width=100;snapshot.Click+=(async(_,__)=>await Guard(Snapshot));primary.Controls.Add(snapshot);
  header.Controls.Add(primary);

  // Content grid.
  var layout=new TableLayoutPanel{Dock=DockStyle.Fill,RowCount=3,ColumnCount=1,Padding=new Padding(12,10,12,0)};
  // Preview takes all remaining height; the toolbar row is fixed at 46 pixels and the bottom docks
  // at 205.
  layout.RowStyles.Add(new RowStyle(SizeType.Percent,100));layout.RowStyles.Add(new RowStyle(SizeType.Absolute,46));layout.RowStyles.Add(new RowStyle(SizeType.Absolute,205));
  preview.BackColor=Color.FromArgb(17,18,20);layout.Controls.Add(preview,0,0);
  var toolbar=new FlowLayoutPanel{Dock=DockStyle.Fill,BackColor=StudioTheme.Panel,Padding=new Padding(8,3,0,0),WrapContents=false};
  selection.Text=L.T("Kaynak seçilmedi");toolbar.Controls.Add(selection);
  foreach(var item in new[]{Button("Özellikler",SourceProperties),Button("Dönüştür / Filtreler",Transform),Button("Telefon kontrolleri",PhoneControls)})
  {item.Width=155;item.Height=32;item.Margin=new Padding(4,0,0,0);toolbar.Controls.Add(item);}
  layout.Controls.Add(toolbar,0,1);

  var bottom=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=2,Margin=Padding.Empty};
  bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));bottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));
  var sourceDock=DockPanel("KAYNAKLAR");
  sources.BackColor=StudioTheme.Background;sources.Font=new Font("Segoe UI",10);sources.ItemHeight=32;
  sources.DrawMode=DrawMode.OwnerDrawFixed;
  // Owner drawing fills the row with a highlight colour when selected and draws the item's
  // ToString text with an ellipsis, so long names fit the row.
  sources.DrawItem+=((sender,e)=>{if(e.Index<0)return;using(var bk=new SolidBrush((e.State&DrawItemState.Selected)!=0?Color.FromArgb(52,69,89):StudioTheme.Background))e.Graphics.FillRectangle(bk,e.Bounds);TextRenderer.DrawText(e.Graphics,sources.Items[e.Index].ToString(),sources.Font,new Rectangle(e.Bounds.X+10,e.Bounds.Y,e.Bounds.Width-12,e.Bounds.Height),ForeColor,TextFormatFlags.EndEllipsis|TextFormatFlags.VerticalCenter);});
  var listButtons=new FlowLayoutPanel{Dock=DockStyle.Bottom,Height=42,WrapContents=false};
  var addButton=Button("+ Cihaz ekle",()=>{},false);addButton.Click+=(async(_,__)=>await Guard(Discover));addButton.Width=115;listButtons.Controls.Add(addButton);
  // Single-character arrow buttons get width 28 and the others 75. The visibility button flips the
  // flag, applies it to the engine by index and saves.
  foreach(var item in new[]{Button("+ Diğer",AddOther),Button("− Kaldır",Remove),Button("Görünürlük",(()=>{var s=Selected();s.Visible=!s.Visible;Apply(sources.SelectedIndex);RefreshList(sources.SelectedIndex);Save();})),Button("↑",(()=>Reorder(-1))),Button("↓",(()=>Reorder(1)))})
  {item.Width=item.Text.Length<2?28:75;item.Margin=new Padding(3,0,0,0);listButtons.Controls.Add(item);}
  // BringToFront puts the list ahead of the bottom button strip in docking order, so it fills only
  // the space that strip leaves.
  sourceDock.Controls.Add(sources);sourceDock.Controls.Add(listButtons);sources.BringToFront();bottom.Controls.Add(sourceDock,0,0);
  var mixerDock=DockPanel("SES KARIŞTIRICISI");
  mixerDock.Controls.Add(mixer);mixer.BringToFront();
  bottom.Controls.Add(mixerDock,1,0);layout.Controls.Add(bottom,0,2);
  status.BackColor=StudioTheme.Panel;status.ForeColor=StudioTheme.Muted;status.Font=new Font("Segoe UI",9);
  // Docking is laid out from the back of the z-order to the front. Adding the menu last docks it
  // first at the top, then the header below it, then the status bar at the bottom, and the layout
  // fills what is left.
  Controls.Add(layout);Controls.Add(status);Controls.Add(header);Controls.Add(menu);
  // Shows the selected source name in the toolbar, or the placeholder when nothing is selected.
  sources.SelectedIndexChanged+=delegate { selection.Text = sources.SelectedItem==null?L.T("Kaynak seçilmedi"):((Source)sources.SelectedItem).Name; };
  sources.DoubleClick+=((_,__)=>{try{SourceProperties();}catch(Exception ex){Error(ex);}});
  // Volume strips follow the mixer width minus 24 pixels, but never narrower than 200.
  mixer.SizeChanged+=((_,__)=>{foreach(Control c in mixer.Controls)if(c is SourceVolumeControl)c.Width=Math.Max(200,mixer.ClientSize.Width-24);});
  RebuildMixer();
 }
 /// <summary>
 /// Creates a filled panel with a small caption label docked at the top; callers add their content
 /// afterwards.
 /// </summary>
 Panel DockPanel(string title){var p=new Panel{Dock=DockStyle.Fill,BackColor=StudioTheme.Panel,Margin=new Padding(0,4,4,0)};
  p.Controls.Add(new Label{Text=title,Dock=DockStyle.Top,Height=30,Padding=new Padding(10,0,0,0),TextAlign=ContentAlignment.MiddleLeft,ForeColor=StudioTheme.Muted,Font=new Font("Segoe UI Semibold",8)});return p;}
 /// <summary>
 /// Replaces the mixer contents with one volume control per source, or with a hint label when there
 /// are none.
 /// </summary>
 void RebuildMixer()
 {
  while(mixer.Controls.Count>0)mixer.Controls[0].Dispose();
  if(project.Sources.Count==0){mixer.Controls.Add(new Label{Text="Henüz kaynak yok\nMikrofon veya sistem sesi ekleyerek başlayın.",AutoSize=true,ForeColor=StudioTheme.Muted,Margin=new Padding(14,20,0,0)});return;}
  foreach(var source in project.Sources)
  {
   // The callback looks up the source's index when it runs, so it still addresses the right engine
   // slot after reordering. It sends volume only while the engine is running, but saves either
   // way.
   SourceVolumeControl c=new SourceVolumeControl(source,(()=>{if(initialized)Native.cp_volume(project.Sources.IndexOf(source),source.Volume,source.Muted?1:0);Save();}));c.Width=Math.Max(200,mixer.ClientSize.Width-24);mixer.Controls.Add(c);
  }
 }
 /// <summary>
 /// Opens a small dialog whose buttons send camera commands or read phone info for the selected
 /// source. The check that it is a phone source happens in PhoneSource, when a button is pressed.
 /// </summary>
 void PhoneControls(){
  Selected();using(var dialog=new StudioForm{Text="Telefon kontrolleri",Width=400,Height=320}){StudioTheme.Apply(dialog);
  var content=new FlowLayoutPanel{Dock=DockStyle.Fill,Padding=new Padding(20),FlowDirection=FlowDirection.TopDown};
  foreach(string[] item in new[]{new[]{"Kamerayı değiştir","switch"},new[]{"Flaş aç / kapat","torch_toggle"},new[]{"Otomatik odak","autofocus"}})
  {string command=item[1];var button=StudioTheme.Button(item[0],()=>{});button.Width=330;button.Click+=(async(_,__)=>await Guard(()=>Remote(command)));content.Controls.Add(button);}
  var info=StudioTheme.Button("Telefon bilgisi",()=>{});info.Width=330;info.Click+=(async(_,__)=>await Guard(PhoneInfo));content.Controls.Add(info);
  dialog.Controls.Add(content);dialog.ShowDialog(this);}
 }
 void SourceProperties()
 {
  // Sources that are not phone sources open the transform dialog instead.
  var s=Selected();if(s.Type!="camport_source"){Transform();return;}
  using(var f=new Fields("Kaynak özellikleri · "+s.Name)){
   f.TextField("name","Kaynak adı",s.Name);f.TextField("host","Wi-Fi IP",s.Value("ip_address",""));f.Number("port","Video portu",int.Parse(s.Value("port","4747")),1024,65534,0);
   f.Choice("resolution","Çözünürlük",new[]{"640x480","1280x720","1920x1080","2560x1440","3840x2160"},s.Value("resolution","1920x1080"));
   f.Choice("codec","Video formatı",new[]{"avc","jpg"},s.Value("codec","avc"));f.Check("reconnect","Otomatik yeniden bağlan",s.Value("auto_reconnect","True")=="True");f.Note("Bağlantı",s.Value("selected_device","wifi"));
   if(f.ShowDialog(this)!=DialogResult.OK)return;
   // Keeps the old name and a shallow copy of the settings, so a failed check can put them back.
   string oldName=s.Name;var old=new System.Collections.Generic.Dictionary<string,object>(s.Settings);
   s.Name=f.Str("name");s.Settings["ip_address"]=f.Str("host");s.Settings["port"]=(int)f.Num("port");s.Settings["resolution"]=f.Str("resolution");s.Settings["codec"]=f.Str("codec");s.Settings["auto_reconnect"]=f.Bool("reconnect");
   try
   {
    // If validation fails or the engine is busy, the old values are restored and the exception is
    // rethrown, so the project never keeps settings that were rejected.
    project.Validate();
    if(Native.cp_record_active()!=0||Native.cp_virtual_active()!=0)throw new InvalidOperationException("Özellikleri değiştirmeden önce kaydı ve sanal kamerayı durdurun.");
   }
   catch{s.Name=oldName;s.Settings=old;throw;}
   // New connection settings take effect only through a full engine restart, which recreates every
   // source from the project.
   timer.Stop();Native.cp_shutdown();initialized=false;Initialize();Save();
  }
 }
}

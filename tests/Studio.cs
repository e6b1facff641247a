using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Test helper: the studio window as the start makes it, in a fresh Storage.Folder, with clicks,
/// waits, and answers for the dialogs that it opens (each answer is tried on every tick until it
/// returns true; a dialog with no answer left is closed).
/// </summary>
sealed class Studio : IDisposable
{
 internal static readonly string Root=Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"../../../.."));
 internal readonly string Folder=Path.Combine(Path.GetTempPath(),"camport-"+Guid.NewGuid().ToString("N"));
 internal string Output=>Path.Combine(Folder,"out");
 internal Client Client;
 internal readonly List<string> Messages=new List<string>();
 readonly Queue<(bool message,Func<Form,bool> answer)> answers=new Queue<(bool,Func<Form,bool>)>();
 readonly System.Windows.Forms.Timer timer=new System.Windows.Forms.Timer{Interval=50};
 readonly HashSet<Form> done=new HashSet<Form>();
 readonly List<Process> processes=new List<Process>();
 Form current;
 DateTime since;

 internal Studio(string project=null,bool open=true)
 {
  SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
  Directory.CreateDirectory(Folder);Storage.Folder=Folder;File.WriteAllText(Path.Combine(Folder,"output-folder.txt"),Output);
  if(project!=null)File.WriteAllText(Path.Combine(Folder,"project.json"),project);
  L.Initialize(Folder);timer.Tick+=Tick;timer.Start();
  if(open)Open();
 }
 /// <summary>Every text that the status line has shown since the window opened.</summary>
 internal readonly List<string> StatusTexts=new List<string>();
 Label status;
 internal void Open(){Client=new Client(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"obs"),false);status=Client.Controls.OfType<Label>().First();status.TextChanged+=delegate{StatusTexts.Add(status.Text);};Client.Show();Pump();}
 /// <summary>
 /// Runs on each timer tick, also inside modal loops: the newest open dialog gets the next answer
 /// (a message box only one queued with Reply; it is recorded in Messages either way) or, with none
 /// for it, is closed.
 /// </summary>
 void Tick(object sender,EventArgs e)
 {
  var top=Application.OpenForms.Cast<Form>().LastOrDefault(f=>f!=Client&&f.Visible&&!done.Contains(f));
  if(top==null)return;
  var text=top.GetType().GetField("msgbox_text",BindingFlags.NonPublic|BindingFlags.Instance)?.GetValue(top);
  if(top!=current){current=top;since=DateTime.UtcNow;if(text!=null)Messages.Add(top.Text+": "+text);}
  // A dialog whose answer can't finish within 15 s is closed and the answers are dropped, so
  // the test fails on its assertions instead of hanging.
  if(DateTime.UtcNow-since>TimeSpan.FromSeconds(15)){answers.Clear();Messages.Add("Unanswered: "+top.Text);}
  if(answers.Count==0||answers.Peek().message!=(text!=null)){done.Add(top);top.BeginInvoke(new Action(top.Close));}
  else if(answers.Peek().answer(top)){answers.Dequeue();done.Add(top);}
 }
 /// <summary>Queues an answer for the next dialog; it is asked again on each tick until it returns true.</summary>
 internal Studio Answer(Func<Form,bool> answer){answers.Enqueue((false,answer));return this;}
 /// <summary>What the last Fields dialog showed in each field before Fill changed it.</summary>
 internal readonly Dictionary<string,string> Shown=new Dictionary<string,string>();
 /// <summary>Answers a Fields dialog: sets each key to its value, then presses Tamam.</summary>
 internal Studio Fill(params object[] pairs)=>Answer(f=>{var fields=(Dictionary<string,Control>)typeof(Fields).GetField("fields",BindingFlags.NonPublic|BindingFlags.Instance).GetValue(f);
  foreach(var field in fields)Shown[field.Key]=field.Value.Text;
  for(int i=0;i<pairs.Length;i+=2){var c=fields[(string)pairs[i]];object v=pairs[i+1];
   if(c is ComboBox box)box.SelectedItem=v;else if(c is CheckBox check)check.Checked=(bool)v;else if(c is StudioNumber n)n.Value=Convert.ToDecimal(v);else c.Text=(string)v;}
  Press(f,"Tamam");return true;});
 /// <summary>Answers a file dialog: types the path as the file name and presses Save or Open.</summary>
 internal Studio Choose(string path)=>Answer(f=>{All<ComboBox>(f).First(c=>c.GetType()==typeof(ComboBox)&&c.DropDownStyle==ComboBoxStyle.DropDown).Text=path;
  f.BeginInvoke(new Action(All<Button>(f).First(b=>b.Text=="Save"||b.Text=="Open").PerformClick));return true;});
 /// <summary>Presses a button of the next dialog and closes it; what the button started goes on.</summary>
 internal Studio Tap(string button)=>Answer(f=>{Press(f,button);f.BeginInvoke(new Action(f.Close));return true;});
 /// <summary>Answers DevicePicker: once its search has listed a matching phone, selects it and presses Bağlan.</summary>
 internal Studio Pick(Func<Device,bool> match)=>Answer(f=>{var list=Find<ListBox>(f);var device=list.Items.OfType<Device>().FirstOrDefault(match);
  if(device==null)return false;list.SelectedItem=device;Press(f,"Bağlan");return true;});
 /// <summary>Answers DevicePicker with Wi-Fi IP kullan once its search has ended.</summary>
 internal Studio UseWifiIp()=>Answer(f=>{if(!Find<Button>(f,"Listeyi yenile").Enabled)return false;Press(f,"Wi-Fi IP kullan");return true;});
 /// <summary>Presses a button of the next message box.</summary>
 internal Studio Reply(string button){answers.Enqueue((true,f=>{Press(f,button);return true;}));return this;}
 /// <summary>Presses the button with that text.</summary>
 internal static void Press(Control root,string text)=>root.BeginInvoke(new Action(Find<Button>(root,text).PerformClick));
 internal static T Find<T>(Control root,string text=null) where T:Control=>All<T>(root).FirstOrDefault(c=>text==null||c.Text.Replace("&","")==text)??throw new Exception(typeof(T).Name+" not found: "+text);
 internal static IEnumerable<T> All<T>(Control root) where T:Control{foreach(Control c in root.Controls){if(c is T t)yield return t;foreach(var d in All<T>(c))yield return d;}}
 internal void Click(string text){Find<Button>(Client,text).PerformClick();Pump();}
 internal void Menu(params string[] path){ToolStripItemCollection items=Client.MainMenuStrip.Items;ToolStripMenuItem item=null;
  foreach(var p in path){item=items.OfType<ToolStripMenuItem>().First(i=>i.Text==p);items=item.DropDownItems;}item.PerformClick();Pump();}
 internal ListBox List=>Find<ListBox>(Client);
 internal string[] Names=>List.Items.Cast<Source>().Select(s=>s.Name).ToArray();
 internal void Select(int index){List.SelectedIndex=index;Pump();}
 internal static void Key(Control control,Keys key){typeof(Control).GetMethod("OnKeyDown",BindingFlags.NonPublic|BindingFlags.Instance).Invoke(control,new object[]{new KeyEventArgs(key)});Pump();}
 internal static string Scene(params Source[] sources)=>Storage.Json.Serialize(new Project{Sources=sources.ToList()});
 internal static Source Text(string name)=>new Source{Name=name,Type="text_gdiplus_v3"};
 internal static Source Phone(string name,int port,string serial="wifi")=>new Source{Name=name,Settings=new Dictionary<string,object>{{"ip_address","127.0.0.1"},{"port",port},{"selected_device",serial}}};
 internal Project Saved=>Storage.Load(Path.Combine(Folder,"project.json"));
 internal string Status=>status.Text;
 internal static void Pump(){for(int i=0;i<5;i++){Application.DoEvents();Thread.Sleep(10);}}
 internal void Wait(Func<bool> condition,string what="condition"){var end=DateTime.UtcNow.AddSeconds(15);while(!condition()){Assert.True(DateTime.UtcNow<end,"Timed out waiting for "+what);Application.DoEvents();Thread.Sleep(20);}}
 /// <summary>Waits until the queued answers have all been used.</summary>
 internal void Answered()=>Wait(()=>answers.Count==0,"the dialogs");
 /// <summary>Starts a program from the repository (the stand-in phone, say); it is stopped at the end.</summary>
 internal Process Run(string file,string arguments){var p=Process.Start(new ProcessStartInfo(file,arguments){UseShellExecute=false,WorkingDirectory=Root,RedirectStandardOutput=true});processes.Add(p);return p;}
 /// <summary>
 /// Puts a wrapper for a stand-in in stubs/ first on PATH: it appends its arguments and what the
 /// stand-in prints to the returned log file, passes that output on, and ends as the stand-in ended.
 /// </summary>
 internal string Spy(string name){var dir=Path.Combine(Folder,"spy");Directory.CreateDirectory(dir);var log=Path.Combine(dir,name+".log");var script=Path.Combine(dir,name);
  File.WriteAllText(script,"#!/bin/sh\necho \"$*\" >> '"+log+"'\nout=$('"+Path.Combine(Root,"stubs",name)+"' \"$@\");code=$?\necho \"$out\" | tee -a '"+log+"'\nexit $code\n");Process.Start("chmod","+x '"+script+"'").WaitForExit();
  Environment.SetEnvironmentVariable("PATH",dir+":"+Environment.GetEnvironmentVariable("PATH"));return log;}
 public void Dispose()
 {
  if(Client!=null&&!Client.IsDisposed){Client.Close();Client.Dispose();}
  timer.Stop();timer.Dispose();Pump();
  foreach(var p in processes){try{p.Kill();}catch(Exception){}p.Dispose();}
  Environment.SetEnvironmentVariable("PATH",string.Join(":",Environment.GetEnvironmentVariable("PATH").Split(':').Where(d=>!d.StartsWith(Path.GetTempPath()+"camport-"))));
  L.Language="tr";
  try{Directory.Delete(Folder,true);}catch(Exception){}
 }
}

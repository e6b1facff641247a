/*
 * Checks each Project.Validate rule with its exact message, and that Storage never writes a
 * refused project. Also checks diagnostics crash notes and log rotation, the volume fader's key
 * steps, and the 32-source limit.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class RuleTests
{
 [Fact]
 public void ValidateRefusesEachBrokenRule()
 {
  // Each change breaks exactly one rule; adding 31 text sources makes 33, and adding another "A"
  // repeats a name.
  var cases=new(Action<Project> change,string message)[]{
   (p=>p.Fps=29,"Unsupported project video settings."),(p=>p.Width=1921,"Unsupported project video settings."),(p=>p.Height=4320,"Unsupported project video settings."),
   (p=>p.Sources=null,"A project supports at most 32 sources."),(p=>p.Sources.AddRange(Enumerable.Range(0,31).Select(i=>Studio.Text("S"+i))),"A project supports at most 32 sources."),
   (p=>p.Sources.Add(Studio.Text("A")),"Source names must be unique."),(p=>p.Sources[0].Name=" ","Source names must be unique."),
   (p=>p.Sources[0].Type="velvilio_source","Unsupported source type."),(p=>p.Sources[0].X=float.NaN,"Invalid source transform."),
   (p=>p.Sources[0].Volume=2.5f,"Invalid source dimensions or volume."),(p=>p.Sources[1].Settings["port"]=80,"Invalid phone port."),
   (p=>p.Sources[1].Settings["selected_device"]="bad serial","Invalid USB serial."),(p=>p.Sources[1].Settings["ip_address"]="::1","Invalid IPv4 host.")};
  foreach(var (change,message) in cases)
  {
   // A fresh project each time keeps the changes from piling up; validating it first shows the
   // base case passes.
   var project=new Project{Sources={Studio.Text("A"),Studio.Phone("P",4747)}};
   project.Validate();change(project);
   Assert.Equal(message,Assert.Throws<InvalidDataException>(()=>project.Validate()).Message);
  }
 }

 [Fact]
 public void StorageRefusesANullFileAndNeverWritesARefusedProject()
 {
  using var s=new Studio(open:false);
  string path=Path.Combine(s.Folder,"a.json"),other=Path.Combine(s.Folder,"b.json");
  // Mono's parser refuses a bare null itself; an empty file is what comes back as null there.
  File.WriteAllText(path,"null");Assert.ThrowsAny<Exception>(()=>Storage.Load(path));
  File.WriteAllText(path,"");Assert.Equal("Empty project.",Assert.Throws<InvalidDataException>(()=>Storage.Load(path)).Message);
  Storage.Save(path,new Project{Sources={Studio.Text("A")}});
  var refused=new Project{Fps=29};
  Assert.Throws<InvalidDataException>(()=>Storage.Save(path,refused));Assert.Throws<InvalidDataException>(()=>Storage.Save(other,refused));
  Assert.Equal("A",Storage.Load(path).Sources.Single().Name);
  // Neither refused save left a .tmp file or created the new target.
  Assert.False(File.Exists(other)||File.Exists(path+".tmp"));
 }

 [Fact]
 public void DiagnosticsNotesAnUnstoppedSessionAndKeepsOneLogBackup()
 {
  using var s=new Studio(open:false);
  // Starting twice without Stop is what leaves a crash note, and the note names the first
  // session's log.
  Diagnostics.Start(s.Folder);string first=Diagnostics.CurrentLog;
  Diagnostics.Start(s.Folder);
  Assert.Contains("App: "+first,File.ReadAllText(Diagnostics.PreviousCrash));
  // Both fills push the log past 5 MiB before a write; after the second, the ".1" backup starts
  // with 'y', so the 'x' backup was overwritten.
  foreach(char fill in "xy"){File.WriteAllText(Diagnostics.CurrentLog,new string(fill,5*1024*1024+1));Diagnostics.Log("INFO","after "+fill);}
  Assert.Equal('y',File.ReadAllText(Diagnostics.CurrentLog+".1")[0]);
  Assert.Contains("[INFO]",File.ReadAllText(Diagnostics.CurrentLog));
  Assert.Equal(2,Directory.GetFiles(Diagnostics.LogFolder,Path.GetFileName(Diagnostics.CurrentLog)+"*").Length);
  Diagnostics.Stop();
  Assert.False(File.Exists(Path.Combine(s.Folder,"session.active")));
 }

 [Fact]
 public void FaderKeysStepByDecibelsAndSnapToSilence()
 {
  using var fader=new VolumeFader();
  // End gives gain 2, about 6.02 dB, shown as 6.0; Home gives silence; Right from silence lands on
  // -59 dB, Left from there snaps back to 0; Down from gain 1 gives -1.0 dB.
  Studio.Key(fader,Keys.End);Assert.Equal((2f,"6.0 dB"),(fader.Gain,fader.DbText));
  Studio.Key(fader,Keys.Home);Assert.Equal((0f,"−∞ dB"),(fader.Gain,fader.DbText));
  Studio.Key(fader,Keys.Right);Assert.Equal("-59.0 dB",fader.DbText);
  Studio.Key(fader,Keys.Left);Assert.Equal(0f,fader.Gain);
  fader.Gain=1;Studio.Key(fader,Keys.Down);Assert.Equal("-1.0 dB",fader.DbText);
 }

 [Fact]
 public void AddStopsAtThirtyTwoSources()
 {
  using var s=new Studio(Studio.Scene(Enumerable.Range(0,32).Select(i=>Studio.Text("S"+i)).ToArray()));
  s.Fill("type","Metin","name","Fazla").Click("+ Diğer");
  Assert.Equal("CamPort.Client: En fazla 32 kaynak eklenebilir.",s.Messages.Single());
  Assert.Equal(32,s.Names.Length);Assert.Equal(32,s.Saved.Sources.Count);
 }
}

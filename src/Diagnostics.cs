/*
 * Keeps a per-session application log, writes crash reports and detects a previous session that
 * ended without a clean shutdown. Start must run first, since it sets the paths that Log, Report
 * and OpenFolder use. A marker file that Start writes and Stop deletes carries state between runs.
 * InstallHandlers sends UI-thread, domain and unobserved task exceptions to Report.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
static class Diagnostics {
  static readonly object gate=new object();
  static string marker;
  internal static string LogFolder {get;private set;}
  internal static string CrashFolder {get;private set;}
  internal static string CurrentLog {get;private set;}
  internal static string EngineLog {get;private set;}
  internal static string PreviousCrash {get;private set;}
  /// <summary>
  /// The session prefix is the UTC time to the millisecond plus the process id, so the app and
  /// engine logs of one run pair up.
  /// </summary>
  internal static void Start(string root){LogFolder=Path.Combine(root,"logs");CrashFolder=Path.Combine(root,"crashes");Directory.CreateDirectory(LogFolder);Directory.CreateDirectory(CrashFolder);string session=DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff")+"-"+Process.GetCurrentProcess().Id;CurrentLog=Path.Combine(LogFolder,session+"-app.log");EngineLog=Path.Combine(LogFolder,session+"-engine.log");marker=Path.Combine(root,"session.active");
    // A leftover marker means Stop was not reached last run, and the paths it recorded are copied
    // into the crash note.
    if(File.Exists(marker)){PreviousCrash=Path.Combine(CrashFolder,session+"-unexpected-exit.txt");File.WriteAllText(PreviousCrash,"Önceki oturum normal kapatılmadı. İşlemin sonlandırılması veya güç kesintisi de buna neden olabilir.\r\n"+File.ReadAllText(marker),Encoding.UTF8);}
    // Pruning keeps the 40 newest log files and the 20 newest crash files by last write time, and
    // rolled-over .1 files count toward the limit.
    File.WriteAllText(marker,"UTC: "+DateTime.UtcNow.ToString("O")+"\r\nApp: "+CurrentLog+"\r\nEngine: "+EngineLog,Encoding.UTF8);Prune(LogFolder,40);Prune(CrashFolder,20);Log("INFO","Start | version="+typeof(Diagnostics).Assembly.GetName().Version+" | OS="+Environment.OSVersion+" | CLR="+Environment.Version+" | x64="+Environment.Is64BitProcess);}
  static void Prune(string folder,int count){try{foreach(FileInfo file in new DirectoryInfo(folder).GetFiles().OrderByDescending(f=>f.LastWriteTimeUtc).Skip(count))file.Delete();}catch(Exception exception){Log("WARN","Log retention: "+exception.Message);}}
  /// <summary>
  /// Does nothing before Start. Above 5 MiB the log is renamed to .1, replacing any older .1, so a
  /// session keeps at most two app logs. All errors are swallowed, so logging never throws.
  /// </summary>
  internal static void Log(string level,string message){try{lock(gate){if(CurrentLog==null)return;FileInfo info=new FileInfo(CurrentLog);if(info.Exists&&info.Length>5*1024*1024L){string old=CurrentLog+".1";if(File.Exists(old))File.Delete(old);File.Move(CurrentLog,old);}File.AppendAllText(CurrentLog,DateTime.UtcNow.ToString("O")+" ["+level+"] [thread "+Thread.CurrentThread.ManagedThreadId+"] "+message+Environment.NewLine,Encoding.UTF8);}}catch{}}
  /// <summary>
  /// The random suffix keeps reports written in the same millisecond apart. Returns the report
  /// path, or null before Start or when the write fails.
  /// </summary>
  internal static string Report(Exception error,string origin){Log("ERROR",origin+": "+error);try{if(CrashFolder==null)return null;string file=Path.Combine(CrashFolder,DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff")+"-"+Guid.NewGuid().ToString("N").Substring(0,6)+"-managed.txt");File.WriteAllText(file,"CamPort crash report\r\nUTC: "+DateTime.UtcNow.ToString("O")+"\r\nOrigin: "+origin+"\r\nVersion: "+typeof(Diagnostics).Assembly.GetName().Version+"\r\nOS: "+Environment.OSVersion+"\r\nCLR: "+Environment.Version+"\r\nApp log: "+CurrentLog+"\r\nEngine log: "+EngineLog+"\r\n\r\n"+error,Encoding.UTF8);return file;}catch{return null;}}
  /// <summary>
  /// Thrown objects that are not Exceptions are wrapped so they can still be reported, and
  /// UI-thread errors end the process with code 1.
  /// </summary>
  internal static void InstallHandlers(){Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);Application.ThreadException+=delegate(object sender,ThreadExceptionEventArgs e){string file=Report(e.Exception,"UI thread");L.Show("Beklenmeyen bir hata oluştu. Uygulama kapatılacak.\n"+(file??"Rapor yazılamadı."),"CamPort",MessageBoxButtons.OK,MessageBoxIcon.Error);Environment.Exit(1);};AppDomain.CurrentDomain.UnhandledException+=delegate(object sender,UnhandledExceptionEventArgs e){Report(e.ExceptionObject as Exception??new Exception(Convert.ToString(e.ExceptionObject)),"Unhandled / terminating="+e.IsTerminating);};System.Threading.Tasks.TaskScheduler.UnobservedTaskException+=delegate(object sender,System.Threading.Tasks.UnobservedTaskExceptionEventArgs e){Report(e.Exception,"Unobserved task");e.SetObserved();};}
  internal static void Stop(){Log("INFO","Clean shutdown");try{if(marker!=null&&File.Exists(marker))File.Delete(marker);}catch{}}
  internal static void OpenFolder(string path){if(path==null)throw new InvalidOperationException("Günlük sistemi başlatılmadı.");Directory.CreateDirectory(path);Process.Start("explorer.exe","\""+path+"\"");}
}

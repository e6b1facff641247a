using System;
using System.IO;
using System.Windows.Forms;

namespace CamPortStudio
{
 /// <summary>
 /// The start: diagnostics first, then the language, the engine's own logs, and the studio window.
 /// </summary>
 static class Program
 {
  [STAThread]
  static void Main(string[] args)
  {
   Diagnostics.Start(Storage.Folder);
   Diagnostics.InstallHandlers();
   L.Initialize(Storage.Folder);
   string appDir=AppDomain.CurrentDomain.BaseDirectory;
   // The kernel32 loader calls exist only on Windows; there the engine is loaded from beside the exe.
   if(Environment.OSVersion.Platform==PlatformID.Win32NT){Native.SetDefaultDllDirectories(0x1000);Native.AddDllDirectory(appDir);Native.LoadLibraryEx(Path.Combine(appDir,"camport-engine.dll"),IntPtr.Zero,0x1100);}
   Native.cp_diagnostics(Diagnostics.EngineLog,Diagnostics.CrashFolder);
   bool selfTest=Array.IndexOf(args,"--self-test")>=0;
   if(Diagnostics.PreviousCrash!=null&&!selfTest)L.Show("Önceki oturum normal kapatılmadı. Ayrıntılar şu notta: "+Diagnostics.PreviousCrash,"CamPort",MessageBoxButtons.OK,MessageBoxIcon.Warning);
   Application.EnableVisualStyles();
   Application.SetCompatibleTextRenderingDefault(false);
   Application.Run(new Client(Path.Combine(appDir,"obs"),selfTest));
   Diagnostics.Stop();
  }
 }
}

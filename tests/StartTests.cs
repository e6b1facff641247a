/*
 * Opens the studio on its saved project and checks the status line, then runs the built executable
 * in self-test mode under Mono. Last, it checks that the mock phone serves a full stream to a
 * second client after an earlier one leaves early.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

public class StartTests
{
 [Fact]
 public void StudioOpensOnTheEngineWithTheSavedProject()
 {
  using(var studio=new Studio())
  {
   Assert.Equal("30.0 FPS   ·   0 görüntü kaynağı hazır   ·   Başlamak için telefon bağlayın",studio.Status);
  }
  // The image source counts as one video source ready.
  using(var studio=new Studio(Studio.Scene(new Source{Name="Logo",Type="image_source",Settings={{"file","logo.png"}}})))
  {
   Assert.Equal(new[]{"Logo"},studio.Names);
   Assert.StartsWith("30.0 FPS   ·   1 görüntü kaynağı hazır",studio.Status);
  }
 }

 [Fact]
 public void StartRunsTheSelfTestOnTheEngineAndEndsCleanly()
 {
  using var s=new Studio(open:false);
  string exe=Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"CamPort.Client.exe"),failure=Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"self-test-failure.txt");
  File.Delete(failure);
  // XDG_DATA_HOME points the child's local application data, and so its CamPort.Client folder,
  // into the test folder.
  var start=new ProcessStartInfo("mono","\""+exe+"\" --self-test"){UseShellExecute=false};start.EnvironmentVariables["XDG_DATA_HOME"]=s.Folder;
  // The test expects exit code 1 within 60 s, with the failure text written beside the executable.
  using(var program=Process.Start(start)){Assert.True(program.WaitForExit(60000));Assert.Equal(1,program.ExitCode);}
  Assert.StartsWith("System.Exception: Rendered image pixel verification failed",File.ReadAllText(failure));
  string data=Path.Combine(s.Folder,"CamPort.Client");
  Assert.EndsWith("Clean shutdown",File.ReadAllText(Directory.GetFiles(Path.Combine(data,"logs"),"*-app.log").Single()).Trim());
  Assert.False(File.Exists(Path.Combine(data,"session.active")));
 }

 [Fact]
 public void SelfTestPhoneServesTheNextClientAfterOneLeavesEarly()
 {
  using var phone=new MockPhone(new byte[300]);
  var hello=Encoding.ASCII.GetBytes("GET /v5/video/avc/1920x1080\n");
  // This client reads a single byte and disconnects mid-stream.
  using(var early=new TcpClient("127.0.0.1",phone.Port)){early.GetStream().Write(hello,0,hello.Length);early.GetStream().ReadByte();}
  using(var next=new TcpClient("127.0.0.1",phone.Port){ReceiveTimeout=5000})
  {
   next.GetStream().Write(hello,0,hello.Length);
   var received=new MemoryStream();next.GetStream().CopyTo(received);
   // 12 × (12 + 300) = 3744 bytes in all.
   Assert.Equal(12*(12+300),received.Length);
  }
  Assert.Equal(2,phone.Connections);
 }
}

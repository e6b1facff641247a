/*
 * Drives the device picker and the phone dialog through queued Studio answers, against a Python
 * phone stub on the network and an adb stub on PATH, then checks the source that lands in
 * project.json.
 */
using System.IO;
using System.Linq;
using Xunit;

public class PhoneTests
{
 [Fact]
 public void WifiPhoneAnnouncedOnTheNetworkIsListedAndAdded()
 {
  using var s=new Studio();
  // The stub announces itself on port 5747, and Pick keeps retrying until the picker lists it.
  s.Run("python3","stubs/phone.py --name \"Test Telefonu\" --port 5747");
  s.Pick(d=>d.Serial==null&&d.Port==5747).Fill().Click("+ Cihaz ekle");s.Answered();
  var source=s.Saved.Sources.Single();
  Assert.Equal(("Test Telefonu","camport_source","127.0.0.1","5747","wifi"),(source.Name,source.Type,source.Value("ip_address",""),source.Value("port",""),source.Value("selected_device","")));
  Assert.Equal(new[]{"Test Telefonu"},s.Names);
 }

 [Fact]
 public void UsbPhoneOfAdbIsListedAndAddedWithItsForward()
 {
  using var s=new Studio(open:false);
  // The spy goes onto PATH before the window opens, so every adb call the picker makes is logged.
  var log=s.Spy("adb");s.Open();
  s.Pick(d=>d.Serial=="CPSTUB0001").Fill().Click("+ Cihaz ekle");s.Answered();
  var source=s.Saved.Sources.Single();
  Assert.Equal(("CamPort Stub Phone","camport_source","CPSTUB0001","4747"),(source.Name,source.Type,source.Value("selected_device",""),source.Value("port","")));
  // The saved port is 4747 while the logged forward is on tcp:4748.
  Assert.Contains("-s CPSTUB0001 forward tcp:4748 tcp:4748",File.ReadAllLines(log));
 }

 [Fact]
 public void WifiIpOpensTheDialogEmptyAndAddsTheTypedHost()
 {
  using var s=new Studio();
  s.UseWifiIp().Fill("host","192.168.1.50").Click("+ Cihaz ekle");s.Answered();
  Assert.Equal(("CamPort Telefon","",""),(s.Shown["name"],s.Shown["host"],s.Shown["serial"]));
  Assert.Equal("192.168.1.50",s.Saved.Sources.Single().Value("ip_address",""));
 }

 [Fact]
 public void PhoneDialogRefusesIPv6ABadSerialAndASecondUsbPhoneOnOnePort()
 {
  // The scene already holds a USB phone on 4747; the third case offers another serial for that
  // same port.
  using var s=new Studio(Studio.Scene(Studio.Phone("USB",4747,"CPSTUB0001")));
  foreach(var (field,value,message) in new[]{("host","::1","Geçerli bir kaynak adı ve IPv4 / sunucu girin."),("serial","bad serial!","Geçersiz USB seri numarası."),
   ("serial","OTHER01","İkinci USB telefon için farklı bir port kullanın ve mobil uygulamada da aynı portu ayarlayın.")})
  {
   s.UseWifiIp().Fill("host","10.0.0.2",field,value).Click("+ Cihaz ekle");s.Answered();
   Assert.Equal("CamPort.Client: "+message,s.Messages.Last());
  }
  // None of the three refused entries reaches the project.
  Assert.Equal(new[]{"USB"},s.Saved.Sources.Select(x=>x.Name));
 }

 [Fact]
 public void PhoneControlsReachThePhoneAndOutliveItsAbsence()
 {
  using var s=new Studio(Studio.Scene(Studio.Phone("Telefon",5747)));
  s.Select(0);
  s.Tap("Telefon bilgisi").Click("Telefon kontrolleri");
  s.Wait(()=>s.Messages.Any(),"the error");
  Assert.StartsWith("CamPort.Client: Telefona ulaşılamadı: ",s.Messages.Single());
  var phone=s.Run("python3","stubs/phone.py --name \"Test Telefonu\" --port 5747 --battery 64");
  // The stub's first output line is read here, so the ReadLine at the torch check returns the
  // request line.
  phone.StandardOutput.ReadLine();
  s.Tap("Flaş aç / kapat").Click("Telefon kontrolleri");
  s.Wait(()=>s.StatusTexts.Contains("Telefon komutu uygulandı."),"the torch");
  Assert.Contains("PUT /v1/camera/torch_toggle",phone.StandardOutput.ReadLine());
  s.Tap("Telefon bilgisi").Click("Telefon kontrolleri");
  s.Wait(()=>s.Messages.Count==2,"the phone's answer");
  Assert.Equal("Telefon bilgisi: Test Telefonu\n\nPil: 64",s.Messages[1]);
 }
}

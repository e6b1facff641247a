using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Finds phones on Wi-Fi (their UDP announcements) and on USB (adb), sets up a USB phone's forward
/// and talks to a phone's HTTP control port.
/// </summary>
static class Devices
{
 /// <summary>
 /// Listens on UDP 4747 for about two seconds and sends nothing. Each announcement is a JSON object
 /// {"name": "...", "port": 4747}; one Device is kept per sender and port. A datagram that is not an
 /// announcement is skipped.
 /// </summary>
 internal static Task<List<Device>> Discover()=>Task.Run(()=>{var found=new List<Device>();var end=DateTime.UtcNow.AddSeconds(2);
  using(var udp=new UdpClient(new IPEndPoint(IPAddress.Any,4747)))
   for(int left;(left=(int)(end-DateTime.UtcNow).TotalMilliseconds)>0;){
    udp.Client.ReceiveTimeout=left;var from=new IPEndPoint(IPAddress.Any,0);byte[] data;
    try{data=udp.Receive(ref from);}catch(SocketException){break;}
    try{var o=Storage.Json.Deserialize<Dictionary<string,object>>(Encoding.UTF8.GetString(data));var d=new Device{Name=Convert.ToString(o["name"]),Host=from.Address.ToString(),Port=Convert.ToInt32(o["port"])};
     if(!found.Any(x=>x.Host==d.Host&&x.Port==d.Port))found.Add(d);}catch(Exception){}
   }
  return found;});
 /// <summary>
 /// One Device per "device" line of `adb devices -l`, named by its model: field with underscores
 /// as spaces (the serial when there is none).
 /// </summary>
 internal static Task<List<Device>> Usb()=>Task.Run(()=>{var found=new List<Device>();
  foreach(string line in Adb("devices -l").Split('\n')){string[] parts=line.Split(new[]{' ','\t','\r'},StringSplitOptions.RemoveEmptyEntries);if(parts.Length<2||parts[1]!="device")continue;
   string model=parts.FirstOrDefault(p=>p.StartsWith("model:"));found.Add(new Device{Name=model==null?parts[0]:model.Substring(6).Replace('_',' '),Host="127.0.0.1",Port=4747,Serial=parts[0]});}
  return found;});
 internal static void ForwardJpeg(string serial,int port){Adb("-s "+serial+" forward tcp:"+port+" tcp:"+port);}
 /// <summary>
 /// Runs adb from PATH and returns what it printed. A missing adb, or adb ending with an error,
 /// throws with adb's own error text.
 /// </summary>
 static string Adb(string arguments){Process adb;
  try{adb=Process.Start(new ProcessStartInfo("adb",arguments){UseShellExecute=false,RedirectStandardOutput=true,RedirectStandardError=true,CreateNoWindow=true});}
  catch(Exception ex){throw new InvalidOperationException("adb bulunamadı: "+ex.Message,ex);}
  using(adb){var output=adb.StandardOutput.ReadToEndAsync();string error=adb.StandardError.ReadToEnd().Trim();adb.WaitForExit();
   if(adb.ExitCode!=0)throw new InvalidOperationException(error.Length>0?error:output.Result.Trim());return output.Result;}}
 /// <summary>
 /// Sends one body-less request to http://host:port + path and returns the response body. A refused
 /// connection or an HTTP error status throws.
 /// </summary>
 internal static async Task<string> Request(string host,int port,string method,string path){var request=(HttpWebRequest)WebRequest.Create("http://"+host+":"+port+path);request.Method=method;if(method!="GET")request.ContentLength=0;
  try{using(var response=await request.GetResponseAsync())using(var reader=new StreamReader(response.GetResponseStream()))return await reader.ReadToEndAsync();}
  catch(WebException ex){throw new InvalidOperationException("Telefona ulaşılamadı: "+ex.Message,ex);}}
}

/*
 * A loopback TCP server that stands in for a phone, handling one client at a time on a background
 * task. Each client must send a line starting with the expected GET path within 2048 bytes. It
 * then receives 12 frames, each a 12-byte header with the payload length big-endian in bytes 8–11,
 * followed by the payload. Connections counts accepted handshakes, and Failure keeps the last
 * error unless the server is stopping.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>Protocol-compatible local phone fixture.</summary>
sealed class MockPhone:IDisposable
{
 /// <summary>
 /// Port 0 lets the OS choose a free port, which is exposed through Port.
 /// </summary>
 readonly TcpListener listener=new TcpListener(IPAddress.Loopback,0);
 readonly byte[] payload;
 volatile bool stopped;
 TcpClient active;
 readonly Task worker;
 internal int Port{get;private set;}
 internal int Connections;
 internal string Failure;
 internal MockPhone(byte[] frame)
 {
  payload=frame;listener.Start();Port=((IPEndPoint)listener.LocalEndpoint).Port;
  worker=Task.Run(Serve);
 }
 void Serve()
 {
  try{
   while(!stopped){using(var client=listener.AcceptTcpClient()){try{
    active=client;client.ReceiveTimeout=3000;client.SendTimeout=3000;client.NoDelay=true;
    using(var stream=client.GetStream()){
     var request=new MemoryStream();int c;
     // Reads up to the newline byte, so a trailing carriage return stays in the request but does
     // not affect StartsWith.
     while((c=stream.ReadByte())>=0&&c!=10){request.WriteByte((byte)c);if(request.Length>2048)throw new IOException("Oversized handshake.");}
     if(!Encoding.ASCII.GetString(request.ToArray()).StartsWith("GET /v5/video/avc/"))throw new IOException("Unexpected VelviLio handshake.");
     Interlocked.Increment(ref Connections);
     var header=new byte[12];int length=payload.Length;
     // For a 300-byte payload, bytes 8–11 are 0, 0, 1, 44, and bytes 0–7 stay zero.
     header[8]=(byte)(length>>24);header[9]=(byte)(length>>16);header[10]=(byte)(length>>8);header[11]=(byte)length;
     // Send enough complete frames for slow/asynchronous builds before closing the socket.
     for(int frame=0;frame<12&&!stopped;frame++){
      stream.Write(header,0,3);Thread.Sleep(2);stream.Write(header,3,9); // split header exercises TCP reassembly
      // A 300-byte payload goes out as 127, 127 and 46 bytes, with 40 ms between frames.
      for(int sent=0;sent<length;sent+=127)stream.Write(payload,sent,Math.Min(127,length-sent));Thread.Sleep(40);
     }
    }
   }catch(Exception ex){if(!stopped)Failure=ex.ToString();}} // a client that fails or leaves early ends only its own turn
    active=null;
   }
  }catch(Exception ex){if(!stopped)Failure=ex.ToString();}
 }
 public void Dispose()
 {
  // stopped is set first so the exceptions caused by stopping the listener and closing the client
  // are not recorded as Failure. The wait is limited to 4 seconds.
  stopped=true;listener.Stop();active?.Close();
  worker.Wait(4000);
 }
}

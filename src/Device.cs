/// <summary>
/// A phone found on Wi-Fi or USB. A USB phone has its Serial set and is reached on 127.0.0.1:4747
/// through its adb forward; a Wi-Fi phone's Serial is null.
/// </summary>
public sealed class Device
{
 public string Name{get;set;} public string Host{get;set;} public int Port{get;set;} public string Serial{get;set;}
 public override string ToString()=>Name+"   ·   "+(Serial==null?"Wi-Fi "+Host:"USB "+Serial);
}

/*
 * Holds one scene source: its name, type, free-form settings, layout, crop, audio and colour
 * values. By default it is a visible 1920×1080 camport_source named Camera at full volume.
 */
using System;
using System.Collections.Generic;

public sealed class Source
{
 public string Name{get;set;} public string Type{get;set;} public Dictionary<string,object> Settings{get;set;} public bool Visible{get;set;}
 public float X{get;set;} public float Y{get;set;} public float Width{get;set;} public float Height{get;set;} public float Rotation{get;set;} public bool Mirror{get;set;}
 public int CropLeft{get;set;} public int CropTop{get;set;} public int CropRight{get;set;} public int CropBottom{get;set;}
 public float Volume{get;set;} public bool Muted{get;set;} public float Brightness{get;set;} public float Contrast{get;set;} public float Saturation{get;set;} public bool Chroma{get;set;}
 public Source(){Name="Camera";Type="camport_source";Settings=new Dictionary<string,object>();Visible=true;Width=1920;Height=1080;Volume=1;}
 /// <summary>
 /// A filled dot marks a visible source and a hollow dot a hidden one.
 /// </summary>
 public override string ToString()=>(Visible?"●  ":"○  ")+Name;
 /// <summary>
 /// The fallback is used only when the key is absent. A stored null becomes an empty string through
 /// Convert.ToString.
 /// </summary>
 public string Value(string key,string fallback){object o;return Settings.TryGetValue(key,out o)?Convert.ToString(o):fallback;}
}

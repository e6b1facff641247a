/*
 * Holds the project saved to disk, meaning its video size, frame rate and sources, and the rules
 * such a project must meet. Storage writes and reads it as JSON through one shared serializer.
 * Save and Load both call Validate, so an invalid project is refused before anything is written
 * and right after a file is read. Save writes a .tmp file first and only then swaps it in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

public sealed class Project
{
    public int Version { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int Fps { get; set; }
    public List<Source> Sources { get; set; }

    /// <summary>
    /// These defaults stand for any property the JSON omits, since the serializer builds the object
    /// through this constructor.
    /// </summary>
    public Project()
    {
        Version = 1;
        Width = 1920;
        Height = 1080;
        Fps = 30;
        Sources = new List<Source>();
    }

    public void Validate()
    {
        // 1920×1080 at 30 passes; a width of 1921 fails for being odd, a height of 4320 for being
        // above 2160, and 29 fps for not being 24, 25, 30 or 60.
        if (Version != 1 || Width < 320 || Width > 3840 || Height < 240 || Height > 2160 || (Width % 2) != 0 || (Height % 2) != 0 || (Fps != 24 && Fps != 25 && Fps != 30 && Fps != 60))
            throw new InvalidDataException("Unsupported project video settings.");
        if (Sources == null || Sources.Count > 32)
            throw new InvalidDataException("A project supports at most 32 sources.");
        HashSet<string> names = new HashSet<string>();
        foreach (Source item in Sources)
        {
            // A null entry, a blank name, a repeated name (compared case-sensitively) and null
            // Settings all fail with this one message.
            if (item == null || string.IsNullOrWhiteSpace(item.Name) || !names.Add(item.Name) || item.Settings == null)
                throw new InvalidDataException("Source names must be unique.");
            if (Array.IndexOf(new string[] { "camport_source", "image_source", "text_gdiplus_v3", "ffmpeg_source", "wasapi_input_capture", "wasapi_output_capture", "monitor_capture", "dshow_input" }, item.Type) < 0)
                throw new InvalidDataException("Unsupported source type.");
            float[] values = new float[] { item.X, item.Y, item.Width, item.Height, item.Rotation, item.Volume, item.Brightness, item.Contrast, item.Saturation };
            foreach (float value in values)
            {
                if (float.IsNaN(value) || float.IsInfinity(value)) throw new InvalidDataException("Invalid source transform.");
            }
            if (item.Width <= 0 || item.Height <= 0 || item.Width > 16384 || item.Height > 16384 || item.Volume < 0 || item.Volume > 2f || item.CropLeft < 0 || item.CropRight < 0 || item.CropTop < 0 || item.CropBottom < 0)
                throw new InvalidDataException("Invalid source dimensions or volume.");
            if (item.Type == "camport_source")
            {
                int port;
                // An unparsable value fails like one outside 1024–65534: 80 and 65535 are refused,
                // 4747 passes.
                if (!int.TryParse(item.Value("port", "4747"), out port) || port < 1024 || port > 65534)
                    throw new InvalidDataException("Invalid phone port.");
                string serial = item.Value("selected_device", "wifi");
                if (string.IsNullOrEmpty(serial))
                    throw new InvalidDataException("Invalid USB serial.");
                foreach (char ch in serial)
                {
                    if (!char.IsLetterOrDigit(ch) && ch != '.' && ch != '_' && ch != '-' && ch != ':')
                        throw new InvalidDataException("Invalid USB serial.");
                }
                // Host names come back as Dns and pass along with IPv4; "::1" (IPv6) and an empty
                // string (Unknown) are refused.
                UriHostNameType host = Uri.CheckHostName(item.Value("ip_address", "127.0.0.1"));
                if (host == UriHostNameType.Unknown || host == UriHostNameType.IPv6)
                    throw new InvalidDataException("Invalid IPv4 host.");
            }
        }
    }
}

internal static class Storage
{
    internal static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = 4 * 1024 * 1024 };
    internal static string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CamPort.Client");

    internal static void Save(string path, Project project)
    {
        project.Validate();
        string tmp = path + ".tmp";
        File.WriteAllText(tmp, Json.Serialize(project), System.Text.Encoding.UTF8);
        // File.Replace needs an existing target, so a first save moves the .tmp into place; null
        // keeps no backup.
        if (File.Exists(path)) File.Replace(tmp, path, null);
        else File.Move(tmp, path);
    }

    internal static Project Load(string path)
    {
        Project project = Json.Deserialize<Project>(File.ReadAllText(path));
        // An empty file deserializes to null, which would otherwise reach Validate as a null
        // reference.
        if (project == null) throw new InvalidDataException("Empty project.");
        project.Validate();
        return project;
    }
}

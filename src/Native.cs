/*
 * Declares the entry points of camport-engine.dll and three kernel32 loader functions, with
 * helpers for crossing the boundary both ways. Strings going in are mostly NUL-terminated UTF-8
 * byte arrays built by Utf8, while cp_diagnostics takes its two paths as UTF-16. Pointers coming
 * back are read as NUL-terminated UTF-8 by Text, and Check turns a zero result from an
 * int-returning call into an exception carrying the cp_error text.
 */
using System;
using System.Runtime.InteropServices;

internal static class Native
{
    /// <summary>
    /// Every engine import binds to this one file name; on Windows, Program preloads it from the
    /// application folder before the first call.
    /// </summary>
    private const string Dll = "camport-engine.dll";
    /// <summary>
    /// CharSet.Unicode makes both paths arrive as UTF-16, unlike the byte-array strings of the
    /// other engine calls.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    internal static extern void cp_diagnostics(string log, string crashes);

    [DllImport("kernel32", CharSet = CharSet.Unicode)]
    internal static extern bool SetDefaultDllDirectories(uint flags);

    [DllImport("kernel32", CharSet = CharSet.Unicode)]
    internal static extern IntPtr AddDllDirectory(string path);

    [DllImport("kernel32", CharSet = CharSet.Unicode)]
    internal static extern IntPtr LoadLibraryEx(string path, IntPtr file, uint flags);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr cp_error();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cp_init(IntPtr window, byte[] root, byte[] plugin, byte[] pluginData, byte[] config, int width, int height, int fps);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_resize(int width, int height);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cp_add(byte[] type, byte[] name, byte[] json);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_remove(int index);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_visible(int index, int visible);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_transform(int index, float x, float y, float w, float h, float rotation, int mirror, int left, int top, int right, int bottom);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_order(int index, int direction);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_volume(int index, float volume, int muted);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cp_filter(int index, float brightness, float contrast, float saturation, int chroma);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cp_virtual(int start);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cp_virtual_active();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cp_record(byte[] path);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_record_stop();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cp_record_active();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr cp_record_error();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_snapshot_begin();

    /// <summary>
    /// [Out] makes the marshaller copy what the engine writes into pixels back to the managed
    /// array.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cp_snapshot_copy([Out] byte[] pixels, int size);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_snapshot_end();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int cp_source_ready(int index);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double cp_fps();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void cp_shutdown();

    /// <summary>
    /// A byte[] crosses as a bare pointer with no length, so the appended NUL marks its end:
    /// Utf8("ab") gives the bytes 0x61 0x62 0x00.
    /// </summary>
    internal static byte[] Utf8(string text) { return System.Text.Encoding.UTF8.GetBytes(text + "\0"); }
    internal static string Text(IntPtr ptr)
    {
        // A null pointer reads as an empty string instead of throwing.
        if (ptr == IntPtr.Zero) return "";
        // Counts bytes, not characters: "é" adds two to length, and GetString turns them back into
        // one char.
        int length = 0;
        while (Marshal.ReadByte(ptr, length) != 0) length++;
        byte[] bytes = new byte[length];
        Marshal.Copy(ptr, bytes, 0, length);
        return System.Text.Encoding.UTF8.GetString(bytes);
    }
    /// <summary>
    /// Zero is the failure result and any other value passes; the message is whatever cp_error
    /// holds at that moment, or empty on a null pointer.
    /// </summary>
    internal static void Check(int result)
    {
        if (result == 0) throw new InvalidOperationException(Text(cp_error()));
    }
}

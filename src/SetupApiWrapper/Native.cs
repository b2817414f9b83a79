/*
 * Declares platform-invoke signatures for setupapi.dll functions that open and close INF files,
 * find sections and lines in them, read string, integer, multi-string and binary fields from a
 * line, and install from a section. A caller opens a file with SetupOpenInfFile and positions an
 * INFCONTEXT with SetupFindFirstLine. It then advances that context with the find-next calls,
 * reads fields through it, and closes the handle with SetupCloseInfFile. The int results are Win32
 * BOOL values, nonzero on success, and SetLastError lets the caller read the error code afterwards
 * through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SetupApiWrapper
{
  public static class Native
    {
      /// <summary>
      /// Values for the InfStyle argument of SetupOpenInfFile; they are bit flags and may be
      /// combined.
      /// </summary>
      public const int INF_STYLE_OLDNT = 0x0001;
      public const int INF_STYLE_WIN4 = 0x0002;
     /// <summary>
     /// Field order and sequential layout must match the native context record. The fields are
     /// private because callers only pass the struct by reference for setupapi to fill and read.
     /// </summary>
     [StructLayout(LayoutKind.Sequential)]
        public struct INFCONTEXT
        {
            private System.IntPtr Inf;
            private System.IntPtr CurrentInf;
            private uint Section;
            private uint Line;
        }

      /// <summary>
      /// Buffer sizes are in characters. When the buffer is too small, the call fails and
      /// RequiredSize reports the size needed, so a caller can retry with a larger StringBuilder.
      /// </summary>
      [DllImport("setupapi.dll", SetLastError = true)]
       public static extern int SetupGetLineText(
      [MarshalAs(UnmanagedType.Struct)]
      ref INFCONTEXT context, 
      IntPtr InfHandle,
      string Section,
      string Key,
      StringBuilder ReturnBuffer,
      int ReturnBufferSize,
      out uint RequiredSize);

  [DllImport("setupapi.dll", SetLastError = true)]
      public static extern int SetupGetFieldCount([MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT context);

      [DllImport("setupapi.dll", SetLastError = true)]
      public static extern int SetupGetStringField(
      [MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT context, 
      int fieldIndex,
      StringBuilder ReturnBuffer, 
      int ReturnBufferSize, 
      out uint RequiredSize);

       /// <summary>
       /// Returns the multi-string as raw bytes, so the caller must decode them and split on the
       /// null separators itself.
       /// </summary>
       [DllImport("setupapi.dll", SetLastError = true)]
      public static extern int SetupGetMultiSzField(
      [MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT context,
      int fieldIndex,
      byte[] ReturnBuffer, 
      int ReturnBufferSize, 
      out uint RequiredSize);

      [DllImport("setupapi.dll", SetLastError = true)]
      public static extern int SetupGetIntField(
      [MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT context, 
      int fieldIndex,
      out int IntegerValue);

      [DllImport("setupapi.dll", SetLastError = true)]
      public static extern int SetupGetBinaryField(
      [MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT context, 
      int fieldIndex,
      byte[] ReturnBuffer, 
      int ReturnBufferSize,
      out uint RequiredSize);
      

      /// <summary>
      /// Bound explicitly to the wide-character export through CharSet.Auto, unlike the other
      /// string-taking functions here, which use the default ANSI marshaling.
      /// </summary>
      [DllImport("setupapi.dll", EntryPoint = "SetupOpenInfFileW", CharSet = CharSet.Auto, SetLastError = true)]
      public static extern IntPtr SetupOpenInfFile(
      [MarshalAs(UnmanagedType.LPTStr)] string FileName,
      [MarshalAs(UnmanagedType.LPTStr)] string InfClass,
      int InfStyle,
      out uint ErrorLine);
  [DllImport("setupapi.dll", SetLastError = true)]
      public static extern void SetupCloseInfFile(IntPtr InfHandle);

  [DllImport("setupapi.dll", SetLastError = true)]
      public static extern int SetupInstallFromInfSection(
      IntPtr Owner,
      IntPtr InfHandle,
      string SectionName,
      uint Flags,
      IntPtr RelativeKeyRoot,		
      IntPtr SourceRootPath,
      uint CopyFlags,
      IntPtr MsgHandler,
      IntPtr Context,
      IntPtr DeviceInfoSet,
      IntPtr DeviceInfoData);

   [DllImport("setupapi.dll", SetLastError = true)]
      public static extern int SetupFindFirstLine(
      IntPtr InfHandle,
      string Section,
      string Key,
      [MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT context);

    [DllImport("setupapi.dll", SetLastError = true)]
      public static extern int SetupFindNextLine(
      [MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT contextIn,
      [MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT contextOut);

    [DllImport("setupapi.dll", SetLastError = true)]
      public static extern int SetupFindNextMatchLine(
      [MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT contextIn,
      string key,
      [MarshalAs(UnmanagedType.Struct)]ref INFCONTEXT contextOut);

  /// <summary>
  /// Handle value SetupOpenInfFile returns on failure; compare the result against it before using
  /// or closing the handle.
  /// </summary>
  public static readonly IntPtr INVALID_HANDLE = new IntPtr(-1);

  [DllImport("setupapi.dll", SetLastError = true)]
    public static extern int SetupEnumInfSections(IntPtr infHandle,uint index, StringBuilder ReturnBuffer, int ReturnBufferSize, out uint RequiredSize);

    [DllImport("setupapi.dll", SetLastError = true)]
        public static extern int pSetupInfCacheBuild(int undocumented);
    }
}

/*
 * Copies a string into unmanaged memory and exposes it as a raw UTF-16 char pointer that is freed
 * on dispose. It also defines plain holders for one file's metadata and for a directory listing of
 * names with optional per-entry metadata, which are only initialized here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FileManagementLP
{
public unsafe class StringContainer : IDisposable
{
protected IntPtr intPointer;
public char *pointer;
  public StringContainer(string @string)
  {
    if(@string != null)
    {
      // The copy is null-terminated, and pointer stays valid only until FreeMemory runs.
      intPointer=Marshal.StringToHGlobalUni(@string);
      pointer=(char *)(intPointer.ToPointer());
    }
    else
    {
      intPointer=IntPtr.Zero;
      pointer=null;
    }
  }
  private void DisposeManaged()
  {
    FreeMemory();
  }
  private void FreeMemory()
  {
    // Zeroing the handle after freeing turns repeated Dispose calls into no-ops.
    if(intPointer!=IntPtr.Zero)
    {
      Marshal.FreeHGlobal(intPointer);
      intPointer=IntPtr.Zero;
    }
  }
  protected virtual void Dispose(bool disposing)
  {
    if(disposing)
      FreeMemory();
    else
      // Release unmanaged resources. If disposing is false, 
      // only the following code is executed.
      FreeMemory();
  }
  public void Dispose()
  {
    // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
public class _FileInfo
{
  public string path;
  public int fileAttributes;
  public System.ValueType creationTime;
  public System.ValueType lastAccessTime;
  public System.ValueType lastWriteTime;
  public long fileSize;
  public _FileInfo()
  {
    path=null;
    creationTime=null;
    lastAccessTime=null;
    lastWriteTime=null;
    fileAttributes=0;
    fileSize=0;
  }
}

public class _FileItem
{
  public List<string> directories;
  public List<string> files;
  public List<_FileInfo> filesFileInfo;
  public List<_FileInfo> directoriesFileInfo;
  public _FileItem()
    {
      directories=new List<string>();
      files=new List<string>();
      // The metadata lists start null, unlike the name lists, so callers must create them before
      // adding.
      filesFileInfo=null;
      directoriesFileInfo=null;
    }
}
}

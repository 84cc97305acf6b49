using System;
using System.IO;

namespace FileManagementLP
{
    /// <summary>
    /// file helpers of the mail queue
    /// </summary>
    public static class FileManagement
    {
        /// <summary>
        /// creates the folder path (the folder of the file, when isFile)
        /// </summary>
        public static bool create_path(string path, bool isFile)
        {
            // With isFile, "C:\q\a.txt" gives the folder "C:\q".
            string folder = isFile ? Path.GetDirectoryName(path) : path;
            // Does nothing when the folder already exists, so repeat calls are harmless.
            Directory.CreateDirectory(folder);
            return Directory.Exists(folder);
        }

        /// <summary>
        /// the files and folders in path, as bare names or as full paths
        /// </summary>
        public static _FileItem GetFilesystemEntries(string path, bool isShare, bool namesOnly)
        {
            _FileItem item = new _FileItem();
            // namesOnly keeps just the last part, e.g. "C:\q\a.txt" becomes "a.txt".
            foreach (string file in Directory.GetFiles(path))
                item.files.Add(namesOnly ? Path.GetFileName(file) : file);
            foreach (string directory in Directory.GetDirectories(path))
                item.directories.Add(namesOnly ? Path.GetFileName(directory) : directory);
            return item;
        }

        public static long GetFileSize(string file)
        {
            return new FileInfo(file).Length;
        }

        public static bool deleteFile(string file)
        {
            File.Delete(file);
            // File.Delete does not throw for a missing file, so a file that is already gone
            // returns true.
            return !File.Exists(file);
        }
    }

    /// <summary>
    /// a file and its time, sorted oldest first
    /// </summary>
    public class _FileInfoEx : IComparable<_FileInfoEx>
    {
        public string fileName;
        public DateTime time;

        public _FileInfoEx(DateTime time)
        {
            this.time = time;
        }

        public int CompareTo(_FileInfoEx other)
        {
            // Only the time is compared; fileName plays no part, and equal times compare as 0.
            return time.CompareTo(other.time);
        }
    }
}

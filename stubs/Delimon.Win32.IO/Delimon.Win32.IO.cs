// Stand-in for Delimon.Win32.IO, the long-path file library for Windows that no registry serves.
// It holds only the members that DeleteOldBackups and PrilaRio call and hands the work to
// System.IO, which takes paths over 260 characters on Linux.
using System;

namespace Delimon.Win32.IO
{
    using IO = System.IO;

    public enum FileAttributes
    {
        Archive = IO.FileAttributes.Archive
    }

    public static class Path
    {
        public static string Combine(string path1, string path2)
        {
            return IO.Path.Combine(path1, path2);
        }
    }

    public static class Directory
    {
        public static bool Exists(string path)
        {
            return IO.Directory.Exists(path);
        }

        public static void CreateDirectory(string path)
        {
            IO.Directory.CreateDirectory(path);
        }

        public static string[] GetDirectories(string path, string searchPattern)
        {
            return IO.Directory.GetDirectories(path, searchPattern);
        }

        public static void Delete(string path, bool recursive)
        {
            IO.Directory.Delete(path, recursive);
        }

        public static void SetCreationTime(string path, DateTime creationTime)
        {
            IO.Directory.SetCreationTime(path, creationTime);
        }

        public static void SetLastAccessTime(string path, DateTime lastAccessTime)
        {
            IO.Directory.SetLastAccessTime(path, lastAccessTime);
        }

        public static void SetLastWriteTime(string path, DateTime lastWriteTime)
        {
            IO.Directory.SetLastWriteTime(path, lastWriteTime);
        }
    }

    public class DirectoryInfo
    {
        private readonly IO.DirectoryInfo info;

        public DirectoryInfo(string path)
        {
            info = new IO.DirectoryInfo(path);
        }

        public bool Exists { get { return info.Exists; } }
        public string Name { get { return info.Name; } }
        public string FullName { get { return info.FullName; } }
        public DateTime CreationTime { get { return info.CreationTime; } }
        public DateTime LastAccessTime { get { return info.LastAccessTime; } }
        public DateTime LastWriteTime { get { return info.LastWriteTime; } }

        public DirectoryInfo[] GetDirectories()
        {
            return Array.ConvertAll(info.GetDirectories(), d => new DirectoryInfo(d.FullName));
        }

        public FileInfo[] GetFiles()
        {
            return Array.ConvertAll(info.GetFiles(), f => new FileInfo(f.FullName));
        }
    }

    public class FileInfo
    {
        private readonly IO.FileInfo info;

        public FileInfo(string fileName)
        {
            info = new IO.FileInfo(fileName);
        }

        public string Name { get { return info.Name; } }
        public long Length { get { return info.Length; } }
        /// <summary>
        /// Write-only in this stub, unlike the library's FileInfo, which also reads attributes; the
        /// value is cast straight to System.IO's enum, which works because Archive takes its number
        /// from it.
        /// </summary>
        public FileAttributes Attributes { set { info.Attributes = (IO.FileAttributes)value; } }

        public void CopyTo(string destFileName, bool overwrite)
        {
            info.CopyTo(destFileName, overwrite);
        }
    }
}

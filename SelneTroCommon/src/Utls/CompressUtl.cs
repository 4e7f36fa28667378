/*
 * Packs files into a gzip file and unpacks them, using two record formats of its own.
 * CompressMulti and DeCompressMulti handle a flat list, where each record is a 4-byte name length,
 * the UTF-8 file name, a 4-byte data length and the file bytes. CompressDirectory and
 * DeCompressDirectory handle a tree and put a 4-byte tag before each record: 1 for a file laid out
 * as above, 2 for a directory followed by its relative path. The whole archive is built or
 * expanded in a MemoryStream, and every extracted path must pass EnsureInsideFolder.
 */
namespace SelneTro.Common.Utls
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    public static class CompressUtl
    {
        /// <summary>
        /// Paths that do not exist are skipped without notice, so the result is true even when
        /// nothing was packed. Only the file name is stored, so same-named files from different
        /// folders unpack over one another.
        /// </summary>
        public static bool CompressMulti(string[] sourceFileList, string saveFullPath)
        {
            bool flag = false;
            using (MemoryStream stream = new MemoryStream())
            {
                foreach (string str in sourceFileList)
                {
                    Console.WriteLine(str);
                    if (File.Exists(str))
                    {
                        string s = Path.GetFileName(str);
                        byte[] bytes = Encoding.UTF8.GetBytes(s);
                        byte[] buffer2 = BitConverter.GetBytes(bytes.Length);
                        stream.Write(buffer2, 0, buffer2.Length);
                        stream.Write(bytes, 0, bytes.Length);
                        byte[] buffer3 = File.ReadAllBytes(str);
                        // The length prefix is always four bytes, the size BitConverter.GetBytes
                        // gives for an int. Reader and writer must share byte order.
                        stream.Write(BitConverter.GetBytes(buffer3.Length), 0, 4);
                        stream.Write(buffer3, 0, buffer3.Length);
                    }
                }
                stream.Flush();
                stream.Position = 0L;
                // The gzip stream is disposed before the file stream, which the nesting
                // guarantees, so the compressed data and footer are written out before the file
                // closes.
                using (FileStream stream2 = File.Create(saveFullPath))
                {
                    using (GZipStream stream3 = new GZipStream(stream2, CompressionMode.Compress))
                    {
                        stream.Position = 0L;
                        stream.CopyTo(stream3);
                        flag = true;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Returns false with exception null when zipPath is missing, and false with the caught
        /// exception on any failure. Files extracted before a failure stay on disk. The target
        /// folder is created even when zipPath is missing.
        /// </summary>
        public static bool DeCompressMulti(string zipPath, string targetPath, out Exception exception)
        {
            bool flag = false;
            exception = null;
            try
            {
                if (!Directory.Exists(targetPath))
                {
                    Directory.CreateDirectory(targetPath);
                }
                byte[] bytes = new byte[4];
                if (File.Exists(zipPath))
                {
                    using (FileStream stream = File.OpenRead(zipPath))
                    {
                        using (MemoryStream stream2 = new MemoryStream())
                        {
                            using (GZipStream stream3 = new GZipStream(stream, CompressionMode.Decompress))
                            {
                                stream3.CopyTo(stream2);
                            }
                            stream2.Position = 0L;
                            // Each pass reads one record in the order CompressMulti wrote it,
                            // until the decompressed data is used up.
                            while (stream2.Position != stream2.Length)
                            {
                                stream2.Read(bytes, 0, bytes.Length);
                                byte[] buffer2 = new byte[BitConverter.ToInt32(bytes, 0)];
                                stream2.Read(buffer2, 0, buffer2.Length);
                                string path = Encoding.UTF8.GetString(buffer2);
                                // A name such as ..\x resolves outside targetPath and throws here,
                                // ending extraction before the file is created.
                                string str2 = EnsureInsideFolder(targetPath, Path.Combine(targetPath, path));
                                stream2.Read(bytes, 0, 4);
                                byte[] buffer3 = new byte[BitConverter.ToInt32(bytes, 0)];
                                stream2.Read(buffer3, 0, buffer3.Length);
                                // File.Create overwrites an existing file of the same name.
                                using (FileStream stream4 = File.Create(str2))
                                {
                                    stream4.Write(buffer3, 0, buffer3.Length);
                                }
                            }
                        }
                    }
                    flag = true;
                }
            }
            catch (Exception exception2)
            {
                exception = exception2;
            }
            return flag;
        }

        /// <summary>
        /// Throws InvalidDataException unless entryPath, once fully resolved, lies under
        /// baseFolder. On success it returns entryPath unchanged, not the resolved form.
        /// </summary>
        private static string EnsureInsideFolder(string baseFolder, string entryPath)
        {
            // The trailing separator stops a sibling with a longer name from passing. With base
            // C:\out the prefix is C:\out\, so C:\outside\a fails and C:\out\a passes. Case is
            // ignored in the comparison.
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(entryPath);
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Archive entry lies outside the target folder.");
            }
            return entryPath;
        }

        /// <summary>
        /// Does nothing when dirPath does not exist. A null or empty targetPath becomes dirPath
        /// plus .gz.
        /// </summary>
        public static void CompressDirectory(string dirPath, string targetPath)
        {
            if (Directory.Exists(dirPath))
            {
                if (string.IsNullOrEmpty(targetPath))
                {
                    targetPath = dirPath + ".gz";
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    WriterDirectory(stream, dirPath, string.Empty);
                    stream.Flush();
                    stream.Position = 0L;
                    using (FileStream stream2 = File.Create(targetPath))
                    {
                        using (GZipStream stream3 = new GZipStream(stream2, CompressionMode.Compress))
                        {
                            stream.Position = 0L;
                            stream.CopyTo(stream3);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the files of dirPath before its subfolders, and writes each subfolder's tag-2
        /// record just before recursing into it. DeCompressDirectory relies on this order because
        /// it puts each file into the most recently declared folder. rootDirName is the path of
        /// dirPath relative to the top, and is empty at the top.
        /// </summary>
        private static void WriterDirectory(MemoryStream mstream, string dirPath, string rootDirName)
        {
            string[] files = Directory.GetFiles(dirPath);
            if ((files != null) && (files.Length != 0))
            {
                foreach (string str in files)
                {
                    if (File.Exists(str))
                    {
                        WriterFile(mstream, str);
                    }
                }
            }
            string[] directories = Directory.GetDirectories(dirPath);
            if ((directories != null) && (directories.Length != 0))
            {
                foreach (string str2 in directories)
                {
                    if (Directory.Exists(str2))
                    {
                        string dirName = new DirectoryInfo(str2).Name;
                        WriterDirectoryToStream(mstream, dirName, rootDirName);
                        // Example: a top folder with subfolder A, which holds B, gives records in
                        // this order: the top files, dir A, A's files, dir A\B, then B's files.
                        WriterDirectory(mstream, str2, string.IsNullOrEmpty(rootDirName) ? dirName : rootDirName + @"\" + dirName);
                    }
                }
            }
        }

        /// <summary>
        /// Tag 2, then the length and UTF-8 bytes of the path relative to the top folder, joined
        /// with backslashes.
        /// </summary>
        private static void WriterDirectoryToStream(MemoryStream mstream, string dirName, string rootDirName)
        {
            byte[] buffer = BitConverter.GetBytes(2);
            mstream.Write(buffer, 0, buffer.Length);
            if (!string.IsNullOrEmpty(rootDirName))
            {
                dirName = rootDirName + @"\" + dirName;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(dirName);
            byte[] buffer3 = BitConverter.GetBytes(bytes.Length);
            mstream.Write(buffer3, 0, buffer3.Length);
            mstream.Write(bytes, 0, bytes.Length);
        }

        private static void WriterFile(MemoryStream mstream, string filePath)
        {
            string str = Path.GetFileName(filePath);
            // Files whose name starts with Cef are left out. A file that cannot be read is skipped
            // silently and writes nothing.
            if (!str.StartsWith("Cef"))
            {
                byte[] bytes = null;
                try
                {
                    bytes = File.ReadAllBytes(filePath);
                }
                catch (Exception)
                {
                }
                if (bytes == null)
                {
                    return;
                }
                // Tag 1 marks a file record. Only the file name is stored; its folder comes from
                // the tag-2 record before it.
                byte[] buffer2 = BitConverter.GetBytes(1);
                mstream.Write(buffer2, 0, buffer2.Length);
                byte[] buffer3 = Encoding.UTF8.GetBytes(str);
                byte[] buffer4 = BitConverter.GetBytes(buffer3.Length);
                mstream.Write(buffer4, 0, buffer4.Length);
                mstream.Write(buffer3, 0, buffer3.Length);
                mstream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                mstream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Does nothing when zipPath is missing. Any read or path-check failure is thrown to the
        /// caller after the entries before it have been written.
        /// </summary>
        public static void DeCompressDirectory(string zipPath, string dirPath)
        {
            if (File.Exists(zipPath))
            {
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
                using (FileStream stream = File.Open(zipPath, FileMode.Open))
                {
                    using (MemoryStream stream2 = new MemoryStream())
                    {
                        using (GZipStream stream3 = new GZipStream(stream, CompressionMode.Decompress))
                        {
                            stream3.CopyTo(stream2);
                        }
                        stream2.Position = 0L;
                        // The folder that new files go into. It starts at dirPath and changes with
                        // each directory record.
                        string path = dirPath;
                        while (stream2.Position != stream2.Length)
                        {
                            byte[] buffer = new byte[4];
                            stream2.Read(buffer, 0, buffer.Length);
                            int entryType = BitConverter.ToInt32(buffer, 0);
                            if (entryType == 2)
                            {
                                byte[] buffer2 = new byte[4];
                                stream2.Read(buffer2, 0, buffer2.Length);
                                byte[] buffer3 = new byte[BitConverter.ToInt32(buffer2, 0)];
                                stream2.Read(buffer3, 0, buffer3.Length);
                                string str2 = Encoding.UTF8.GetString(buffer3);
                                string str3 = Path.Combine(dirPath, str2);
                                // Directory paths are taken relative to dirPath, not to the
                                // previous folder, because the writer stores the full relative
                                // path.
                                path = EnsureInsideFolder(dirPath, Path.Combine(dirPath, str3));
                                if (!Directory.Exists(path))
                                {
                                    Directory.CreateDirectory(path);
                                }
                            }
                            else if (entryType == 1)
                            {
                                byte[] buffer4 = new byte[4];
                                stream2.Read(buffer4, 0, buffer4.Length);
                                byte[] buffer5 = new byte[BitConverter.ToInt32(buffer4, 0)];
                                stream2.Read(buffer5, 0, buffer5.Length);
                                string str4 = Encoding.UTF8.GetString(buffer5);
                                // The file name is checked against the current folder, so it
                                // cannot climb out of it.
                                string str5 = EnsureInsideFolder(path, Path.Combine(path, str4));
                                stream2.Read(buffer4, 0, 4);
                                byte[] buffer6 = new byte[BitConverter.ToInt32(buffer4, 0)];
                                stream2.Read(buffer6, 0, buffer6.Length);
                                using (FileStream stream4 = File.Create(str5))
                                {
                                    stream4.Write(buffer6, 0, buffer6.Length);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

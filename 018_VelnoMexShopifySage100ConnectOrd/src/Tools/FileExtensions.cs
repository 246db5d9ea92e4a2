/*
 * File-system helpers: a byte-wise comparison of two files, a cheap equality check that tries
 * metadata before content, and path builders. The builders return FileInfo or DirectoryInfo
 * objects under a directory without touching the disk. IsEqualTo falls back to FileContentsEqual
 * when size or timestamps differ.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Exceptions;
using System;
using System.IO;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Tools
{
    public static class FileExtensions
    {
        public static bool FileContentsEqual(FileInfo file1, FileInfo file2)
        {
            // Files of different length are judged unequal without opening either file.
            if (file1.Length != file2.Length) return false;

            FileStream fileStream1 = null;
            FileStream fileStream2 = null;

            try
            {
                fileStream1 = file1.OpenRead();
                fileStream2 = file2.OpenRead();

                //the stream left/read buffers have to be compared in batches of equal sizes
                const int batchSize = 2048; //2 KB
                var buffer1 = new byte[batchSize];
                var buffer2 = new byte[batchSize];

                while (true)
                {

                    // Both streams are read in step. A differing read count ends the comparison
                    // with false, and a zero count on both means both files reached their end with
                    // every block equal.
                    var byteReadFromStream1 = fileStream1.Read(buffer1, 0, batchSize);
                    var byteReadFromStream2 = fileStream2.Read(buffer2, 0, batchSize);
                    if (byteReadFromStream1 != byteReadFromStream2)
                        return false;

                    if (byteReadFromStream1 == 0)
                        return true;

                    //turn the bytes into blocks of 8 bytes (a long in C#), the method compares these blocks one after another
                    var numOfBlock = (int)Math.Ceiling(byteReadFromStream1 / 8.0);
                    var i = 0;
                    for (var _ = 0; _ < numOfBlock; _++)
                    {
                        if (BitConverter.ToInt64(buffer1, i) != BitConverter.ToInt64(buffer2, i)) return false;
                        i += 8;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any open or read failure is handed to ExceptionHandler.Error, and the method
                // then falls through to return false.
                ExceptionHandler.Error(exception);
            }
            finally
            {
                // Close failures are swallowed, so the second stream is still closed and the
                // result already decided is still returned.
                if (fileStream1 != null) try { fileStream1.Close(); } catch { }
                if (fileStream2 != null) try { fileStream2.Close(); } catch { }
            }

            return false; //but something wrong happened with opening/reading the files within the try method
        }

        public static bool IsEqualTo(this FileInfo sourceFile, FileInfo targetFile)
        {
            // Equal length, creation time and last write time count as equal without reading any
            // bytes; otherwise the file contents decide.
            if (sourceFile.Length == targetFile.Length && sourceFile.CreationTime == targetFile.CreationTime &&
                sourceFile.LastWriteTime == targetFile.LastWriteTime) return true;

            if (FileContentsEqual(sourceFile, targetFile)) return true;

            return false;

        }

        public static FileInfo GetFile(this DirectoryInfo directory, string fileName)
        {
            // Path.Combine drops the directory part when fileName is a rooted path, so the result
            // then points outside directory.
            return new FileInfo(Path.Combine(directory.FullName, fileName));
        }

        public static FileInfo GetFile(this DirectoryInfo directory, params string[] path)
        {
            return new FileInfo(Path.Combine(new[] { directory.FullName }.Concat(path).ToArray()));
        }

        public static DirectoryInfo GetDirectory(this DirectoryInfo directory, string directoryName)
        {
            return new DirectoryInfo(Path.Combine(directory.FullName, directoryName));
        }

        public static DirectoryInfo GetDirectory(this DirectoryInfo directory, params string[] directories)
        {
            return new DirectoryInfo(Path.Combine(new[] { directory.FullName }.Concat(directories).ToArray()));
        }
    }
}

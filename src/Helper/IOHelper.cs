/*
 * Stream, byte and file-system helpers. Text decoding looks for a byte-order mark, strips it and
 * decodes with the matching UTF-8 or UTF-16 encoding. With no mark, TestEncoding asks the Ude
 * detector and falls back to UTF-8. The file helpers read whole files into memory, list or test
 * paths, and delete files and folders, with the removal methods retrying in 10 ms steps while the
 * path still exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using net.xBei.Models;
using Ude;

namespace net.xBei.Helper
{
    public static class IOHelper
    {
        /// <summary>
        /// Rewinds to offset 0 and returns the same instance typed as T, so calls can chain. The
        /// stream must support seeking.
        /// </summary>
        public static T Reset<T>(this T stream) where T : Stream
        {
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }
        public static FileSize ToFileSize(this double size) => new FileSize(size);

        /// <summary>
        /// Decoding starts at the stream's current position, so callers usually call Reset first.
        /// All remaining bytes are consumed.
        /// </summary>
        public static string ReadStringAutoDecoding(this Stream stream)
        {
            var preambles = new byte[3];
            var read = stream.Read(preambles, 0, 3);
            // These three bytes are dropped and detection restarts on the rest of the stream
            // through recursion, so a run of such triples is skipped one triple at a time.
            if (read == 3 && preambles[0] == 0xEF && preambles[1] == 0xBF && preambles[2] == 0xBD)
            {
                // Some sort of broken encoding.
                return ReadStringAutoDecoding(stream);
            }

            if (read == 3 && preambles[0] == 0xEF && preambles[1] == 0xBB && preambles[2] == 0xBF)
            {
                // UTF-8
                using var mms = new MemoryStream();
                stream.CopyTo(mms);
                return Encoding.UTF8.GetString(mms.ToArray());
            }

            // This mark is only two bytes long, so when three were read the third is content. It
            // is written back ahead of the remaining stream bytes.
            if (read >= 2 && preambles[0] == 0xFF && preambles[1] == 0xFE)
            {
                // UCS-2LE
                using var xms = new MemoryStream();
                xms.Write(preambles, 2, read - 2);
                stream.CopyTo(xms);
                return new UnicodeEncoding(false, true).GetString(xms.ToArray());
            }

            if (read >= 2 && preambles[0] == 0xFE && preambles[1] == 0xFF)
            {
                // UCS-2BE
                using var xms = new MemoryStream();
                xms.Write(preambles, 2, read - 2);
                stream.CopyTo(xms);
                return new UnicodeEncoding(true, true).GetString(xms.ToArray());
            }

            // No mark was found, so the bytes already read are put back first and the detector
            // sees the whole content.
            using var ms = new MemoryStream();
            ms.Write(preambles, 0, read);
            stream.CopyTo(ms);
            var bytes = ms.ToArray();
            return bytes.TestEncoding(Encoding.UTF8).GetString(bytes);
        }

        /// <summary>
        /// Same detection as the stream overload, applied to a byte sequence. The sequence is
        /// enumerated several times: once for Count and again for each Take, Skip or ToArray.
        /// </summary>
        public static string ReadStringAutoDecoding(this IEnumerable<byte> buffer)
        {
            var readCount = buffer.Count();
            var preambles = buffer.Take(3).ToArray();
            // The length checks run before indexing and && short-circuits, so a preambles array
            // shorter than three bytes is never read out of range.
            if (readCount >= 3 && preambles[0] == 0xEF && preambles[1] == 0xBF && preambles[2] == 0xBD)
            {
                // Some sort of broken encoding.
                return ReadStringAutoDecoding(buffer.Skip(3));
            }

            if (readCount >= 3 && preambles[0] == 0xEF && preambles[1] == 0xBB && preambles[2] == 0xBF)
            {
                // UTF-8
                return Encoding.UTF8.GetString(buffer.Skip(3).ToArray());
            }

            if (readCount >= 2 && preambles[0] == 0xFF && preambles[1] == 0xFE)
            {
                // UCS-2LE
                return new UnicodeEncoding(false, true).GetString(buffer.Skip(2).ToArray());
            }

            if (readCount >= 2 && preambles[0] == 0xFE && preambles[1] == 0xFF)
            {
                // UCS-2BE
                return new UnicodeEncoding(true, true).GetString(buffer.Skip(2).ToArray());
            }

            var bytes = buffer.ToArray();
            return bytes.TestEncoding(Encoding.UTF8).GetString(bytes);
        }

        /// <summary>
        /// Feeds the whole array to the Ude detector. When it names a charset, that name goes to
        /// Encoding.GetEncoding; otherwise the given encoding is returned unchanged.
        /// </summary>
        public static Encoding TestEncoding(this byte[] data, Encoding encoding)
        {
            using var ms = new MemoryStream(data);
            var cdet = new CharsetDetector();
            cdet.Feed(ms);
            cdet.DataEnd();
            return cdet.Charset is not null ? Encoding.GetEncoding(cdet.Charset) : encoding;
        }

        /// <summary>
        /// Issues a single read, which may return fewer bytes than readLength. The tuple carries
        /// that count, and array slots past it stay zero.
        /// </summary>
        public static async Task<(int,byte[])> ReadBytesAsync(this Stream stream, int readLength)
        {
            var bytes = new byte[readLength];
            var read = await stream.ReadAsync(bytes);
            return (read, bytes);
        }

        public static byte[] ReadFile(string file)
        {
            using var fileStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var ms = new MemoryStream();
            fileStream.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// The returned MemoryStream belongs to the caller. It is rewound so reading starts at the
        /// first byte, and copying uses a 1024-byte buffer.
        /// </summary>
        public static async Task<MemoryStream> ReadFileAsync(string file)
        {
            using var readStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            var ms = new MemoryStream();
            await readStream.CopyToAsync(ms, 1024);
            ms.Reset();
            return ms;
        }

        /// <summary>
        /// Returns true only for an existing file with nonzero length, since the Archive and Normal
        /// checks also require Length &gt; 0. A directory path gives false because FileInfo.Exists
        /// reports false for directories.
        /// </summary>
        public static bool IsFile(string path, out FileInfo fileInfo)
        {
            fileInfo = new FileInfo(path);
            if (!fileInfo.Exists)
                return false;

            if (fileInfo.Attributes.HasFlag(FileAttributes.Archive) && fileInfo.Length > 0)
                return true;

            if (fileInfo.Attributes.HasFlag(FileAttributes.Normal) && fileInfo.Length > 0)
                return true;

            return fileInfo.Length > 0;
        }

        /// <summary>
        /// Returns full paths of the folder's direct files. The predicate sees each path as
        /// enumerated, before GetFullPath. An UnauthorizedAccessException thrown by the call gives
        /// an empty list; other exceptions propagate.
        /// </summary>
        public static IEnumerable<string> GetFiles(string folder, Func<string, bool> predicate = null)
        {
            try
            {
                return (predicate is not null ? Directory.EnumerateFiles(folder).Where(predicate) : Directory.EnumerateFiles(folder)).Select(file => Path.GetFullPath(file));
            }
            catch (UnauthorizedAccessException)
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Unlike GetFiles, the returned paths are not passed through Path.GetFullPath and keep the
        /// form built from folder.
        /// </summary>
        public static IEnumerable<string> GetDirectories(string folder, Func<string, bool> predicate = null)
        {
            try
            {
                return predicate is not null ? Directory.EnumerateDirectories(folder).Where(predicate) : Directory.EnumerateDirectories(folder);
            }
            catch (UnauthorizedAccessException)
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Matches by suffix ignoring case, so both ".txt" and "txt" match "a.TXT". An empty
        /// fileTypes list yields false.
        /// </summary>
        public static bool IsFileType(this string file, params string[] fileTypes)
                    => !string.IsNullOrWhiteSpace(file) && fileTypes.Any() && fileTypes.Any(ft => file.EndsWith(ft, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// FileInfo.Extension includes the leading dot, so types must be given as ".txt"; "txt"
        /// never matches here.
        /// </summary>
        public static bool IsFileType(this FileInfo file, params string[] fileTypes)
                    => file is not null && !string.IsNullOrWhiteSpace(file.Extension) && fileTypes.Any() && fileTypes.Any(ft => file.Extension.Equals(ft, StringComparison.OrdinalIgnoreCase));

        public static bool IsExists(string fileOrFolder)
                    => File.Exists(fileOrFolder) || Directory.Exists(fileOrFolder);

        public static bool IsExists(string fileOrFolder, [NotNullWhen(true)] out FileSystemInfo fileSystemInfo)
        {
            if (File.Exists(fileOrFolder))
            {
                fileSystemInfo = new FileInfo(fileOrFolder);
                return true;
            }
            if (Directory.Exists(fileOrFolder))
            {
                fileSystemInfo = new DirectoryInfo(fileOrFolder);
                return true;
            }
            fileSystemInfo = null;
            return false;
        }

        /// <summary>
        /// Works depth first: children are cleaned before the parent is rechecked. A folder holding
        /// only empty subfolders is therefore removed too, as is folder itself when it ends up
        /// empty.
        /// </summary>
        public static void RemoveBlankFolder(string folder)
        {
            // Taken before recursion, since child deletions change only directories and never the
            // files at this level.
            var isBlank = !Directory.GetFiles(folder).Any();
            var subFolders = Directory.GetDirectories(folder);
            foreach (var subFolder in subFolders)
            {
                RemoveBlankFolder(subFolder);
            }
            if (isBlank && Directory.GetDirectories(folder).Length == 0)
            {
                Directory.Delete(folder, false);
            }
        }

        /// <summary>
        /// A missing file counts as deleted and returns true. Any exception from File.Delete yields
        /// false instead of propagating.
        /// </summary>
        public static bool DeleteFile(string filePath)
        {
            if (!File.Exists(filePath)) return true;
            try
            {
                File.Delete(filePath);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void SafeRemoveFolder(string path)
        {
            var info = new FileInfo(path);
            // FileInfo reports Exists as false for a directory path, so the Directory attribute
            // decides which branch runs.
            bool isDir = (info.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
            if (!info.Exists && !isDir)
            {
                return;
            }
            if (isDir)
            {
                // Each failure waits 10 ms and retries while the directory exists. The filter lets
                // the 100th failed attempt propagate, so about 99 waits (near one second) come
                // before the exception.
                for (var tries = 1; Directory.Exists(path); tries++)
                {
                    try
                    {
                        Directory.Delete(path, recursive: true);
                    }
                    catch when (tries < 100) //一直删不掉时抛出异常
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
            else
            {
                // Same retry rule for a single file: at most 99 caught failures, then the
                // exception escapes.
                for (var tries = 1; File.Exists(path); tries++)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch when (tries < 100)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
        }

        /// <summary>
        /// Same branching as SafeRemoveFolder, but failures are retried every 10 ms without limit
        /// for as long as the path exists.
        /// </summary>
        public static async Task SafeRemoveFolderAsync(string filePath)
        {
            var info = new FileInfo(filePath);
            bool isDir = (info.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
            if (!info.Exists && !isDir)
            {
                return;
            }
            if (isDir)
            {
                while (Directory.Exists(filePath))
                {
                    try
                    {
                        Directory.Delete(filePath, recursive: true);
                    }
                    catch
                    {
                        await Task.Delay(10);
                    }
                }
            }
            else
            {
                while (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch
                    {
                        await Task.Delay(10);
                    }
                }
            }
        }

    }
}

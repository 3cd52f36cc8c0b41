// Stand-in for the MHLab.PATCH patcher library (zip extraction): a small working patcher, not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace MHLab.PATCH.Compression.ZIP
{
    public static class ZIPCompressor
    {
        public static event Action<Exception> OnException;

        // Unpacks archive into folder, overwriting. A failure goes to OnException (thrown when it has no handler).
        public static void ExtractZipFile(string archive, string password, string folder)
        {
            try
            {
                Extract(archive, password, folder, null, null);
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                Action<Exception> handler = OnException;
                if (handler == null)
                {
                    throw;
                }
                handler(ex);
            }
        }

        // Throws on failure; begin gets the entry count, step follows each entry. Returns the files written.
        internal static List<string> Extract(string archive, string password, string folder, Action<int> begin, Action step)
        {
            List<string> files = new List<string>();
            string root = Path.GetFullPath(folder + Path.DirectorySeparatorChar);
            Directory.CreateDirectory(root);
            using (ZipFile zip = new ZipFile(archive))
            {
                zip.Password = password;
                begin?.Invoke((int)zip.Count);
                foreach (ZipEntry entry in zip)
                {
                    string target = Path.GetFullPath(Path.Combine(root, entry.Name));
                    if (!target.StartsWith(root, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException(entry.Name + " points outside " + root);
                    }
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(target);
                    }
                    else if (entry.IsFile)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream input = zip.GetInputStream(entry))
                        using (FileStream output = File.Create(target))
                        {
                            input.CopyTo(output);
                        }
                        files.Add(entry.Name);
                    }
                    step?.Invoke();
                }
            }
            return files;
        }
    }
}

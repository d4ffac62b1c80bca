/*
 * Computes a file's MD5 as 32 lowercase hex characters with no separators, either in one
 * synchronous call or asynchronously in 4096-byte chunks on a pool thread. Both give the same
 * string, so either result can be compared with the lowercased cloud hash.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace LostAlphaConfigurator.Helpers
{
    public static class HashHelper
    {
        public static string GetFileHash(string p_path)
        {
            using (var l_md5 = MD5.Create())
            {
                using (var l_stream = File.OpenRead(p_path))
                {
                    // BitConverter gives uppercase pairs joined by dashes, so bytes AB 01 become
                    // "AB-01", which this turns into "ab01".
                    return BitConverter.ToString(l_md5.ComputeHash(l_stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        public static Task<string> GetFileHashAsync(string p_path)
        {
            return Task.Run(async () =>
             {
                 using (var l_md5 = MD5.Create())
                 {
                     using (var l_stream = new FileStream(p_path, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 4096, options: FileOptions.Asynchronous | FileOptions.SequentialScan))
                     {
                         var l_buffer = new byte[4096];
                         int l_read;

                         do
                         {
                             l_read = await l_stream.ReadAsync(l_buffer, 0, l_buffer.Length).ConfigureAwait(false);
                             if (l_read > 0)
                             {
                                 l_md5.TransformBlock(l_buffer, 0, l_read, null, 0);
                             }
                         } while (l_read > 0);

                         // A zero-length final block closes the hash, and Hash can only be read
                         // after it; an empty file still yields the MD5 of no data.
                         l_md5.TransformFinalBlock(l_buffer, 0, 0);
                         return BitConverter.ToString(l_md5.Hash).Replace("-", "").ToLowerInvariant();
                     }
                 }
             });
        }
    }
}

/*
 * Keeps an in-memory copy of the lines of user.ltx. Before each lookup it reloads the copy if the
 * path or the file's last write time has changed, so outside edits are picked up. Every read and
 * edit runs under one lock. SaveAsync backs up the file, rewrites it, then records the new write
 * time so that its own save is not re-read as a change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LostAlphaConfigurator.Helpers;

namespace LostAlphaConfigurator.Services
{
    /// <summary>
    /// Reads and writes the game's user.ltx (<see cref="PathHelper.UserFile"/>), one "key value" command per line
    /// </summary>
    public class UserLtxManager
    {
        private readonly object m_lock = new object();
        /// <summary>
        /// Write time of the loaded copy; DateTime.MinValue stands for a missing file.
        /// </summary>
        private DateTime m_lastWrite;
        private List<string> m_lines = new List<string>();
        private string m_path;

        public bool Contain(string p_key)
        {
            lock (m_lock)
            {
                return IndexOf(p_key) >= 0;
            }
        }

        public string GetValue(string p_key)
        {
            lock (m_lock)
            {
                var l_index = IndexOf(p_key);
                if (l_index < 0)
                {
                    return null;
                }

                var l_line = m_lines[l_index];
                // Strips the key and one separator. With key "vid_mode", the line "vid_mode
                // 1024x768" gives "1024x768" and a bare "vid_mode" line gives an empty string.
                return l_line.Length > p_key.Length ? l_line.Substring(p_key.Length + 1) : string.Empty;
            }
        }

        public void SetValue(string p_key, string p_value)
        {
            lock (m_lock)
            {
                var l_index = IndexOf(p_key);
                // Only the first matching line is replaced; later duplicates stay as they are, and
                // an absent key is appended at the end.
                var l_line = p_key + " " + p_value;

                if (l_index < 0)
                {
                    m_lines.Add(l_line);
                }
                else
                {
                    m_lines[l_index] = l_line;
                }
            }
        }

        public async Task SaveAsync()
        {
            string[] l_lines;
            string l_path;

            lock (m_lock)
            {
                // Load runs first so that the snapshot is taken against the current path; the disk
                // write itself happens outside the lock.
                Load();
                l_lines = m_lines.ToArray();
                l_path = m_path;
            }

            if (File.Exists(l_path))
            {
                File.Copy(l_path, PathHelper.UserFileBak, true);
            }

            using (var l_writer = new StreamWriter(l_path, false, Encoding.Default))
            {
                foreach (var l_line in l_lines)
                {
                    await l_writer.WriteLineAsync(l_line).ConfigureAwait(false);
                }
            }

            lock (m_lock)
            {
                // Skipped if another call has switched to a different user.ltx in the meantime, so
                // that file's timestamp is not overwritten with this one.
                if (m_path == l_path)
                {
                    m_lastWrite = File.GetLastWriteTimeUtc(l_path);
                }
            }
        }

        private int IndexOf(string p_key)
        {
            Load();
            // A match must be exact or the key followed by a space, so key "r2" does not hit the
            // line "r2_sun on".
            return m_lines.FindIndex(p_line => p_line == p_key || p_line.StartsWith(p_key + " ", StringComparison.Ordinal));
        }

        private void Load()
        {
            var l_path = PathHelper.UserFile;
            var l_lastWrite = File.Exists(l_path) ? File.GetLastWriteTimeUtc(l_path) : DateTime.MinValue;

            if (l_path == m_path && l_lastWrite == m_lastWrite)
            {
                return;
            }

            m_lines = l_lastWrite == DateTime.MinValue ? new List<string>() : File.ReadAllLines(l_path, Encoding.Default).ToList();
            m_path = l_path;
            m_lastWrite = l_lastWrite;
        }
    }
}

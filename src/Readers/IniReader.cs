using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LostAlphaConfigurator.Readers
{
    /// <summary>
    /// In-memory INI data: section → key → value, case-sensitive. Lines before the first section
    /// are ignored. There is no comment syntax, so every non-blank line inside a section must
    /// contain '='.
    /// </summary>
    public class IniReader
    {
        private Dictionary<string, Dictionary<string, string>> m_data;

        private readonly string m_filename;

        /// <summary>
        /// Initializes a new instance of the <see cref="IniReader"/> class. 
        /// </summary>
        /// <param name="p_filename">The ini filename which should be used.</param>
        public IniReader(string p_filename)
        {
            m_filename = p_filename;
            m_data = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Adds the specified <paramref name="p_section"/>.
        /// </summary>
        /// <param name="p_section">The section to be added.</param>
        public void Add(string p_section)
        {
            // A duplicate section throws instead of merging.
            if (Contain(p_section))
            {
                throw new ArgumentException("Section with name " + p_section + " already exists.");
            }

            m_data.Add(p_section, new Dictionary<string, string>());
        }

        /// <summary>
        /// Adds the specified <paramref name="p_section"/> with <paramref name="p_key"/> and <paramref name="p_value"/>.
        /// </summary>
        /// <param name="p_section">The section.</param>
        /// <param name="p_key">The key.</param>
        /// <param name="p_value">The value.</param>
        public void Add(string p_section, string p_key, string p_value)
        {
            // A duplicate key throws. A missing section is created first.
            if (Contain(p_section, p_key))
            {
                throw new ArgumentException("Key with name " + p_key + " in section " + p_section + " already exists.");
            }
            if (!Contain(p_section))
            {
                m_data.Add(p_section, new Dictionary<string, string>());
            }

            m_data[p_section].Add(p_key, p_value);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="p_section" /> contains p_key.
        /// </summary>
        /// <param name="p_section">The p_section.</param>
        /// <param name="p_key">The p_key.</param>
        /// <returns>
        ///   <c>true</c> if the specified <paramref name="p_section" /> contains p_key; otherwise, <c>false</c>.
        /// </returns>
        public bool Contain(string p_section, string p_key)
        {
            return m_data.ContainsKey(p_section) && m_data[p_section].ContainsKey(p_key);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="p_section" /> exists.
        /// </summary>
        /// <param name="p_section">The p_section.</param>
        /// <returns>
        ///   <c>true</c> if the specified <paramref name="p_section" /> exists; otherwise, <c>false</c>.
        /// </returns>
        public bool Contain(string p_section)
        {
            return m_data?.ContainsKey(p_section) ?? false;
        }

        /// <summary>
        /// Gets the keys in concrete section.
        /// </summary>
        /// <param name="p_section">The section.</param>
        /// <returns>Sting collection. Search result.</returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException"></exception>
        public string[] GetKeys(string p_section)
        {
            if (!Contain(p_section))
            {
                throw new KeyNotFoundException(p_section);
            }

            return m_data[p_section].Select(p_d => p_d.Key).ToArray();
        }

        /// <summary>
        /// Gets the sections.
        /// </summary>
        /// <returns>Sting collection. Search result.</returns>
        public string[] GetSections()
        {
            return m_data.Select(p_d => p_d.Key).ToArray();
        }

        /// <summary>
        /// Gets the value in <paramref name="p_section"/> with <paramref name="p_key"/>.
        /// </summary>
        /// <param name="p_section">The section.</param>
        /// <param name="p_key">The key.</param>
        /// <returns>Sting value. Search result.</returns>
        /// <exception cref="KeyNotFoundException">The <paramref name="p_section"/> or <paramref name="p_key"/> not found.</exception>
        public string GetValue(string p_section, string p_key)
        {
            // A missing key reports only the section name in the exception.
            if (!Contain(p_section) || !Contain(p_section, p_key))
            {
                throw new KeyNotFoundException(p_section);
            }

            return m_data[p_section][p_key];
        }

        /// <summary>
        /// Gets the value in <paramref name="p_section"/> with <paramref name="p_key"/>.
        /// </summary>
        /// <param name="p_section">The section.</param>
        /// <param name="p_key">The key.</param>
        /// <param name="p_localized">The key localized state.</param>
        /// <returns>Sting value. Search result.</returns>
        /// <exception cref="KeyNotFoundException">The <paramref name="p_section"/> or <paramref name="p_key"/> not found.</exception>
        public string GetValue(string p_section, string p_key, bool p_localized)
        {
            if (!Contain(p_section) || !Contain(p_section, p_key))
            {
                throw new KeyNotFoundException(p_section);
            }

            var l_culture = CultureInfo.DefaultThreadCurrentCulture;
            // Culture "ru" looks for "key.ru". English or a null DefaultThreadCurrentCulture uses
            // the plain key. The thread's current culture is not consulted.
            var l_mask = (@"." + (l_culture?.TwoLetterISOLanguageName.ToLower() ?? "en")).Replace(@".en", string.Empty);

            // Falls back to the plain key when the localized one is absent or p_localized is
            // false.
            return Contain(p_section, p_key + l_mask) && p_localized ? m_data[p_section][p_key + l_mask] : m_data[p_section][p_key];
        }

        /// <summary>
        /// Reads file data with settled m_filename.
        /// </summary>
        /// <exception cref="FileNotFoundException">File not found =(</exception>
        public void Read()
        {
            if (!File.Exists(m_filename))
            {
                throw new FileNotFoundException(m_filename);
            }

            // Existing data, including unsaved changes, is dropped. A format error midway leaves
            // only the sections read so far.
            m_data = new Dictionary<string, Dictionary<string, string>>();

            using (var l_reader = new StreamReader(m_filename, Encoding.UTF8))
            {
                string l_line = null;

                // Keeps looping at end of stream while a header is pending, so a header on the
                // last line still becomes an empty section.
                while (!l_reader.EndOfStream || l_line?.StartsWith("[") == true)
                {
                    // Reuses the header that ended the previous section instead of reading past
                    // it.
                    l_line = l_line?.StartsWith("[") == true ? l_line : l_reader.ReadLine();
                    if (l_line == null || !l_line.StartsWith("["))
                    {
                        continue;
                    }

                    var l_sectionValue = new Dictionary<string, string>();
                    string l_value;

                    while (true)
                    {
                        // Reads key lines until the next header or end of stream. Blank lines are
                        // skipped.
                        l_value = l_reader.ReadLine();

                        if (!string.IsNullOrWhiteSpace(l_value))
                        {
                            if (l_value.StartsWith("["))
                            {
                                break;
                            }
                            if (l_value.IndexOf("=", StringComparison.Ordinal) == -1)
                            {
                                throw new FileFormatException(new Uri(m_filename));
                            }

                            // Splits at the first '=' only: "a=b=c" gives key "a" and value "b=c".
                            // Nothing is trimmed, so "a = b" gives key "a " and value " b".
                            var l_values = l_value.Split('=');
                            // A key repeated within one section throws ArgumentException.
                            l_sectionValue.Add(l_values[0], string.Join("=", l_values.Skip(1)));
                        }

                        if (l_reader.EndOfStream)
                        {
                            break;
                        }
                    }

                    // The first and last characters are dropped, so "[video]" becomes "video" and
                    // "[video] " becomes "video]". A repeated section name throws.
                    m_data.Add(l_line.Substring(1, l_line.Length - 2), l_sectionValue);
                    // Passes the header that ended this section, or the last line read, to the
                    // outer loop.
                    l_line = l_value;
                }
            }
        }

        /// <summary>
        /// Asynchronously reads file data with settled m_filename.
        /// </summary>
        /// <exception cref="FileNotFoundException">File not found =(</exception>
        public async Task ReadAsync()
        {
            if (!File.Exists(m_filename))
            {
                throw new FileNotFoundException(m_filename);
            }

            m_data = new Dictionary<string, Dictionary<string, string>>();

            using (var l_reader = new StreamReader(m_filename, Encoding.UTF8))
            {
                // The first line is read before the loop. Parsing rules match Read.
                string l_line = await l_reader.ReadLineAsync().ConfigureAwait(false);

                while (!l_reader.EndOfStream || l_line?.StartsWith("[") == true)
                {
                    if (l_line?.StartsWith("[") != true)
                    {
                        l_line = await l_reader.ReadLineAsync().ConfigureAwait(false);
                        continue;
                    }

                    var l_sectionValue = new Dictionary<string, string>();
                    string l_value;

                    while (true)
                    {
                        l_value = await l_reader.ReadLineAsync().ConfigureAwait(false);

                        if (!string.IsNullOrWhiteSpace(l_value))
                        {
                            if (l_value.StartsWith("["))
                            {
                                break;
                            }
                            if (l_value.IndexOf("=", StringComparison.Ordinal) == -1)
                            {
                                throw new FileFormatException(new Uri(m_filename));
                            }

                            var l_values = l_value.Split('=');
                            l_sectionValue.Add(l_values[0], string.Join("=", l_values.Skip(1)));
                        }

                        if (l_reader.EndOfStream)
                        {
                            break;
                        }
                    }

                    m_data.Add(l_line.Substring(1, l_line.Length - 2), l_sectionValue);
                    // Passes the header that ended this section to the outer loop.
                    l_line = l_value;
                }
            }
        }

        /// <summary>
        /// Removes the specified <paramref name="p_section" />.
        /// </summary>
        /// <param name="p_section">The p_section.</param>
        public void Remove(string p_section)
        {
            // Removing a missing section does nothing.
            m_data.Remove(p_section);
        }

        /// <summary>
        /// Removes the specified <paramref name="p_key"/>.
        /// </summary>
        /// <param name="p_section">The section string.</param>
        /// <param name="p_key">The key string.</param>
        /// <exception cref="KeyNotFoundException">Section with name + <paramref name="p_section"/> not found. </exception>
        public void Remove(string p_section, string p_key)
        {
            // A missing key inside an existing section is ignored, but a missing section throws.
            if (!Contain(p_section))
            {
                throw new KeyNotFoundException("Section with name " + p_section + " not found.");
            }

            m_data[p_section].Remove(p_key);
        }

        /// <summary>
        /// Saves ini data to the specified file.
        /// </summary>
        /// <param name="p_filename">Ini file path.</param>
        public void Save(string p_filename)
        {
            // Overwrites the file. Sections and keys come out sorted with the current culture's
            // comparer, not in their read order. Values containing '=' read back intact.
            using (var l_writer = new StreamWriter(p_filename))
            {
                foreach (var l_keyValuePair in m_data.OrderBy(p_k => p_k.Key))
                {
                    l_writer.WriteLine("[" + l_keyValuePair.Key + "]");
                    foreach (var l_keyValue in l_keyValuePair.Value.OrderBy(p_k => p_k.Key))
                    {
                        l_writer.WriteLine(l_keyValue.Key + "=" + l_keyValue.Value);
                    }
                }
            }
        }
        
        /// <summary>
        /// Saves ini data with settled m_filename.
        /// </summary>
        public void Save()
        {
            Save(m_filename);
        }

        /// <summary>
        /// Saves ini data asynchronously with settled m_filename.
        /// </summary>
        public Task SaveAsync()
        {
            return SaveAsync(m_filename);
        }

        /// <summary>
        /// Saves ini data asynchronously to the specified file.
        /// </summary>
        /// <param name="p_filename">Ini file path.</param>
        public async Task SaveAsync(string p_filename)
        {
            // Same output as Save.
            using (var l_writer = new StreamWriter(p_filename))
            {
                foreach (var l_keyValuePair in m_data.OrderBy(p_k => p_k.Key))
                {
                    await l_writer.WriteLineAsync("[" + l_keyValuePair.Key + "]").ConfigureAwait(false);
                    foreach (var l_keyValue in l_keyValuePair.Value.OrderBy(p_k => p_k.Key))
                    {
                        await l_writer.WriteLineAsync(l_keyValue.Key + "=" + l_keyValue.Value).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the specified <paramref name="p_value" /> in <paramref name="p_section" /> with <paramref name="p_key" />.
        /// </summary>
        /// <param name="p_section">The section.</param>
        /// <param name="p_key">The key.</param>
        /// <param name="p_value">The value.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">The <paramref name="p_section" /> or <paramref name="p_key" /> not found.</exception>
        public void SetValue(string p_section, string p_key, string p_value)
        {
            if (!Contain(p_section) || !Contain(p_section, p_key))
            {
                throw new KeyNotFoundException(p_section);
            }

            // Only replaces existing keys. New keys must go through Add.
            m_data[p_section][p_key] = p_value;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Elysium.K2.Util
{
    /// <summary>
    /// Flat key=value reader; sections are skipped, so keys from all sections share one dictionary.
    /// </summary>
    public class IniFile
    {
        /// <summary>
        /// constructor: load ini file
        /// </summary>
        /// <param name="path">path to ini file</param>
        public IniFile(string path, Encoding enc = null)
        {
            // Without an explicit encoding the system default code page is used.
            if (enc == null)	enc = Encoding.Default;
            Load(path, enc);
        }

        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        /// <summary>
        /// item match to key=value
        /// foo=bar
        /// foo (key) = bar (value)
        ///
        /// note: this property returns NULL when corresponding value does not exists.
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>value. if key does not exits, return null</returns>
        public string this[string key] {
            get {
                if (entries.ContainsKey(key))
                    return entries[key];
                return null;
            }
        }

        private void Load(string path, Encoding enc)
        {
            string[] lines = File.ReadAllLines(path, enc);
            foreach (var line in lines) {
                if (line.Trim().Length == 0) continue; // skip blank line
                // Lines with ; or [ as their first non-blank character are skipped.
                if (line.TrimStart().StartsWith(";")) continue; // skip comment
                if (line.TrimStart().StartsWith("[")) continue; // skip section

                // Splits at the first '=' only, so values may contain '='; nothing is trimmed. A
                // line without '=' throws; a repeated key, as in another section, takes the last
                // value.
                string[] str = line.Split(new char[] { '=' }, 2);
                entries[str[0]] = str[1];
            }
        }
    }
}

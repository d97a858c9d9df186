using System;
using System.Collections.Generic;
using System.IO;

namespace Drarivan.Loader.Net
{
	/// <summary>
	/// Worker Loader Ini Reader is a simple reader for INI files. It can read a 
	/// typically key-value formatted INI file and return the data held within the 
    /// file.
	/// </summary>
	internal class SimpleIniReader
	{
        /// <summary>
        /// Section and key lookups ignore case; a later duplicate section or key replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> ini = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Gets the keys under the specified section.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        internal string[] GetKeys(string section)
        {
            if (!this.ini.ContainsKey(section) || this.ini[section].Keys.Count == 0)
                return new string[0];

            string[] keys = new string[this.ini[section].Keys.Count];
            this.ini[section].Keys.CopyTo(keys, 0);

            return keys;
        }

        /// <summary>
        /// Gets the sections.
        /// </summary>
        /// <returns></returns>
        internal string[] GetSections()
        {
            if (this.ini.Keys.Count == 0)
                return new string[0];

            string[] values = new string[this.ini.Keys.Count];
            this.ini.Keys.CopyTo(values, 0);

            return values;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        internal string GetValue(string section, string key)
        {
            return this.GetValue(section, key, "");
        }

		/// <summary>
		/// Gets the specified value.
		/// </summary>
		/// <param name="section">Value for a valid section.</param>
		/// <param name="key">The key.</param>
		/// <param name="defaultValue">Default string to return if value is not found.</param>
		/// <returns></returns>
        internal string GetValue(string section, string key, string defaultValue)
        {
            // check here for the key
            if (!this.ini.ContainsKey(section))
                return defaultValue;

            if (!this.ini[section].ContainsKey(key))
                return defaultValue;

			string ret = this.ini[section][key];

			// take off quotes if present
			if (ret.Length > 1 && ret[0] == '"' && ret[ret.Length - 1] == '"')
			{
				return ret.Substring(1, ret.Length - 2);
			}
			return this.ini[section][key];
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleIniReader"/> class.
		/// </summary>
		/// <param name="file">The file.</param>
        internal SimpleIniReader(string file)
        {
            string readFile = File.ReadAllText(file);

            Dictionary<string, string> currentSection = null;

            // read all lines
            string[] lines = readFile.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string _line = line.Trim();

                // check if empty
                if (String.IsNullOrEmpty(_line))
                    continue;

                // comment line, ignore
                if (_line[0] == ';' || _line[0] == '#')
                    continue;

                // section header
                if (_line.StartsWith("[") && _line.EndsWith("]"))
                {
                    currentSection = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                    // A repeated header starts a new empty dictionary, dropping keys read under
                    // the earlier one.
                    this.ini[_line.Substring(1,_line.LastIndexOf("]")-1)] = currentSection;
                    continue;
                }
                else
                {
                    // don't add values for sections that don't exist
                    if (currentSection == null)
                        continue;
                }

                // key line, add to current section key value dictionary.
                if (currentSection != null)
                {
                    int firstEquals = _line.IndexOf("=");

                    // A line without '=' becomes a key with an empty value; only the first '='
                    // separates, so values may contain '='.
                    if (firstEquals == -1)
                        currentSection[_line] = "";
                    else
                        currentSection[_line.Substring(0, firstEquals).Trim()] = _line.Substring(firstEquals + 1).Trim();

                }
            }
        }
	}
}

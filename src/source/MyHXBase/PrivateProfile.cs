using System;
using System.IO;

namespace HX_Base
{
    /// <summary>
    /// reads Windows INI files: [section] headers, key=value lines and ; comments
    /// </summary>
    public static class PrivateProfile
    {
        #region Public function
        /// <summary>
        /// read a string; a missing file or key gives the default
        /// </summary>
        public static void GetString(string section, string key, string defaultValue, out string value, string iniPath)
        {
            value = Find(section, key, iniPath) ?? defaultValue;
        }

        /// <summary>
        /// read an integer; a missing file or key, or a value that is no number, gives the default
        /// </summary>
        public static int GetInt(string section, string key, int defaultValue, string iniPath)
        {
            int value;
            return int.TryParse(Find(section, key, iniPath), out value) ? value : defaultValue;
        }
        #endregion

        #region Protected function
        /// <summary>
        /// the value of a key in a section, or null when the file or key is missing
        /// </summary>
        private static string Find(string section, string key, string iniPath)
        {
            if (!File.Exists(iniPath))
            {
                return null;
            }

            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(iniPath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                int equals = line.IndexOf('=');
                if (inSection && equals > 0 && !line.StartsWith(";")
                    && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return null;
        }
        #endregion
    }
}

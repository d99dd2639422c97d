using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace PublicInterface
{
    /// <summary>
    /// loads the string table of PublicSearcherData
    /// </summary>
    internal static class PublicSearcherStrings
    {
        /// <summary>
        /// read the embedded table: one line for each offset, the offset, a tab, then the string
        /// </summary>
        public static void Load()
        {
            // Lines with no tab, or with the tab first, are skipped. An offset that is not a
            // number makes int.Parse throw. A repeated offset keeps the later string.
            Dictionary<int, string> table = new Dictionary<int, string>();
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PublicInterface.PublicSearcherData.txt");
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                    {
                        table[int.Parse(line.Substring(0, tab))] = line.Substring(tab + 1);
                    }
                }
            }
            // Set only after the whole resource is read, so Load must run before ZZjUuhaX4.
            a.jlu9VlUx8l7734CVMZ.table = table;
        }
    }

    internal static class a
    {
        /// <summary>
        /// the strings of PublicSearcherData, by offset
        /// </summary>
        public static class jlu9VlUx8l7734CVMZ
        {
            internal static Dictionary<int, string> table;

            /// <summary>
            /// the string stored at offset
            /// </summary>
            public static string ZZjUuhaX4(int offset)
            {
                return table[offset];
            }
        }
    }
}

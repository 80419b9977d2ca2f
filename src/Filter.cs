/*
 * Parses "key;value" filter settings into a map from each lowercased key to its values. Versions
 * looks a key up without regard to case, and Products lists every key.
 */
namespace eDownloadManager
{
    using System.Collections.Generic;
    using System.Collections.Specialized;

    public class Filter
    {
        /// <summary>
        /// Keyed by the lowercased first token. Each entry holds the second tokens seen for that
        /// key, in input order, and may be empty.
        /// </summary>
        private Dictionary<string, StringCollection> m_Filter = new Dictionary<string, StringCollection>();
        private StringCollection m_Products = new StringCollection();
        private StringCollection m_Versions = new StringCollection();

        public Filter(StringCollection FilterStrings)
        {
            foreach (string s in FilterStrings)
            {
                // Only the first two tokens are used, so "Office;2010;x" adds "2010" to key
                // "office". A line with no ';' registers its key with no values, and repeating
                // such a line changes nothing.
                string[] tokens = s.Split(new char[] { ';' });
                string key = tokens[0].ToLower();
                if (m_Filter.ContainsKey(key) && tokens.Length > 1)
                {
                    m_Filter[key].Add(tokens[1]);
                }
                else if (!m_Filter.ContainsKey(key))
                {
                    StringCollection value = new StringCollection();
                    if (tokens.Length > 1)
                    {
                        value.Add(tokens[1]);
                    }
                    m_Filter.Add(key, value);
                }
            }
        }

        public StringCollection Versions(string ProductName)
        {
            if (m_Filter.ContainsKey(ProductName.ToLower()))
            {
                return m_Filter[ProductName.ToLower()];
            }
            else
            {
                return new StringCollection();
            }
        }

        public StringCollection Products() 
        {
            string[] keys = new string[m_Filter.Keys.Count];
            m_Filter.Keys.CopyTo(keys, 0);
            StringCollection sc = new StringCollection();
            sc.AddRange(keys);
            return sc;
        }

        public static Filter GetFilter(StringCollection FilterSettings)
        {
            return new Filter(FilterSettings);
        }
    }

}

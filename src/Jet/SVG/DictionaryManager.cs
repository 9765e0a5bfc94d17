/*
 * Caches named DictionaryResource objects and exposes the most recently constructed manager
 * through a static instance. Dictionaries come from the Database path or from raw data and are
 * cached only when loading succeeds. When the requested name is missing, lookups fall back to
 * whichever cached dictionary enumerates first.
 */
using Jet;
using System.Collections.Generic;
using System.Linq;

namespace Jet.SVG
{
    public class DictionaryManager
    {
        /// <summary>
        /// Set by the constructor, so each new manager replaces the previous one; null until one is
        /// created.
        /// </summary>
        static DictionaryManager m_this = null;
        Dictionary<string, DictionaryResource> m_Dictionaries = new Dictionary<string, DictionaryResource>();

        //---------------------------
        public DictionaryManager()
        {
            m_this = this;
        }

        //---------------------------
        public static DictionaryManager Instance()
        {
            return m_this;
        }

        /// <summary>
        /// Returns null when no manager exists; otherwise it goes through GetDictionary, which
        /// needs at least one cached dictionary.
        /// </summary>
        public static string GetPhraseFromDefultDictionary(string str)
        {
            if (m_this != null)
            {
                return m_this.GetDictionary().GetPhrase(str);
            }
            return null;
        }

        //---------------------------
        public DictionaryResource LoadDictionary(string str)
        {
            // A failed load is not cached, so the next call with the same name tries the file
            // again.
            if (!m_Dictionaries.ContainsKey(str))
            {
                DictionaryResource dict = new DictionaryResource();

                string path = "Database/" + str;
                if (dict.Load(path))
                {
                    m_Dictionaries.Add(str, dict);
                }
            }

            if (m_Dictionaries.ContainsKey(str))
            {
                return m_Dictionaries[str];
            }

            // return first default if we cant find one
            if (m_Dictionaries.Count > 0)
            {
                return m_Dictionaries.First().Value;
            }

            return null;
        }

        //Reload from loaded string

        public DictionaryResource ReLoadDictionaryFromData(string data, string name)
        {
            DictionaryResource dict = null;
            // An existing entry is reloaded in place rather than replaced with a new object.
            if (m_Dictionaries.ContainsKey(name))
            {
                dict = m_Dictionaries[name];
            }
            else
            {
                dict = new DictionaryResource();
            }

            if (dict.LoadFromData(data))
            {
                m_Dictionaries[name] = dict;
            }

            if (m_Dictionaries.ContainsKey(name))
            {
                return m_Dictionaries[name];
            }

            // return first default if we cant find one
            if (m_Dictionaries.Count > 0)
            {
                return m_Dictionaries.First().Value;
            }

            return null;
        }

        //---------------------------
        public DictionaryResource GetDictionary()
        {
            // Enumerable.First throws InvalidOperationException when nothing is cached.
            return m_Dictionaries.First().Value;
        }
    }
}

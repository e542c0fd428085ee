/*
 * Keeps an INI-style settings file in two static dictionaries. Values maps each key to its string,
 * and Categories records which section header each key is written under. Init reads the file and
 * remembers its name, GetValue and SetValue work only on memory, and SaveIniFile rewrites the
 * whole file from both dictionaries. Keys are global, so the same key under two sections shares
 * one value. Init must run before SaveIniFile so that the file name is set.
 */
using Brarenix.Musketeer.Shared.RILShared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brarenix.Musketeer.Server
{
    public static class IniFile
    {       
        #region Consts

        /// <summary>
        /// New keys created through SetValue go into this section; it keeps its brackets because
        /// headers are stored as whole lines.
        /// </summary>
        private const string DEFAULT_CATEGORY = "[Misc]";

        #endregion

        #region Private Properties

        private static string IniFileName { get; set; }

        #endregion

        #region Public Properties

        private static Dictionary<string, HashSet<string>> Categories { get; set; } = new Dictionary<string, HashSet<string>>();
        public static Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        #endregion

        #region Public Methods

        /// <summary>
        /// If the file is missing, the dictionaries stay as they are but the name is still
        /// recorded, so a later save creates the file. Reading adds to existing entries instead of
        /// clearing them, and any exception is logged, not thrown.
        /// </summary>
        public static void Init(string filename)
        {
            try
            {
                IniFileName = filename;
                FileInfo inf = new FileInfo(filename);
                if (!inf.Exists)
                    return;

                using (StreamReader sr = new StreamReader(filename))
                {
                    string line = "";
                    string currentInCategory = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        // A repeated header replaces its key set, so only the keys after its last
                        // occurrence are saved under it.
                        if (line.StartsWith("["))
                        {
                            currentInCategory = line;
                            Categories[currentInCategory] = new HashSet<string>();
                        }
                        else
                        {
                            int i = line.IndexOf('=');
                            // Requiring i > 0 skips lines with no '=' and lines with an empty key.
                            // Pairs that come before any header go into a section with an empty
                            // name. For "Port = 8080", i is 5, the key is "Port" and the value is
                            // "8080".
                            if (i > 0)
                            {
                                string key = line.Remove(i).Trim();
                                string value = line.Substring(i + 1, line.Length - i - 1).Trim();
                                Values[key] = value;
                                if (!Categories.ContainsKey(currentInCategory))
                                    Categories[currentInCategory] = new HashSet<string>();
                                Categories[currentInCategory].Add(key);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
        }

        public static void Init()
        {
            Init(IniFileName);
        }

        public static string GetValue(string key, string defvalue)
        {
            string value = "";
            if (Values.TryGetValue(key, out value))
                return value;
            return defvalue;
        }

        public static void SetValue(string key, string value)
        {
            // A new key goes under [Misc]; an existing key keeps its section and only its value
            // changes.
            if (!Values.ContainsKey(key))
            {
                if (!Categories.ContainsKey(DEFAULT_CATEGORY))
                {
                    Categories.Add(DEFAULT_CATEGORY, new HashSet<string>());
                }
                Categories[DEFAULT_CATEGORY].Add(key);
            }
            Values[key] = value;
        }

        public static bool SaveIniFile()
        {
            try
            {
                // Passing false for append truncates the file. Sections come out in dictionary
                // order, each followed by a blank line, and keys with empty values are left out.
                // If writing fails, the error is logged and the method returns false.
                using (StreamWriter sw = new StreamWriter(IniFileName, false))
                {
                    foreach (string cat in Categories.Keys)
                    {
                        sw.WriteLine(cat);
                        foreach (string key in from string key in Categories[cat]
                                               where !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(Values[key])
                                               select key)
                        {
                            if (string.IsNullOrWhiteSpace(key)) continue;

                            string value = "";
                            if (!Values.TryGetValue(key, out value))
                                continue;
                            sw.WriteLine(key + "=" + value);
                        }
                        sw.WriteLine();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                RILCommonDebug.ErrorLog(e);
            }
            return false;
        }

        #endregion
    }
}

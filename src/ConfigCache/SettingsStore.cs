/*
 * Keeps an in-memory key/value settings table, read from and written back to a text file of
 * "key=value" lines grouped under section header lines. `values` holds the settings, and
 * `sections` records which keys belong under each header so `SaveFile` can write them back in
 * groups. `LoadFile` must run first, because it sets the path that `Reload` and `SaveFile` use.
 * Keys added later through `SetValue` or `SetValues` go under "[Misc]".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Brarenix.Musketeer.Shared.RILShared;

namespace ConfigCache
{
    static class SettingsStore
    {
        const string MiscSection = "[Misc]";
        
        private static readonly Dictionary<String, String> values;
        /// <summary>
        /// Maps a header line to its keys in the order they were added, with "" for keys read
        /// before any header. Every key listed here is also in `values`.
        /// </summary>
        private static readonly Dictionary<string, List<string>> sections;
        private static string filePath;
        
        static SettingsStore()
        {
            values = new Dictionary<String, String>();
            sections = new Dictionary<string, List<string>>();
        }

        public static Dictionary<string, string> CopyValues()
        {
            // Returns a separate dictionary, so callers can add or remove entries without changing
            // the store.
            return values.Keys.ToDictionary(key => key, Key => values[Key]);
        }
        
        public static void SetValues(Dictionary<string, string> newValues)
        {
            foreach (var key in newValues.Keys)
            {
                SetValue(key, newValues[key]);
            }
        }
        
        public static void LoadFile(string path)
        {
            try
            {
                // The path is stored even when the file is missing. In that case the current
                // values stay loaded, and a later `SaveFile` creates the file.
                filePath = path;
                FileInfo fileInfo = new FileInfo(path);
                if (fileInfo.Exists)
                {
                    values.Clear();
                    sections.Clear();
                    StreamReader reader = new StreamReader(path);
                    string line;
                    string section = "";
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only lines beginning with "[Misc]" start a new section. Other bracketed
                        // lines fail the two-part split below and are skipped, so their keys join
                        // the current section. A repeated header makes `Add` throw, which ends
                        // loading through the catch.
                        if (line.StartsWith(MiscSection))
                        {
                            section = line;
                            sections.Add(section, new List<string>());
                        }
                        else
                        {
                            string[] parts = line.Split('=');
                            // Exactly one '=' is required, so "a=b=c" is skipped. For a repeated
                            // key, the first value wins.
                            if ((parts.Length == 2) && (!values.ContainsKey(parts[0].Trim())))
                            {
                                values.Add(parts[0].Trim(), parts[1].Trim());
                                if (!sections.ContainsKey(section))
                                {
                                    sections.Add(section, new List<string>());
                                }
                                sections[section].Add(parts[0].Trim());
                            }
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception exception)
            {
                exception.ErrorLog();
            }
        }
        
        public static void Reload()
        {
            LoadFile(filePath);
        }
        
        public static string GetValueOrDefault(string key, string defaultValue)
        {
            try
            {
                // A null key makes `ContainsKey` throw; the exception is passed to `ErrorLog` and
                // the default is returned.
                if (values.ContainsKey(key))
                {
                    return values[key];
                }
            }
            catch (Exception e)
            {
                e.ErrorLog();
            }
            return defaultValue;
        }
        
        public static void SetValue(string key, string value)
        {
            // An existing key keeps its original section; only new keys are filed under "[Misc]".
            if (values.ContainsKey(key))
            {
                values[key] = value;
            }
            else
            {
                values.Add(key, value);
                if (sections.ContainsKey("[Misc]"))
                {
                    sections["[Misc]"].Add(key);
                }
                else
                {
                    sections.Add("[Misc]", new List<string>(new [] { key }));
                }
            }
        }
        
        public static bool SaveFile()
        {
            StreamWriter streamWriter = null;
            try
            {
                // Passing false overwrites the file. A null `filePath` (`LoadFile` never called)
                // throws here, so the method returns false.
                streamWriter = new StreamWriter(filePath, false);
                foreach (string option in sections.Keys)
                {
                    streamWriter.WriteLine(option);
                    // Keys with empty values are not written, so they disappear after the next
                    // `Reload`. The "" section writes a blank header line, which `LoadFile` skips.
                    foreach (string csvm in sections[option].Where(key => !String.IsNullOrEmpty(key) && !string.IsNullOrEmpty(values[key])))
                    {
                        streamWriter.WriteLine(csvm + "=" + values[csvm]);
                    }
                    streamWriter.WriteLine();
                }
                return true;
            }
            catch (Exception exception)
            {
                exception.ErrorLog();
                return false;
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
        }
    }
}

/*
 * Loads a key=value ini file into a static dictionary once, when the singleton is first built, and
 * serves all later reads and writes from that dictionary. At load, property names are trimmed and
 * upper-cased, and section headers and '#' lines are kept as keys with empty values. A write
 * replaces the entry and rewrites the whole file from the dictionary. The static reader is closed
 * after loading but stays non-null, and reads and writes treat that as the sign that a file was
 * found. Restart reloads from a given path under the same lock that guards reads and writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IEX.Utilities;

namespace Ralnoren.Common.Utilities
{
    internal class IniFile
    {
        #region Fields

        /// <summary>
        /// Volatile so that the unlocked first check in Instance sees the object only after it is
        /// fully constructed.
        /// </summary>
        private static volatile IniFile instance;

        /// <summary>
        /// Null only when no ini file existed at construction, or if Restart has never opened one;
        /// a closed reader is still non-null.
        /// </summary>
        private static StreamReader file = null;
        private static string iniFullPath = null;
        /// <summary>
        /// Holds upper-cased property names and whole section and comment lines. It also serves as
        /// the lock object for reads, writes and Restart.
        /// </summary>
        private static Dictionary<string, string> properties = new Dictionary<string, string>();
        private static object lockInstantiation = new object();
        #endregion


        #region Public Properties

        public static IniFile Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockInstantiation)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from constructing twice. A second construction would reload into the
                        // same static dictionary and log every key as a duplicate.
                        if (instance == null)
                        {
                            instance = new IniFile();
                        }
                    }
                }

                return instance;
            }
        }

        #endregion

        #region Public Methods
        public void Start()
        {
        }
        #endregion

        #region Private Ctor
        IniFile()
        {
            // A configured path that does not exist leaves file null; the code does not fall back
            // to the default name in that case.
            if (iniFullPath != null)
            {
                // This is needed for StreamCrawlerUI app to specify full path of Ralnoren.ini file
                if (File.Exists(iniFullPath))
                {
                    file = new StreamReader(iniFullPath);
                }
            }
            else if (File.Exists("Ralnoren.ini"))    // This is default
            {
                file = new StreamReader("Ralnoren.ini");
            }
            
            // Splitting on both CR and LF with empty entries removed drops blank lines, so
            // "a=1\r\n\r\nb=2" gives two lines. When no file exists, the array is empty and the
            // dictionary stays empty.
            string[] lines = file != null ? file.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];

            CreatePropertiesDB(lines);

            if (file != null)
            {
                file.Close();
            }

            printToLogger();
        }

        #endregion

        #region Private Static Methods
        static void CreatePropertiesDB(string[] lines)
        {

            string propertyName = "";
            string value = "";
            foreach (string aLine in lines)
            {
                // ON LINUX if ini file is built on WINDOWS, then when reading line, '\r' stays at the end of the
                // line. So SPLIT into lines works on CR + LF and on CR and on LF, but there remains '\r' at the end.
                // We remove it with TrimEnd() - See below!!!
                if (aLine == " ")
                {
                    continue;
                }
                if (aLine.IndexOf('=') == -1)
                {
                    // A line without '=' is kept as a name with an empty value, which IniReadValue
                    // treats as unset.
                    propertyName = aLine;
                    value = "";
                }
                else
                {
                    // Splits at the first '=' only, so "DB_CONNECTION=Server=x;Db=y" gives the
                    // name DB_CONNECTION and the value "Server=x;Db=y".
                    propertyName = aLine.Remove(aLine.IndexOf('='), (aLine.Length - aLine.IndexOf('=')));
                    value = aLine.Remove(0, aLine.IndexOf('=') + 1);
                }

                try
                {
                    // The test uses the text before any '=', but the stored key is the whole
                    // trimmed line, so "# a=b" is kept entire as a comment.
                    if ((propertyName.TrimStart().StartsWith("[")) || (propertyName.TrimStart().StartsWith("#")))
                    {
                        // BLOCK Start or Comment
                        if (properties.ContainsKey(aLine))
                        {
                            Tracer.Write(Tracer.TraceLevel.Warning, "duplication found" + aLine, "Ralnoren");
                        }
                        else
                        {
                            properties.Add(aLine.TrimStart(), "");
                        }
                    }
                    else
                    {
                        // Property
                        if (properties.ContainsKey(propertyName.TrimEnd().TrimStart().ToUpper()))
                        {
                            Tracer.Write(Tracer.TraceLevel.Warning, "IniFile() duplication found" + propertyName, "Ralnoren");
                        }
                        else
                        {
                            properties.Add(propertyName.TrimEnd().TrimStart().ToUpper(), value.TrimEnd().TrimStart());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Write(Tracer.TraceLevel.Error, "propertyName = " + propertyName, ex, "Ralnoren");
                }
            }
        }

        static string GetAllPropertiesDB()
        {
            string cfgProperties = "";
            // Monitor locks are re-entrant, so Restart can call this while it already holds the
            // lock.
            lock (properties)
            {
                foreach (KeyValuePair<string, string> item in properties)
                {
                    // Writes a blank line before each section header except the first, headers and
                    // comments on lines of their own, and properties as KEY=value in dictionary
                    // order. Keys come out upper-cased, and blank or duplicate lines from the
                    // original file are not restored.
                    if (item.Key.StartsWith("["))
                    {
                        if (cfgProperties != "")
                        {
                            cfgProperties += "\r\n"; // Add CRLF to seperate between sections
                        }
                        cfgProperties += item.Key + "\r\n";
                    }
                    else if (item.Key.StartsWith("#"))
                    {
                        // LIVE comment
                        cfgProperties += item.Key + "\r\n";
                    }
                    else
                    {
                        cfgProperties += item.Key + "=" + item.Value + "\r\n";
                    }
                }
            }
            return cfgProperties;
        }

        static void printToLogger()
        {
            try
            {
                // Repeats the constructor's existence check only to choose between an error entry
                // and a full dump of the loaded settings.
                if (iniFullPath != null)
                {
                    if (!File.Exists(iniFullPath))
                    {
                        Tracer.Write(Tracer.TraceLevel.Error, "IniFile() " + iniFullPath + " does NOT exist !!!", "Ralnoren");
                        return;
                    }
                }
                else if (!File.Exists("Ralnoren.ini"))
                {
                    Tracer.Write(Tracer.TraceLevel.Error, "IniFile() StreamCrawler.ini does NOT exist !!!", "Ralnoren");
                    return;
                }

                Tracer.Write(Tracer.TraceLevel.Info, "Ralnoren.ini :\r\n" + GetAllPropertiesDB(), "Ralnoren");
            }
            catch (Exception ex)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "", ex, "Ralnoren");
            }
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Affects loading only when called before Instance is first built; once a file was found,
        /// it also decides where IniWriteValue saves.
        /// </summary>
        public static void SetIniPath(string iniPath)
        {
            iniFullPath = iniPath;
        }

        //Restart and reread your Ralnoren.ini file if required during runtime
        public static void Restart(string iniPath)
        {
            string[] lines;
            try
            {
                // If the path cannot be opened, the constructor throws before iniFullPath or the
                // dictionary change, so the old settings stay in force.
                file = new StreamReader(iniPath);
                iniFullPath = iniPath;

                // Clearing and refilling under the lock means a reader that also locks never sees
                // a half-filled dictionary.
                lock (properties)
                {
                    lines = file.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    properties.Clear();

                    CreatePropertiesDB(lines);

                    Tracer.Write(Tracer.TraceLevel.Info, "Ralnoren.ini :\r\n" + GetAllPropertiesDB(), "Ralnoren");
                }
            }
            catch (Exception ex)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "", ex, "Ralnoren");
            }
            file?.Close();
        }

        public static string IniReadValue(string Key, string sDef)
        {
            // When no file was found at load, every read returns the default, and IniWriteValue
            // refuses to store anything either.
            if (file == null)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "Ralnoren.ini NOT found", "Ralnoren");
                return sDef;
            }

            try
            {
                lock (properties)
                {
                    if (properties.ContainsKey(Key.ToUpper()))
                    {
                        // An empty stored value, as from "KEY=" or a line with no '=', counts as
                        // unset and yields the caller's default.
                        if (properties[Key.ToUpper()] == "")
                        {
                            return sDef;
                        }
                        else
                        {
                            return properties[Key.ToUpper()];
                        }
                    }
                    else
                    {
                        Tracer.Write(Tracer.TraceLevel.Warning, "IniReadValue KEY is NOT found - " + Key, "Ralnoren");
                        return sDef;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "IniReadValue: Exception " + Key, ex, "Ralnoren");
                return sDef;
            }
        }

        public static void IniWriteValue(string Key, string Val)
        {
            if (file == null)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "Ralnoren.ini NOT found", "Ralnoren");
                return;
            }
            try
            {
                // Opening the writer empties the target file before the new text is written. The
                // target is the configured path or, when none was set, Ralnoren.ini in the working
                // directory.
                StreamWriter fileToWrite = new StreamWriter(iniFullPath ?? "Ralnoren.ini");

                lock (properties)
                {
                    if (properties.ContainsKey(Key.ToUpper()))
                    {
                        // The key is upper-cased as at load, so that reads with any letter case
                        // find the new value.
                        properties.Remove(Key.ToUpper());
                        properties.Add(Key.ToUpper(), Val);
                    }
                    else
                    {
                        properties.Add(Key.ToUpper(), Val);
                    }
                }

                // Built after the lock is released, but GetAllPropertiesDB takes the lock itself.
                // WriteLine adds one extra line break at the end.
                fileToWrite.WriteLine(GetAllPropertiesDB());
                fileToWrite.Flush();
                fileToWrite.Close();
            }
            catch (Exception ex)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "IniEriteValue: Exception " + Key, ex, "Ralnoren");
            }
        }

        #endregion
    }
}

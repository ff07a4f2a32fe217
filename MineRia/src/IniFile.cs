/*
 * Keeps an INI file in memory as section names mapped to key/value maps, and loads it when
 * constructed. Each read compares the file's last-write time with the one recorded at the last
 * load or save, and reloads on any difference, so outside edits are picked up. Each write that
 * changes a value rewrites the whole file from memory and records the new timestamp. Typed
 * ReadValue overloads return the caller's default for a missing file, section or key.
 * ReadValueSaveIfMissing overloads also write that default back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace MineRia
{
    /* example file ---
    [MySection1]
    KeyA=Value Number One
    KeyB=Value Number Two
    KeyAnotherOne=Another Value
    
    [MySection2]
    KeyFirst=blah blah blah
    KeyNext=Another value
    OtherKey=once more
    
    [MyOtherSection]
    LastKey=LastValue

    The section string does not include the square brackets.  
    The KeyName string does not include the equal sign that follows the key name in the file.
     */

    class IniSection
    {
        /// <summary>
        /// Keys use the default string comparer, so they are case-sensitive: KeyA and keya are
        /// separate entries. Section names in IniFile follow the same rule.
        /// </summary>
        public Dictionary<string, string> KeyValues = new Dictionary<string,string>();
    }

    public class IniFile
    {
        /// <summary>
        /// Passed as the default to readValueString so the typed readers can tell a missing key
        /// from a present one. A stored value equal to this text therefore also reads as missing.
        /// </summary>
        static string ms_strNull = "_%NUL%_";

        public string path = string.Empty;
        Encoding    m_encoding = Encoding.UTF8;
        /// <summary>
        /// Last-write time of the file when it was last loaded or saved. DateTime.MinValue means no
        /// file was found.
        /// </summary>
        DateTime    m_dtTimeStamp = DateTime.MinValue;
        Dictionary<string, IniSection> m_dctSections = new Dictionary<string,IniSection>();

        #region pure managed INI file handling code, used the INI file format

        public IniFile(string strIniPath, Encoding encoding)
        {
            init(strIniPath, encoding);
        }
        public IniFile(string strIniPath)
        {
            init(strIniPath, Encoding.UTF8);
        }

        /// <summary>
        /// Both constructors come here, so the file is read once at construction. A missing file
        /// just leaves the cache empty.
        /// </summary>
        private void init(string strIniPath, Encoding encoding)
        {
            m_encoding = encoding;
            path = strIniPath;
            m_dtTimeStamp = DateTime.MinValue;

            loadFile();
        }

        void loadFile()
        {
            // Clearing first makes a reload drop sections and keys deleted from the file instead
            // of keeping stale ones.
            if (m_dctSections.Keys.Count > 0)
            {
                m_dctSections.Clear();
            }

            if (!System.IO.File.Exists(path))
            {
                m_dtTimeStamp = DateTime.MinValue;
                
                return;         // nothing to load from file
            }

            // Recorded before reading so readValueString can later spot a newer file and reload.
            m_dtTimeStamp = System.IO.File.GetLastWriteTime(path);

            using (System.IO.StreamReader sr = new StreamReader(path, m_encoding))
            {
                string strLine = string.Empty;
                IniSection dctKeyValuePairs = null;
                while ((strLine = sr.ReadLine()) != null)
                {
                    if (!string.IsNullOrEmpty(strLine))
                    {
                        string strTrimLine = strLine.Trim();
                        // Headers are matched after trimming, so indented headers count. A header
                        // naming an existing section merges its keys into that section.
                        if (strTrimLine.StartsWith("[") && strTrimLine.EndsWith("]"))
                        {
                            // A bare [] has no name and is skipped, and the keys after it stay in
                            // whichever section was current.
                            if (strTrimLine.Length >= 3)
                            {
                                string strSection = strTrimLine.Substring(1, strTrimLine.Length - 2);

                                m_dctSections.TryGetValue(strSection, out dctKeyValuePairs);
                                if (dctKeyValuePairs == null)
                                {
                                    dctKeyValuePairs = new IniSection();
                                    m_dctSections.Add(strSection, dctKeyValuePairs);
                                }
                            }
                        }
                        else if (dctKeyValuePairs != null)
                        {
                            // Only lines after the first header reach here, so keys before any
                            // section are dropped. The split is at the first '=', so values may
                            // contain '='. A line with no '=', or one starting with '=', is
                            // skipped, and no comment syntax is recognised. For '  KeyA = one=two'
                            // the key is 'KeyA' and the value is ' one=two', because keys are
                            // trimmed but values are kept as written.
                            int nIndex = strLine.IndexOf('=');
                            if (nIndex >= 1)
                            {
                                string szKeyName = strLine.Substring(0, nIndex).Trim();
                                if (!string.IsNullOrEmpty(szKeyName))
                                {
                                    string szKeyValue = strLine.Substring(nIndex + 1);

                                    // A key repeated within a section keeps its last value.
                                    if (dctKeyValuePairs.KeyValues.ContainsKey(szKeyName))
                                    {
                                        dctKeyValuePairs.KeyValues[szKeyName] = szKeyValue;
                                    }
                                    else
                                    {
                                        dctKeyValuePairs.KeyValues.Add(szKeyName, szKeyValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        void saveFile()
        {
            // Overwrites the file from the cache in the dictionaries' enumeration order, with one
            // blank line between sections. Lines that loadFile skipped are not written back.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false, m_encoding))
            {
                bool bFirst = true;
                IniSection dctKeyValuePairs;
                foreach (KeyValuePair<string, IniSection> kvp in m_dctSections)
                {
                    if (bFirst)
                    {
                        bFirst = false;
                    }
                    else
                    {
                        sw.WriteLine();
                    }
                    sw.WriteLine("[" + kvp.Key + "]");

                    dctKeyValuePairs = kvp.Value;
                    if (dctKeyValuePairs != null)
                    {
                        foreach (KeyValuePair<string, string> kvpKeyValue in dctKeyValuePairs.KeyValues)
                        {
                            sw.WriteLine(kvpKeyValue.Key + "=" + kvpKeyValue.Value);
                        }
                    }
                }
                sw.Flush();
                sw.Close();
            }
            // Storing the new write time stops the next read from reloading the file this method
            // just wrote.
            m_dtTimeStamp = System.IO.File.GetLastWriteTime(path);
        }
        /// <summary>
        /// Value is stored as its ToString text, so a null Value throws. The change goes into the
        /// cached dictionaries, creating the section if needed. The file is written from that
        /// cache, not from a fresh read, and only when the stored text actually differs: writing 5
        /// over an existing '5' saves nothing.
        /// </summary>
        public void WriteValue(string Section, string Key, object Value)
        {
            bool bShouldSave = true;

            bool bAddKey = false;
            string szValue = Value.ToString();
            IniSection keyvaluePairs = null;
            if (m_dctSections.TryGetValue(Section, out keyvaluePairs))
            {
                string szKeyValue = string.Empty;
                if (keyvaluePairs.KeyValues.TryGetValue(Key, out szKeyValue))
                {
                    if (szKeyValue.Equals(szValue))
                    {
                        bShouldSave = false;        // values are the same, no change needed
                    }
                    else
                    {
                        keyvaluePairs.KeyValues[Key] = szValue;
                    }
                }
                else
                {
                    bAddKey = true;
                }
            }
            else
            {
                keyvaluePairs = new IniSection();
                m_dctSections.Add(Section, keyvaluePairs);

                bAddKey = true;
            }

            if (bAddKey)
            {
                keyvaluePairs.KeyValues.Add(Key, szValue);
            }

            if (bShouldSave)
            {
                saveFile();
            }
        }

        string readValueString(string Section, string Key, string Default)
        {
            // A missing file returns the default without consulting the cache, so values cached
            // from an earlier load are not used.
            if (!System.IO.File.Exists(path))
            {
                return (Default);
            }

            DateTime dtTimeStamp = System.IO.File.GetLastWriteTime(path);
            // Any change in write time, newer or older, reloads the whole file before the lookup.
            if (dtTimeStamp != m_dtTimeStamp)
            {
                loadFile();
            }

            IniSection keyvaluePairs = null;
            m_dctSections.TryGetValue(Section, out keyvaluePairs);
            if (keyvaluePairs != null)
            {
                string szData = string.Empty;
                
                if (keyvaluePairs.KeyValues.TryGetValue(Key, out szData))
                {
                    return (szData);
                }
            }

            return (Default);
        }
        /// <summary>
        /// Text that is present but fails DateTime.TryParse yields DateTime.MinValue rather than
        /// dtDefault. Parsing uses the current culture.
        /// </summary>
        public DateTime ReadValue(string strSection, string strSetting, DateTime dtDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                dtDefault.ToString();
                return (dtDefault);
            }

            DateTime dt = DateTime.MinValue;
            DateTime.TryParse(szValue, out dt);

            return (dt);
        }
        /// <summary>
        /// Unparsable text yields TimeSpan.Zero, since TryParse overwrites ts when it fails.
        /// </summary>
        public TimeSpan ReadValue(string strSection, string strSetting, TimeSpan tsDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                tsDefault.ToString();
                return (tsDefault);
            }

            TimeSpan ts = tsDefault;
            TimeSpan.TryParse(szValue, out ts);

            return (ts);
        }
        public string ReadValue(string strSection, string strSetting, string strDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                return (strDefault);
            }

            return (szValue);
        }
        /// <summary>
        /// Accepts True or False in any letter case, and any other text yields false.
        /// </summary>
        public bool ReadValue(string strSection, string strSetting, bool bDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                bDefault.ToString();
                return (bDefault);
            }

            bool b = false;
            bool.TryParse(szValue, out b);

            return (b);
        }
        /// <summary>
        /// Unparsable or out-of-range text yields 0. For example '3000000000' overflows int and
        /// returns 0 here, while the long overload reads it.
        /// </summary>
        public int ReadValue(string strSection, string strSetting, int nDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                nDefault.ToString();
                return (nDefault);
            }

            int n = 0;
            int.TryParse(szValue, out n);

            return (n);
        }
        public long ReadValue(string strSection, string strSetting, long nDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                nDefault.ToString();
                return (nDefault);
            }

            long n = 0;
            long.TryParse(szValue, out n);

            return (n);
        }
        /// <summary>
        /// Parsed with the current culture, matching the ToString text the save overloads write.
        /// Unparsable text yields 0.
        /// </summary>
        public double ReadValue(string strSection, string strSetting, double rDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                rDefault.ToString();
                return (rDefault);
            }

            double r = 0.0;
            double.TryParse(szValue, out r);

            return (r);
        }

        /// <summary>
        /// Same lookup as ReadValue, but a missing key is written back as the default's
        /// current-culture ToString text. Saving it creates the section or the file if needed, so
        /// the setting appears in the file for later editing.
        /// </summary>
        public DateTime ReadValueSaveIfMissing(string strSection, string strSetting, DateTime dtDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                string szSave = dtDefault.ToString();
                WriteValue(strSection, strSetting, szSave);
                return (dtDefault);
            }

            DateTime dt = DateTime.MinValue;
            DateTime.TryParse(szValue, out dt);

            return (dt);
        }
        public TimeSpan ReadValueSaveIfMissing(string strSection, string strSetting, TimeSpan tsDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                string szSave = tsDefault.ToString();
                WriteValue(strSection, strSetting, szSave);
                return (tsDefault);
            }

            TimeSpan ts = tsDefault;
            TimeSpan.TryParse(szValue, out ts);

            return (ts);
        }
        public string ReadValueSaveIfMissing(string strSection, string strSetting, string strDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                // A null strDefault reaches WriteValue and throws there.
                WriteValue(strSection, strSetting, strDefault);
                return (strDefault);
            }

            return (szValue);
        }
        public bool ReadValueSaveIfMissing(string strSection, string strSetting, bool bDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                string szSave = bDefault.ToString();
                WriteValue(strSection, strSetting, szSave);
                return (bDefault);
            }

            bool b = false;
            bool.TryParse(szValue, out b);

            return (b);
        }
        public int ReadValueSaveIfMissing(string strSection, string strSetting, int nDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                string szSave = nDefault.ToString();
                // For example, a missing Port with default 8080 adds Port=8080 to that section and
                // returns 8080. A present but unparsable value returns 0 and is left unchanged in
                // the file.
                WriteValue(strSection, strSetting, szSave);
                return (nDefault);
            }

            int n = 0;
            int.TryParse(szValue, out n);

            return (n);
        }
        public long ReadValueSaveIfMissing(string strSection, string strSetting, long nDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                string szSave = nDefault.ToString();
                WriteValue(strSection, strSetting, szSave);
                return (nDefault);
            }

            long n = 0;
            long.TryParse(szValue, out n);

            return (n);
        }
        public double ReadValueSaveIfMissing(string strSection, string strSetting, double rDefault)
        {
            string szValue = readValueString(strSection, strSetting, ms_strNull);
            if (szValue == ms_strNull)
            {
                string szSave = rDefault.ToString();
                WriteValue(strSection, strSetting, szSave);
                return (rDefault);
            }

            double r = 0.0;
            double.TryParse(szValue, out r);

            return (r);
        }
        #endregion
    }

}

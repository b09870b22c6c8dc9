using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using ZENTEFEN.Tools;
using ZENTEFEN.PDM;
using ZENTEFEN.Database.Tools;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;

namespace ZENTEFEN.Persistency
{
    /// <summary>
    /// !!! already existing static methods in other classes can't be hunted in a global, simple and reliabe way !!!
    /// the Persistency-class is probably best used through a instance because keys and configfile added as n-parameter by search-replacing
    /// </summary>
    public class PersistencyNonStatic
    {

        #region constants/variables
        private const FormWindowState DefaultWindowState = FormWindowState.Maximized;            /// standard window state
        /// <summary>
        /// Messages occupy the slots "message0" to "message9"; each slot holds a message id, and
        /// the message data lives under "&lt;id&gt;_rtf", "&lt;id&gt;_period", "&lt;id&gt;_expiry"
        /// and "&lt;id&gt;_lastShown".
        /// </summary>
        public const int MaxMessages = 10;                                  /// max. number of messages in the message queue
        string _configFile;
        string _oldConfigFile;
        readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        bool settingsLoaded = false;
        bool IsNewPersistency_ = false;
        public bool dontWriteSettingsToFile = false;
        #endregion, constants/variables

        /// <summary>
        /// Saving on exit keeps the instance referenced by the static ApplicationExit event for the
        /// rest of the application's life.
        /// </summary>
        public PersistencyNonStatic(bool saveOnApplicationExit)
        {
            // add handler for writing configuration file when application exists
            if(saveOnApplicationExit)
                Application.ApplicationExit += Application_ApplicationExit;
        }

        void Application_ApplicationExit(object sender, EventArgs e)
        {
            WriteSettings();
        }

        internal IEnumerable<string> Keys => this.settings.Keys;

        /// <summary>Is a new persistency file was created?</summary>
        public bool IsNewPersistency
        {
            get
            {
                return IsNewPersistency_;
            }
        }

        #region Messages
        /// <summary>
        /// return the messages
        /// </summary>
        /// <returns>all messages</returns>
        public List<EMessage> GetAllMessages()
        {
            List<EMessage> messages = new List<EMessage>();
            for(int i = 0; i < MaxMessages; i++)
            {
                string id = string.Format("message{0}", i);
                if(Contains(id))
                {
                    messages.Add(ReadMessage(settings[id]));
                }
            }
            return messages;
        }

        /// <summary>
        /// return the next message 
        /// </summary>
        /// <param name="id">index of requested messages in queue</param>
        /// <returns>message</returns>
        public EMessage ReadMessage(string id)
        {
            // id is the message id read from a slot, not the slot index. A missing "_lastShown"
            // makes DateTime.Parse throw.
            string rtf = GetString(id + "_rtf");
            string period = GetString(id + "_period");
            string expiry = GetString(id + "_expiry");
            string lastShown = GetString(id + "_lastShown");
            EMessage message = new EMessage(id, rtf, expiry, period);
            message.LastShown = DateTime.Parse(lastShown, CultureInfo.InvariantCulture);
            // A last-shown date in the future, for instance after the clock was set back, is reset
            // to MinValue and saved, so the message becomes due again.
            if(message.LastShown > DateTime.Today)
            {
                message.LastShown = DateTime.MinValue;
                SetValue(id + "_lastShown", message.LastShown.ToString("d", CultureInfo.InvariantCulture));
            }
            return message;
        }

        /// <summary>
        /// persist the message
        /// </summary>
        /// <param name="message">the message to be persisted</param>
        public void WriteMessage(EMessage message)
        {
            if (string.IsNullOrEmpty(message.Id))
                throw new Exception("no message id is given");

            string key = null;
            string foundKey = null;
            // remove existing message
            for(int i = 0; i < MaxMessages; i++)
            {
                // The search takes the slot already holding this id (case-insensitive) or, failing
                // that, the first free slot. key is cleared at the end of each pass so that it is
                // non-null after the loop only when a break hit a matching slot.
                key = string.Format("message{0}", i);
                if(Contains(key))
                {
                    if(settings[key].ToLower() == message.Id.ToLower())
                        break;
                }
                else if(string.IsNullOrEmpty(foundKey))
                    foundKey = key;
                key = null;
            }
            if(string.IsNullOrEmpty(key))
                key = foundKey;
            if(string.IsNullOrEmpty(key))
                throw new Exception("too many messages; no empty key found");

            SetValue(key, message.Id);
            SetValue(message.Id + "_rtf", message.Rtf);
            SetValue(message.Id + "_period", message.Period);
            // Dates here are stored as invariant short dates, not ticks like SetValue(DateTime);
            // ReadMessage parses them back with the same culture.
            SetValue(message.Id + "_expiry", message.Expiry.ToString("d", CultureInfo.InvariantCulture));
            SetValue(message.Id + "_lastShown", message.LastShown.ToString("d", CultureInfo.InvariantCulture));
        }
        #endregion, Messages

        #region Properties
        /// <summary>
        /// set/get the settings-file
        /// </summary>
        public string ConfigFile
        {
            get
            {
                return _configFile;
            }
            set
            {
                if(_configFile != value)
                {
                    _configFile = value;
                    // Resetting the flag makes the next access reload from the new file through
                    // CheckSettingsLoaded.
                    settingsLoaded = false;
                }
            }
        }

        /// <summary>
        /// the old persistency file - to get some info after creation of a new file
        /// </summary>
        public string OldConfigFile
        {
            set
            {
                _oldConfigFile = value;
            }
            get
            {
                return _oldConfigFile;
            }
        }

        /// <summary>
        /// are the setting loaded?
        /// </summary>
        public bool SettingsLoaded
        {
            get
            {
                return settingsLoaded;
            }
        }
        #endregion, Properties

        #region setting Helpers
        /// <summary>
        /// set a configuration-value 
        /// </summary>
        /// <param name="key">requested property</param>
        /// <param name="value">value</param>
        public void SetValue(string key, object value)
        {
            if(value is DateTime)
                value = ((DateTime)value).Ticks;
            if(value is Enum)
                value = (int)value;
            // Keys are stored lower-cased and trimmed, so every lookup must normalise the same
            // way; lookups straight into settings need a lower-case key. Values are trimmed as
            // well, so leading or trailing spaces and newlines are lost. A null value throws on
            // ToString(). DateTime is stored as ticks, so DateTime.MinValue becomes "0".
            settings[key.ToLower().Trim()] = value.ToString().Trim();
        }

        /// <summary>
        /// return the value of a configuration key as a TimeStamp
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value/time</returns>
        public DateTime GetDateTime(string key)
        {
            // Expects the tick count written by SetValue; a missing key gives "" and a
            // FormatException.
            return new DateTime(Convert.ToInt64(GetValue(key)));
        }

        public DateTime GetDateTime(string key, DateTime defaultValue)
        {
            try
            {
                return Contains(key) ? GetDateTime(key) : defaultValue;
            }
            catch(Exception)
            {
                return defaultValue;
            }
        }


        /// <summary>
        /// persist a Rtf string
        /// </summary>
        /// <param name="key">requested property</param>
        /// <param name="rtf">string to persist</param>
        public void SetRtf(string key, string rtf)
        {
            // Goes straight into the dictionary, bypassing SetValue, so the RTF value is not
            // trimmed.
            rtf = rtf.Replace("\r\n", @"\r\n");
            settings[key.ToLower().Trim()] = rtf;
        }

        /// <summary>
        /// return the value of a configuration key as a string
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public string GetRtf(string key)
        {
            CheckSettingsLoaded();
            // Unlike GetValue this indexer throws KeyNotFoundException for a missing key; use the
            // overload with a default for optional entries.
            string result = settings[key.ToLower().Trim()];
            result = result.Replace(@"\r\n", "\r\n");
            return result;
        }
        public string GetRtf(string key, string defaultValue)
        {
            try
            {
                return Contains(key) ? GetRtf(key) : defaultValue;
            }
            catch(Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// return the value of a configuration key as a string
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public string GetValue(string key)
        {
            CheckSettingsLoaded();
            key = key.ToLower().Trim();
            // A missing key yields "", so the typed getters without a default throw
            // FormatException for it rather than returning zero or false.
            return settings.ContainsKey(key) ? settings[key] : "";
        }

        void CheckSettingsLoaded()
        {
            // Loads lazily on first access. With no ConfigFile, ReadSettings returns false and the
            // flag stays false, so every access retries and the settings live only in memory.
            if(!settingsLoaded)
                ReadSettings();
        }

        /// <summary>
        /// return the value of a configuration key as a boolean
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public bool GetBool(string key)
        {
            return Convert.ToBoolean(GetValue(key));
        }
        public bool GetBool(string key, bool defaultValue)
        {
            try
            {
                return Contains(key) ? Convert.ToBoolean(GetValue(key)) : defaultValue;
            }
            catch(Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// return the value of a configuration key as an int
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public int GetInt(string key)
        {
            return Convert.ToInt32(GetValue(key));
        }

        public int GetInt(string key, int defaultValue)
        {
            try
            {
                return Contains(key) ? Convert.ToInt32(GetValue(key)) : defaultValue;
            }
            catch(Exception)
            {
                return defaultValue;
            }
        }

        public T GetEnumValue<T>(string key, T defaultValue) where T : Enum
        {
            if (Contains(key))
            {
                int intValue = GetInt(key);
                // The raw int must match a defined member, so a combined flags value or an unknown
                // number falls back to the default. A non-numeric value is not caught here and
                // throws from GetInt.
                if (Enum.IsDefined(typeof(T), intValue))
                    return (T)Enum.ToObject(typeof(T), intValue);
            }
            return defaultValue;
        }

        public long GetLong(string key, long defaultValue)
        {
            try
            {
                return Contains(key) ? Convert.ToInt64(GetValue(key)) : defaultValue;
            }
            catch(Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// return the value of a configuration key as a double
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public double GetDouble(string key)
        {
            return Convert.ToDouble(GetValue(key));
        }
        public double GetDouble(string key, double defaultValue)
        {
            try
            {
                return Contains(key) ? Convert.ToDouble(GetValue(key)) : defaultValue;
            }
            catch(Exception)
            {
                return defaultValue;
            }
        }

        public string GetString(string key)
        {
            return GetValue(key);
        }

        public string GetString(string key, string defaultValue)
        {
            // The default applies only when the key is absent; a stored empty value returns "".
            string value = Contains(key) ? GetValue(key) : defaultValue;
            return value;
        }
        #endregion, setting Helpers

        #region more set methodes
        public List<string> GetList(string key)
        {
            CheckSettingsLoaded();
            key = key.ToLower().Trim();
            var keys = GetKeysForList(key);
            return keys.Select(GetValue).ToList();
        }

        public void SetList(string key, List<string> list)
        {
            CheckSettingsLoaded();
            key = key.ToLower().Trim();
            List<string> keys = GetKeysForList(key);
            // Rewrites indices 0..Count-1 and then removes any higher leftovers, so a shorter or
            // empty list leaves no stale items.
            for(int i = 0; i < list.Count; i++) {
                string currentKey = key + "." + i.ToString();
                SetValue(currentKey, list[i]);
                keys.Remove(currentKey);
            }
            foreach(string id in keys) {
                settings.Remove(id);
            }
        }

        List<string> GetKeysForList(string key)
        {
            var keys = new List<string>();
            foreach (var entry in settings.Keys)
            {
                // Matches only "key.N" where N is all digits, so "colors.1" is a list item while
                // "colors.1a" and "colorsx.1" are not.
                if (entry.StartsWith(key) && entry.Length > key.Length + 1 && entry[key.Length] == '.')
                {
                    bool isNumber = entry.Substring(key.Length + 1).All(char.IsNumber);
                    if (isNumber)
                        keys.Add(entry);
                }
            }
            // Ordering by length first gives numeric order for plain indices: "x.2" comes before
            // "x.10".
            return keys.OrderBy(k => k.Length).ThenBy(k => k, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// restore the given form to the last known state
        /// </summary>
        public void RestoreForm(Form form, string name)
        {
            // Without a saved position the form is left untouched, including its window state; the
            // three-argument overload applies the default state in that case.
            if(!Contains(name + ".Left"))
                return;
            RestoreForm(form, name, DefaultWindowState);
        }

        /// <summary>
        /// restore the given form to the last known state
        /// </summary>
        public void RestoreForm(Form form, string name, FormWindowState defWinState)
        {
            if(Contains(name + ".Left") && Contains(name + ".Top"))
            {
                // recover form-position
                Point point = new Point(GetInt(name + ".Left"), GetInt(name + ".Top"));
                // The saved top-left corner is applied only when it lies on a connected monitor,
                // so a form last shown on a removed screen keeps its current location.
                foreach(Screen screen in Screen.AllScreens)
                {
                    // point must be inside the bounds of one monitor
                    if(screen.Bounds.Contains(point))
                    {
                        form.Location = point;
                        break;
                    }
                }
            }
            if(Contains(name + ".Width") && Contains(name + ".Height"))
                form.Size = new Size(GetInt(name + ".Width"), GetInt(name + ".Height"));
            if(Contains(name + ".State"))
            {
                // It is necessary to get the flags before resotoring the placement!
                User32.WINDOWPLACEMENT p = new User32.WINDOWPLACEMENT();
                User32.GetWindowPlacement(form.Handle, ref p);
                FormWindowState windowState = (FormWindowState)GetInt(name + ".State");
                // A form saved while minimized is restored as Normal rather than hidden.
                form.WindowState = windowState != FormWindowState.Minimized ? windowState : FormWindowState.Normal;
            }
            else
                form.WindowState = defWinState;
        }

        /// <summary>
        /// save current location / size
        /// </summary>
        /// <param name="form">the form to save</param>
        /// <param name="name">the name for this form</param>
        public void SaveForm(Form form, string name)
        {
            if(form == null)
                return;
            User32.WINDOWPLACEMENT p = new User32.WINDOWPLACEMENT();
            User32.GetWindowPlacement(form.Handle, ref p);
            // rcNormalPosition holds the restored bounds, so a maximized form saves its normal
            // size and position instead of the full-screen rectangle.
            SetValue(name + ".Left", p.rcNormalPosition.Left);
            SetValue(name + ".Top", p.rcNormalPosition.Top);
            SetValue(name + ".Width", p.rcNormalPosition.Right - p.rcNormalPosition.Left);
            SetValue(name + ".Height", p.rcNormalPosition.Bottom - p.rcNormalPosition.Top);
            SetValue(name + ".State", (int)form.WindowState);
        }

        /// <summary>
        /// delete informations about a form
        /// </summary>
        /// <param name="name">the name of the form</param>
        public void ResetForm(string name)
        {
            DeleteEntry(name + ".Left");
            DeleteEntry(name + ".Top");
            DeleteEntry(name + ".Width");
            DeleteEntry(name + ".Height");
            DeleteEntry(name + ".State");
        }
        #endregion, restoreForm/saveForm

        /// <summary>does the persistency contain a key?</summary>
        /// <param name="key">requested property</param>
        public bool Contains(string key)
        {
            CheckSettingsLoaded();
            return settings.ContainsKey(key.ToLower().Trim());
        }

        #region Read/Write
        private void ReadSettings(string configFilename)
        {
            if(!File.Exists(configFilename))
            {
                IsNewPersistency_ = true;
                return;
            }
            StreamReader sr = null;
            try
            {
                sr = File.OpenText(configFilename);
                // Cleared only after the file opened. A missing file returns earlier and keeps
                // what is in memory, so after ConfigFile changes to a new path the previous
                // settings carry over into the new file.
                settings.Clear();
                while(!sr.EndOfStream)
                {
                    try
                    {
                        string line = sr.ReadLine();
                        if(line != null)
                        {
                            int idx = line.IndexOf('=');
                            // Entries are "key=value" split at the first '=', so a value may
                            // contain '=' but a key may not. The " = " that WriteSettings emits
                            // round-trips because SetValue trims both sides: "width = 800" becomes
                            // key "width", value "800". A line without '=' makes Substring(0, -1)
                            // throw, and the inner catch drops just that line.
                            SetValue(line.Substring(0, idx), AddNewLines(line.Substring(idx + 1)));
                        }
                    }
                    catch(Exception ex)
                    {
                        // ignore all entries that cause errors an read the rest of configurationfile
                        EError.SuppressException(ex, null, null);
                    }
                }
            }
            catch(Exception ex)
            {
                // Blocks WriteSettings so a file that could not be read is not overwritten with an
                // empty or partial set.
                dontWriteSettingsToFile = true;
                EError.SuppressException(ex, null, null);
            }
            finally
            {
                if(sr != null)
                    sr.Close();
            }
        }

        public bool WriteSettings()
        {
            // Nothing is written without a file name or after a failed load; the return value
            // tells the caller whether a write was attempted.
            if(!string.IsNullOrEmpty(ConfigFile) && !dontWriteSettingsToFile)   // don't write settings, if first init fails
            {
                WriteSettings(ConfigFile);
                return true;
            }
            return false;
        }
        public bool ReadSettings()
        {
            if(!string.IsNullOrEmpty(ConfigFile))        // don't write settings, if first init fails
            {
                ReadSettings(ConfigFile);
                settingsLoaded = true;
                return true;
            }
            return false;
        }

        private void WriteSettings(string configFilename)
        {
            StreamWriter sw = null;
            try
            {
                // Failing to widen file permissions must not stop the write itself.
                DatabaseToolsWrapper.PermitFileAccessForEveryone(null, configFilename);
            }
            catch { }
            try
            {
                // CreateText truncates the file; write errors are swallowed, so a failed save
                // leaves no trace beyond a possibly shortened file.
                sw = File.CreateText(configFilename);
                foreach(KeyValuePair<string, string> pair in settings)
                {
                    sw.WriteLine("{0} = {1}", pair.Key, RemoveNewLines(pair.Value));
                }
            }
            catch { }
            finally { if(sw != null) sw.Close(); }
        }

        private string RemoveNewLines(string value)
        {
            // CRLF is escaped as a literal backslash sequence so that each entry stays on one
            // line. On reading, any literal "\r\n" text in a value is turned back into a real line
            // break.
            return value?.Replace("\r\n", @"\r\n") ?? "";
        }

        private string AddNewLines(string value)
        {
            return value?.Replace(@"\r\n", "\r\n") ?? "";
        }
        #endregion, Read/Write

        #region Support methodes
        /// <summary>
        /// store a recent file; if file already exists move it to top
        /// </summary>
        /// <param name="fullPath">full filepath</param>
        public void SetRecent(string fullPath)
        {
            // Four recent files are kept unless a count was stored before.
            if(!Contains("NumberOfRecentFiles"))
                SetValue("NumberOfRecentFiles", 4);
            int Count = GetInt("NumberOfRecentFiles");

            List<string> recentList = GetRecent();

            // remove and insert at top of list
            if(!string.IsNullOrEmpty(fullPath))
            {
                // Moves the path to the front: [a, b, c, d] with c becomes [c, a, b, d].
                recentList.RemoveAll(filename => filename == fullPath);

                recentList.Insert(0, fullPath);
            }

            // remove double entries
            for(int ct2 = 0; ct2 < recentList.Count; ct2++)
            {
                for(int ct3 = ct2 + 1; ct3 < recentList.Count;)
                {
                    if(recentList[ct3] == recentList[ct2])
                        recentList.RemoveAt(ct3);
                    else
                        ct3++;
                }
            }

            // limit outputlist
            while(recentList.Count > Count)
            {
                // Trims from the end so the newest entries survive.
                recentList.RemoveAt(Count);
            }

            List<string> keysToRemove = new List<string>();

            // Keys are collected first because removing from the dictionary while enumerating it
            // would throw.
            foreach(string item in settings.Keys)
            {
                if(item.StartsWith("recentfile", true, CultureInfo.CurrentCulture) )
                {
                    keysToRemove.Add(item);
                }
            }

            foreach(string item in keysToRemove)
            {
                settings.Remove(item);
            }

            // Renumbers from zero, so removed entries leave no gaps that GetRecent would have to
            // skip.
            for(int ct3 = 0; ct3 < recentList.Count; ct3++)
            {
                SetValue(string.Format("RecentFile{0}", ct3), recentList[ct3]);
            }
        }

        /// <summary>
        /// rewrite recent files from existing
        /// </summary>
        public void SetRecent()
        {
            SetRecent(null);
        }

        /// <summary>
        /// remove recent file; never show this file in future
        /// </summary>
        /// <param name="fullPath">full filepath</param>
        public void DeleteRecent(string fullPath)
        {
            List<string> keysToRemove = new List<string>();

            foreach(string item in settings.Keys)
            {
                if(item.StartsWith("recentfile", true, CultureInfo.CurrentCulture) && settings[item] == fullPath)
                {
                    keysToRemove.Add(item);
                }
            }

            foreach(string item in keysToRemove)
            {
                settings.Remove(item);
            }

            // Compacts the remaining RecentFileN indices after the removal.
            SetRecent();
        }

        /// <summary>
        /// replace the old path in the list of recent files by a new path to trace file renames
        /// </summary>
        /// <param name="oldPath">the old path</param>
        /// <param name="newPath">the new path</param>
        public void ReplaceRecent(string oldPath, string newPath)
        {
            List<string> keysToReplace = new List<string>();

            foreach(string item in settings.Keys)
            {
                if(item.StartsWith("recentfile", true, CultureInfo.CurrentCulture) && 0 == String.Compare(settings[item], oldPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    keysToReplace.Add(item);
                }
            }

            // The match is case-insensitive. Duplicates are not merged here if newPath was already
            // in the list.
            keysToReplace.ForEach(k => settings[k] = newPath);
        }

        /// <summary>
        /// read recent files
        /// </summary>
        /// <returns>list of files</returns>
        public List<string> GetRecent()
        {
            List<string> returnList = new List<string>();
            // Reads only up to the stored count; with no count the list is empty. Empty slots are
            // skipped.
            for(int ct1 = 0; ct1 < GetInt("NumberOfRecentFiles", 0); ct1++)
            {
                string entry = GetString(string.Format("RecentFile{0}", ct1), null);
                if (!string.IsNullOrEmpty(entry))
                {
                    returnList.Add(entry);
                }
            }
            return returnList;
        }

        internal void RemoveMessage(string id)
        {
            for(int i = 0; i < MaxMessages; i++)
            {
                string key = string.Format("message{0}", i);
                // The slot value is lower-cased but id is not, so id must be passed in lower case
                // to match; the same holds for the settings.Remove calls.
                if(Contains(key) && settings[key].ToLower() == id)
                {
                    settings.Remove(key);
                    if(Contains(id + "_rtf"))
                        settings.Remove(id + "_rtf");
                    if(Contains(id + "_period"))
                        settings.Remove(id + "_period");
                    if(Contains(id + "_expiry"))
                        settings.Remove(id + "_expiry");
                    if(Contains(id + "_lastshown"))
                        settings.Remove(id + "_lastshown");
                }
            }
        }

        /// <summary>
        /// store data as a byte array by encoding it as a base64 string
        /// </summary>
        /// <param name="name">configuration name</param>
        /// <param name="data">data to store</param>
        public void SetByteArray(string name, byte[] data)
        {
            // '-' is outside the base64 alphabet, so GetByteArray can reverse the swap exactly; {
            // 1 } is stored as "AQ--" instead of "AQ==".
            string value = Convert.ToBase64String(data).Replace('=', '-');
            SetValue(name, value);
        }

        /// <summary>
        /// get stored byte array
        /// </summary>
        /// <param name="name">configuration name</param>
        /// <returns>byte array</returns>
        public byte[] GetByteArray(string name)
        {
            // A missing entry decodes to an empty array.
            string value = GetString(name, "").Replace('-', '=');
            byte[] data = Convert.FromBase64String(value);
            return data;
        }

        /// <summary>
        /// delete entry from persistency-file
        /// </summary>
        /// <param name="key">given key</param>
        public void DeleteEntry(string key)
        {
            CheckSettingsLoaded();
            if(settings.ContainsKey(key.ToLower().Trim()))
                settings.Remove(key.ToLower().Trim());
        }

        /// <summary>
        /// return a string holding all known settings
        /// </summary>
        /// <returns>formatted string</returns>
        public string Dump()
        {
            StringBuilder result = new StringBuilder();
            int max = 0;
            List<string> keys = new List<string>();
            foreach(string k in settings.Keys)
            {
                max = Math.Max(max, k.Length);
                keys.Add(k);
            }
            keys.Sort();

            result.AppendLine("Persistency-Dump:");
            foreach(string k in keys)
                result.AppendFormat("{0,-" + max.ToString() + "} = {1}" + Environment.NewLine, k, settings[k]);
            return result.ToString();
        }
        #endregion, Support methodes
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZENTEFEN.Persistency
{
    /// <summary>
    /// Static facade that forwards every call to the shared Master instance and keeps no state of
    /// its own.
    /// </summary>
    public static class Persistency
    {
        /// <summary>
        /// A single instance, created on first use of this class. All static members read and write
        /// its settings, messages and recent files.
        /// </summary>
        public static readonly PersistencyNonStatic Master = new PersistencyNonStatic(true);

        #region Support methodes

        /// <summary>
        /// Trims the name, then replaces spaces and characters that are invalid in file names with
        /// underscores. For example, " a b/c " gives "a_b_c". Null input throws on Trim, and an
        /// empty name stays empty.
        /// </summary>
        public static string MakeCleanName(string name)
        {
            name = name.Trim().Replace(' ', '_');
            foreach(char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        /// <summary>
        /// return the messages
        /// </summary>
        /// <returns>all messages</returns>
        public static List<EMessage> GetAllMessages()
        {
            return Master.GetAllMessages();
        }

        /// <summary>
        /// return the next message 
        /// </summary>
        /// <param name="id">index of requested messages in queue</param>
        /// <returns>message</returns>
        public static EMessage ReadMessage(string id)
        {
            return Master.ReadMessage(id);
        }

        /// <summary>
        /// persist the message
        /// </summary>
        /// <param name="message">the message to be persisted</param>
        public static void WriteMessage(EMessage message)
        {
            Master.WriteMessage(message);
        }
        #endregion, Support methodes

        #region Properties
        /// <summary>
        /// set/get the settings-file
        /// </summary>
        public static string configFile
        {
            get { return Master.ConfigFile; }
            set { Master.ConfigFile = value; }
        }

        /// <summary>Is a new persistency file was created?</summary>
        public static bool IsNewPersistency
        {
            get { return Master.IsNewPersistency; }
        }

        /// <summary>
        /// the old persistency file - to get some info after creation of a new file
        /// </summary>
        public static string OldConfigFile
        {
            set { Master.OldConfigFile = value; }
            get { return Master.OldConfigFile; }
        }
        #endregion, Properties

        #region setting Helpers
        /// <summary>
        /// set a configuration-value 
        /// </summary>
        /// <param name="key">requested property</param>
        /// <param name="value">value</param>
        public static void SetValue(string key, object value)
        {
            Master.SetValue(key, value);
        }
        public static void SetValueIfNotDefault(string key, object value, object defaultValue)
        {
            // For boxed values, != compares references, so the write is skipped only when value
            // and defaultValue are the same object and the stored string already equals
            // defaultValue.ToString(). If both are null, defaultValue.ToString() throws.
            if (value != defaultValue || GetValue(key) != defaultValue.ToString())
                SetValue(key, value);
        }

        /// <summary>
        /// persist a Rtf string
        /// </summary>
        /// <param name="key">requested property</param>
        /// <param name="rtf">string to persist</param>
        public static void SetRtf(string key, string rtf)
        {
            Master.SetRtf(key, rtf);
        }

        /// <summary>
        /// return the value of a configuration key as a string
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public static string GetRtf(string key)
        {
            return Master.GetRtf(key);
        }
        public static string GetRtf(string key, string defaultValue)
        {
            return Master.GetRtf(key, defaultValue);
        }

        /// <summary>
        /// return the value of a configuration key as a string
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public static string GetValue(string key)
        {
            return Master.GetValue(key);
        }

        /// <summary>
        /// return the value of a configuration key as a boolean
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public static bool GetBool(string key)
        {
            return Master.GetBool(key);
        }
        public static System.DateTime GetDateTime(string key)
        {
            return Master.GetDateTime(key);
        }
        public static System.DateTime GetDateTime(string key, System.DateTime defaultValue)
        {
            return Master.GetDateTime(key, defaultValue);
        }
        public static bool GetBool(string key, bool defaultValue)
        {
            return Master.GetBool(key, defaultValue);
        }

        /// <summary>
        /// return the value of a configuration key as an int
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public static int GetInt(string key)
        {
            return Master.GetInt(key);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Master.GetInt(key, defaultValue);
        }

        public static T GetEnumValue<T>(string key, T defaultValue) where T : System.Enum
        {
            return Master.GetEnumValue<T>(key, defaultValue);
        }

        public static long GetLong(string key, long defaultValue)
        {
            return Master.GetLong(key, defaultValue);
        }

        /// <summary>
        /// return the value of a configuration key as a double
        /// </summary>
        /// <param name="key">requested property</param>
        /// <returns>value</returns>
        public static double GetDouble(string key)
        {
            return Master.GetDouble(key);
        }
        public static double GetDouble(string key, double defaultValue)
        {
            return Master.GetDouble(key, defaultValue);
        }

        public static string GetString(string key)
        {
            return Master.GetString(key);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Master.GetString(key, defaultValue);
        }
        #endregion, setting Helpers

        #region more set methodes
        /// <summary>
        /// restore the given form to the last known state
        /// </summary>
        public static void RestoreForm(Form form, string name)
        {
            Master.RestoreForm(form,name);
        }

        /// <summary>
        /// restore the given form to the last known state
        /// </summary>
        public static void RestoreForm(Form form, string name, FormWindowState defWinState)
        {
            Master.RestoreForm(form, name, defWinState);
        }

        /// <summary>
        /// save current location / size
        /// </summary>
        /// <param name="form">the form to save</param>
        /// <param name="name">the name for this form</param>
        public static void SaveForm(Form form, string name)
        {
            Master.SaveForm(form, name);
        }

        /// <summary>
        /// delete informations about a form
        /// </summary>
        /// <param name="name">the name of the form</param>
        public static void ResetForm(string name)
        {
            Master.ResetForm(name);
        }
        #endregion, restoreForm/saveForm

        /// <summary>does the persistency contain a key?</summary>
        /// <param name="key">requested property</param>
        public static bool Contains(string key)
        {
            return Master.Contains(key);
        }

        #region Read/Write
        public static bool WriteSettings()
        {
            return Master.WriteSettings();
        }
        public static bool ReadSettings()
        {
            return Master.ReadSettings();
        }
        #endregion, Read/Write

        #region Support methodes
        /// <summary>
        /// store a recent file; if file already exists move it to top
        /// </summary>
        /// <param name="fullPath">full filepath</param>
        public static void SetRecent(string fullPath)
        {
            Master.SetRecent(fullPath);
        }

        /// <summary>
        /// rewrite recent files from existing
        /// </summary>
        public static void SetRecent()
        {
            Master.SetRecent();
        }

        /// <summary>
        /// remove recent file; never show this file in future
        /// </summary>
        /// <param name="fullPath">full filepath</param>
        public static void DeleteRecent(string fullPath)
        {
            Master.DeleteRecent(fullPath);
        }

        /// <summary>
        /// read recent files
        /// </summary>
        /// <returns>list of files</returns>
        public static List<string> GetRecent()
        {
            return Master.GetRecent();
        }

        /// <summary>
        /// replace the old path in the list of recent files by a new path to trace file renames
        /// </summary>
        /// <param name="oldPath">the old path</param>
        /// <param name="newPath">the new path</param>
        public static void ReplaceRecent(string oldPath, string newPath)
        {
            Master.ReplaceRecent(oldPath, newPath);
        }

        /// <summary>
        /// store data as a byte array by encoding it as a base64 string
        /// </summary>
        /// <param name="name">configuration name</param>
        /// <param name="data">data to store</param>
        public static void SetByteArray(string name, byte[] data)
        {
            Master.SetByteArray(name, data);
        }

        /// <summary>
        /// get stored byte array
        /// </summary>
        /// <param name="name">configuration name</param>
        /// <returns>byte array</returns>
        public static byte[] GetByteArray(string name)
        {
            return Master.GetByteArray(name);
        }

        /// <summary>
        /// delete entry from persistency-file
        /// </summary>
        /// <param name="key">given key</param>
        public static void DeleteEntry(string key)
        {
            Master.DeleteEntry(key);
        }

        internal static void RemoveMessage(string id)
        {
            Master.RemoveMessage(id);
        }

        /// <summary>
        /// Stored as a signed ARGB int; for example, opaque red is stored as -65536 (0xFFFF0000).
        /// </summary>
        public static void SetColor(string key, System.Drawing.Color color)
        {
            SetValue(key, color.ToArgb());
        }

        public static System.Drawing.Color GetColor(string key)
        {
            // Alpha comes from the stored int, so a stored 0 reads back as fully transparent
            // black.
            return System.Drawing.Color.FromArgb(Master.GetInt(key));
        }
        public static System.Drawing.Color GetColor(string key, System.Drawing.Color defaultColor)
        {
            // The default passes through its ARGB int, so a named color comes back as an unnamed
            // color with the same components.
            return System.Drawing.Color.FromArgb(Master.GetInt(key, defaultColor.ToArgb()));
        }

        /// <summary>
        /// are the setting loaded?
        /// </summary>
        public static bool SettingsLoaded
        {
            get
            {
                return Master.SettingsLoaded;
            }
        }

        public static void SetValues(System.Func<string,bool> func, object value)
        {
            // The matching keys are copied to a list before any SetValue call, so Master.Keys is
            // no longer being enumerated during the writes. A null func throws, and no match
            // writes nothing.
            var keysToChange = new List<string>(Master.Keys.Where(func));

            keysToChange.ForEach(key => SetValue(key, value));
        }
        #endregion, Support methodes
    }
}

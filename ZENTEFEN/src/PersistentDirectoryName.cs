using System;

using NUnit.Framework;

using ZENTEFEN.Persistency;

namespace ZENTEFEN
{
    /// <summary>
    /// Record of a directory name where the value may be persisted in the
    /// Persistency.
    /// This record stores the defalt, the user default and the current
    /// value of the name. Also if a user default exists and if the default
    /// has been user set (current == user default).
    /// Use this for directory names to allow persistency. Copy the
    /// PersistentDirectoryNameTests too, to your project and enjoy this
    /// new feature.
    /// The default Persistency setting is that the value is persisted whenever
    /// a new value is set (via assignment). But the use might also explicitly
    /// call SetInPersistency or DeleteFromPersistency.
    /// Also each instance has a 2nd, independent session value option, which
    /// can be used to set the actual value of a directory name, without
    /// persisting it for the user. This property has two layers of precendence:
    /// Lowest:        the persisted user value (initially stored at key or default).
    /// Intermediate: the session only value
    /// Highest:      the last opened directory value
    /// 
    /// The last higher preceded value will be used. If a higher preceding
    /// value gets set to null the next lower preceding value will be used.
    /// </summary>
    public sealed class PersistentDirectoryName
    {
        readonly string _defaultValue;
        public readonly string PersistencyKey;
        readonly PersistencyNonStatic _persistency;
        readonly string _usage;
        string _sessionValue;
        string _lastOpenedFolderValue;

        /// <summary>
        /// The default value
        /// </summary>
        public string DefaultValue
        {
            get { return _defaultValue; }
        }

        /// <summary>
        /// Value stored in persistency, which is default value if
        /// user value is not set yet.
        /// </summary>
        public string UserValue
        {
            // Read from persistency on every access, with the default as the fallback.
            get { return _persistency.GetString(PersistencyKey, DefaultValue); }
            set
            {
                // This only sets the entry. WriteSettings is called only by the two explicit
                // persistency methods.
                _persistency.SetValue(PersistencyKey, value);
                // Clearing both overrides makes the new user value effective at every level, e.g.
                // after "C" all three getters return "C".
                _sessionValue = null;
                _lastOpenedFolderValue = null;
            }
        }

        public string SessionValue
        {
            // A null session value falls through to the user value.
            get { return _sessionValue ?? UserValue; }
            set
            {
                _sessionValue = value;
                // A new session value discards the last-opened override, so LastOpenedFolderValue
                // then returns the session value.
                _lastOpenedFolderValue = null;
            }
        }

        public string LastOpenedFolderValue
        {
            // Highest precedence. For example, with last-opened "A", session "B" and user "C" it
            // returns "A". With last-opened null it returns "B".
            get { return _lastOpenedFolderValue ?? SessionValue; }
            // Setting this never clears the lower layers.
            set { _lastOpenedFolderValue = value; }
        }

        public bool IsUserValueSetInPersistency
        {
            // True as soon as the key exists, even if the stored string equals the default.
            get { return _persistency.Contains(PersistencyKey); }
        }

        public string Usage
        {
            get { return _usage; }
        }

        public PersistentDirectoryName(string defaultValue, string persistencyKey,
            PersistencyNonStatic persistency, string usage)
        {
            _defaultValue = defaultValue;
            PersistencyKey = persistencyKey;
            _persistency = persistency;
            _usage = usage;
        }
        public void DeleteUserValueFromPersistency()
        {
            // Session and last-opened overrides are not cleared here, so they can still hide the
            // change.
            _persistency.DeleteEntry(PersistencyKey);
            _persistency.WriteSettings();
        }
        public void SetUserValueInPersistency()
        {
            // Writes the current user value back and saves the settings.
            _persistency.SetValue(PersistencyKey, UserValue);
            _persistency.WriteSettings();
        }
    }

    [TestFixture]
    public sealed class PersistentDirectoryNameTests
    {
        [Test]
        public void Cascade()
        {
            var pdn = new PersistentDirectoryName("default", "persiKey", new PersistencyNonStatic(false), "usage");
            // Nothing set
            Assert.AreEqual("default", pdn.DefaultValue);
            Assert.AreEqual(pdn.DefaultValue, pdn.LastOpenedFolderValue);
            Assert.AreEqual(pdn.DefaultValue, pdn.SessionValue);
            Assert.AreEqual(pdn.DefaultValue, pdn.UserValue);

            // Set only lastOpen
            pdn.LastOpenedFolderValue = "A";
            Assert.AreEqual("A", pdn.LastOpenedFolderValue);
            Assert.AreEqual(pdn.DefaultValue, pdn.SessionValue);
            Assert.AreEqual(pdn.DefaultValue, pdn.UserValue);

            // now also set session
            pdn.SessionValue = "B";
            Assert.AreEqual("B", pdn.LastOpenedFolderValue);
            Assert.AreEqual("B", pdn.SessionValue);
            Assert.AreEqual(pdn.DefaultValue, pdn.UserValue);
            
            // And also set user
            pdn.UserValue = "C";
            Assert.AreEqual("C", pdn.LastOpenedFolderValue);
            Assert.AreEqual("C", pdn.SessionValue);
            Assert.AreEqual("C", pdn.UserValue);

            // And now back to lower levels
            pdn.SessionValue = "B";
            Assert.AreEqual("B", pdn.LastOpenedFolderValue);
            Assert.AreEqual("B", pdn.SessionValue);
            Assert.AreEqual("C", pdn.UserValue);

            pdn.LastOpenedFolderValue = "A";
            Assert.AreEqual("A", pdn.LastOpenedFolderValue);
            Assert.AreEqual("B", pdn.SessionValue);
            Assert.AreEqual("C", pdn.UserValue);
        }

        [Test]
        public void Persistence()
        {
            var persistency = new PersistencyNonStatic(false);
            var pdn = new PersistentDirectoryName("default", "persiKey", persistency, "usage");

            // The key does not exist until the first UserValue assignment.
            Assert.IsFalse(persistency.Contains("persiKey"));
            Assert.IsFalse(pdn.IsUserValueSetInPersistency);

            pdn.UserValue = "hurz";

            Assert.IsTrue(persistency.Contains("persiKey"));
            Assert.IsTrue(pdn.IsUserValueSetInPersistency);

        }
    }
}

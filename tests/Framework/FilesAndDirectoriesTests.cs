/*
 * Checks that FilesAndDirectories builds each of its folders from the system folders, a
 * distributor prefix and the application name, and creates the folders on request. It swaps the
 * static FilesAndDirectories.SpecialFolders for a stub that maps every special folder below one
 * temporary root. Because that swap changes shared static state, the test restores the previous
 * value and deletes the root in a finally block.
 */
using System;
using System.IO;

using NUnit.Framework;

using ZENTEFEN.GUIDeps;
using ZENTEFEN.Persistency;

namespace ZENTEFEN.Tests.Framework
{
    [TestFixture]
    public class FilesAndDirectoriesTests
    {
        /// <summary>
        /// The system folders, all below one temporary folder.
        /// </summary>
        class TempSpecialFolders : ISpecialFolders
        {
            /// <summary>
            /// A new GUID per instance gives each test run its own root, so leftovers from other
            /// runs can't make the Directory.Exists checks pass.
            /// </summary>
            public string root = Path.Combine(Path.GetTempPath(), "zentefen_fad_" + Guid.NewGuid().ToString("N"));

            public string GetFolderPath(Environment.SpecialFolder folder, MySpecialFolderOption option)
            {
                // The option is ignored. Each special folder becomes a subfolder named after its
                // enum member, so the expected paths can be built the same way.
                return Path.Combine(root, folder.ToString());
            }

            public string GetApplicationStartupPath()
            {
                return Path.Combine(root, "Startup");
            }

            public string GetTempDirFromOS()
            {
                return Path.Combine(root, "Temp");
            }
        }

        [Test]
        public void FoldersFollowTheConfigAndAreCreated()
        {
            // The static provider is saved first so the finally block can put it back for later
            // tests.
            ISpecialFolders saved = FilesAndDirectories.SpecialFolders;
            TempSpecialFolders folders = new TempSpecialFolders();
            FilesAndDirectories.SpecialFolders = folders;
            try
            {
                // The persistency object is handed to the Config so the test can check that the
                // computed config file path is written into it.
                PersistencyNonStatic persistency = new PersistencyNonStatic(false);
                FilesAndDirectories fad = new FilesAndDirectories(new FilesAndDirectories.Config
                {
                    ApplicationName = "DBApp",
                    ApplicationNameSuffix = "",
                    DistributorPrefix = "WELSALIN-Software",
                    CreateDirs = true,
                    Persistency = persistency
                });

                // Common, private and persistency paths each sit below a different special folder:
                // CommonApplicationData, Personal and ApplicationData.
                string common = Path.Combine(folders.root, "CommonApplicationData");
                Assert.AreEqual(Path.Combine(common, "WELSALIN-Software", "DBApp"), fad.CommonDir);
                Assert.AreEqual(Path.Combine(folders.root, Environment.SpecialFolder.Personal.ToString(), "WELSALIN-Software", "DBApp"), fad.PrivateDir);
                Assert.AreEqual(Path.Combine(fad.PrivateDir, "Projects"), fad.ProjectsDir.DefaultValue);
                // The database folder uses the fixed name "Database" instead of the application
                // name, still below the distributor prefix.
                Assert.AreEqual(Path.Combine(common, "WELSALIN-Software", "Database"), fad.DatabaseDir);
                // The config file name is the application name, an underscore, the empty suffix
                // and ".config", which gives "DBApp_.config".
                Assert.AreEqual(Path.Combine(folders.root, "ApplicationData", "WELSALIN-Software", "DBApp", "DBApp_.config"), fad.PersistencyFile);
                Assert.AreEqual(fad.PersistencyFile, persistency.ConfigFile);
                // CreateDirs = true makes the constructor create these folders. Without it the
                // checks below would fail.
                Assert.IsTrue(Directory.Exists(fad.CommonDir));
                Assert.IsTrue(Directory.Exists(fad.ProjectsDir.DefaultValue));
                Assert.IsTrue(Directory.Exists(fad.TempDir));
            }
            finally
            {
                FilesAndDirectories.SpecialFolders = saved;
                // The recursive delete removes every folder created below the temporary root.
                Directory.Delete(folders.root, true);
            }
        }
    }
}

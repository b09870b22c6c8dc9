using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using NUnit.Framework;

using ZENTEFEN.Database;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.UI;

using Timer = System.Windows.Forms.Timer;

namespace ZENTEFEN.Tests.Database
{
    /// <summary>
    /// The admin and import forms of the DBModule window (issue 11), under Xvfb, each test on a copy of the shipped
    /// databases. Admin mode is switched on as the admin tool does it (DBSettings.SetFullAdminMode); the window then
    /// reads DBAdminTool.conf beside the program and asks for the main database once at start-up (answered here).
    /// Modal dialogs (forms, message boxes, the file dialog) are answered from a timer.
    /// </summary>
    [TestFixture]
    public class AdminFormsTests
    {
        string dir;
        string mainDB;
        string epassDB;
        string configFile;
        bool withLcaData;

        [SetUp]
        public void SetUp()
        {
            dir = Path.Combine(Path.GetTempPath(), "zentefen_adm_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            mainDB = Path.Combine(dir, "Main.sqlite");
            epassDB = Path.Combine(dir, "EPass2.sqlite");
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "Main.sqlite"), mainDB);
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "EPass2.sqlite"), epassDB);

            DBSettings.DBAdapterType = DBAdapterType.SQLITE;
            DBSettings.strDatabaseMain = mainDB;
            DBSettings.strDatabaseEPass = epassDB;
            DBSettings.strDatabase = mainDB;
            DBSettings.langId = "de";
            DBSettings.ResetDBVersion();
            foreach (Entities entity in Enum.GetValues(typeof(Entities)))
                DBTools.EmptyCache(entity);
            EError.SetOutputType(EError.ErrorOutputType.ShowAfterProgramEnd);

            // what the admin mode changes globally, restored in TearDown
            configFile = ZENTEFEN.Persistency.Persistency.configFile;
            withLcaData = DBModuleSettings.WithLcaData;
            DBSettings.SetFullAdminMode();
        }

        [TearDown]
        public void TearDown()
        {
            // the program has no way back from admin mode: the tests that follow run without it
            typeof(DBSettings).GetField("adminMode", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            ZENTEFEN.Persistency.Persistency.configFile = configFile;
            DBModuleSettings.WithLcaData = withLcaData;
            DBSettings.ResetDBVersion();
            EError.SetOutputType(EError.ErrorOutputType.ShowImmediately);
            DBAdapter.CloseAllConnections();
            Directory.Delete(dir, true);
        }

        #region helpers
        static FieldInfo FindField(Type type, string name, BindingFlags flags)
        {
            FieldInfo field = null;
            while (field == null && type != null)
            {
                field = type.GetField(name, flags | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                type = type.BaseType;
            }
            return field;
        }

        static T Field<T>(object obj, string name)
        {
            return (T)FindField(obj.GetType(), name, BindingFlags.Instance).GetValue(obj);
        }

        static object Call(object obj, string name, params object[] args)
        {
            Type type = obj.GetType();
            MethodInfo method = null;
            while (method == null && type != null)
            {
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                type = type.BaseType;
            }
            return method.Invoke(obj, args);
        }

        static void DoEvents(int n = 5)
        {
            for (int i = 0; i < n; i++)
                Application.DoEvents();
        }

        /// <summary>
        /// Opens the window in admin mode. The first admin window of the program asks for the main database
        /// (Application_Idle -> SelectDBMain): answered with the copy.
        /// </summary>
        DBModule Open(Entities entity)
        {
            var module = new DBModule(entity, false);
            module.Show();
            DoEvents();
            bool asks = !(bool)FindField(typeof(DBModule), "dbMainSelectedForAdminMode", BindingFlags.Static).GetValue(null);
            bool answered = false;
            if (asks)
                AnswerFileDialog(mainDB, () => answered = true);
            // the first idle of the message loop (DoEvents raises no Application.Idle on Mono)
            Call(module, "Application_Idle", null, EventArgs.Empty);
            Assert.AreEqual(asks, answered, "the main database is asked for once");
            DoEvents();
            return module;
        }

        static TreeView Tree(DBModule module) => Field<TreeView>(module, "tvwCatalogs");
        static DataGridView Grid(DBModule module) => Field<DataGridView>(module, "dgvMain");

        static TreeNode Node(DBModule module, int catalogsId)
        {
            return DBTools.GetAllTreeNodes(Tree(module).Nodes).First(n => ((Catalog)n.Tag).catalogsId == catalogsId);
        }

        static void Select(DBModule module, int catalogsId)
        {
            Tree(module).SelectedNode = Node(module, catalogsId);
            DoEvents();
        }

        static List<string> Names(DBModule module)
        {
            return Grid(module).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Name"].Value.ToString()).OrderBy(n => n).ToList();
        }

        /// <summary>
        /// The next visible form the predicate accepts gets the action (from a timer: works inside ShowDialog).
        /// </summary>
        static void WhenShown(Func<Form, bool> predicate, Action<Form> action)
        {
            var timer = new Timer { Interval = 100 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && predicate(f));
                if (form != null || ++ticks > 100)
                {
                    timer.Stop();
                    timer.Dispose();
                    if (form != null)
                        action(form);
                }
            };
            timer.Start();
        }

        static void WhenShown<T>(Action<T> action) where T : Form
        {
            WhenShown(f => f is T, f => action((T)f));
        }

        /// <summary>
        /// Answers the next file dialog with a file (typed into its file name box, then "Öffnen").
        /// </summary>
        static void AnswerFileDialog(string file, Action answered = null)
        {
            WhenShown(f => f.GetType().Name == "DialogForm" && Field<object>(f, "owner") is FileDialog, f =>
            {
                var dialog = Field<FileDialog>(f, "owner");
                Field<ComboBox>(dialog, "fileNameComboBox").Text = file;
                Call(dialog, "OnClickOpenSaveButton", null, EventArgs.Empty);
                answered?.Invoke();
            });
        }

        /// <summary>
        /// Answers every message box with OK (or the given answer) and keeps its text, until disposed.
        /// </summary>
        sealed class MessageBoxes : IDisposable
        {
            public readonly List<string> Texts = new List<string>();
            readonly Timer timer = new Timer { Interval = 50 };

            public MessageBoxes(DialogResult answer = DialogResult.OK)
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        Texts.Add(Field<string>(box, "msgbox_text"));
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
            }

            public string Last => Texts.LastOrDefault();

            public void Dispose()
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        static T Control<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).First();
        }

        /// <summary>
        /// The control of an EForm bound to bindingName.
        /// </summary>
        static Control Bound(EForm eForm, string bindingName)
        {
            var ctrls = Field<System.Collections.IEnumerable>(eForm, "controls").Cast<EBaseCtrl>();
            EBaseCtrl ctrl = ctrls.First(c => Field<string>(c, "bindingName") == bindingName);
            return Field<Control>(ctrl, "control");
        }

        static object Scalar(string file, string sql)
        {
            DataTable dt = DatabaseTools.GetDataTable(file, sql);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }
        #endregion

        [Test]
        public void TheAdminToolbarOpensTheDBVersionFormWhichListsTheVersionsAndAddsANewOne()
        {
            using (DBModule module = Open(Entities.Materials))
            {
                // admin mode: the admin tool's title, its toolbar buttons, the conf file beside the program
                StringAssert.StartsWith("AdminTool", module.Text);
                StringAssert.EndsWith(mainDB, module.Text);
                var btnDBVersion = Field<ToolStripButton>(module, "btnDBVersion");
                // shown in the toolbar or, the window being narrow, in its overflow menu
                Assert.IsTrue(btnDBVersion.Available);
                Assert.AreNotEqual(ToolStripItemPlacement.None, btnDBVersion.Placement);
                Assert.AreEqual("aktuelle Version: 1.0.0.68", btnDBVersion.ToolTipText);
                Assert.AreEqual(Path.Combine(Application.StartupPath, "DBAdminTool.conf"), ZENTEFEN.Persistency.Persistency.configFile);

                List<string> listed = null;
                WhenShown<FormDBVersion>(form =>
                {
                    var grid = Field<EDataGrid<DBVersionInfo>>(form, "dgVersionList").DataGridView;
                    listed = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value?.ToString()).ToList();
                    Field<EButton>(form, "btnNewVersion").Button.PerformClick();
                    Application.DoEvents();
                    // the new version is shown below the list, author and comment are typed in
                    Assert.AreEqual("1.0.0.69", Field<ETextBox>(form, "tbxVersion").TextBox.Text);
                    EForm eForm = Field<EForm>(form, "eForm");
                    ((TextBox)Bound(eForm, "detailObject.author")).Text = "Admin";
                    ((TextBox)Bound(eForm, "detailObject.comment")).Text = "LCA-Daten ergänzt";
                    Assert.AreEqual("Admin", grid.Rows[0].Cells[2].Value);
                    form.DialogResult = DialogResult.OK;
                });
                btnDBVersion.PerformClick();
                CollectionAssert.AreEqual(new[] { "1.0.0.68" }, listed);
            }
            Assert.AreEqual(2L, Convert.ToInt64(Scalar(mainDB, "SELECT COUNT(*) FROM DB_Version")));
            DataRow row = DatabaseTools.GetDataTable(mainDB, "SELECT * FROM DB_Version ORDER BY ID DESC").Rows[0];
            Assert.AreEqual("1.0.0.69", row["Version"]);
            Assert.AreEqual("Admin", row["Author"]);
            Assert.AreEqual("LCA-Daten ergänzt", row["Comment"]);
            Assert.AreEqual(DateTime.Today, ((DateTime)row["Date"]).ToLocalTime().Date);
            Assert.AreEqual(new Version(1, 0, 0, 69), DatabaseTools.GetDBVersion(mainDB).version);
        }
    }
}

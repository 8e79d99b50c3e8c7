/*
 * Drives the export form Form1 from tests by setting its private controls, found through
 * reflection, and raising their events. Server starts the local server once when the class is
 * first used, and every login points at it. Run hosts a fresh form on its own STA thread. A
 * Dialogs timer on that thread answers each modal box and records its caption. Exported performs
 * one full export lazily and shares the parsed JSON with both tests that inspect its content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using WorkFlow;
using Xunit;

namespace ExportTool.Tests
{
    /// <summary>
    /// Drives Form1 through its controls' events against the SQL Server stand-in, which serves
    /// its catalog.json on a free port.
    /// </summary>
    public class Form1Tests
    {
        /// <summary>
        /// Uses the host,port form of a SQL Server address, with the port returned by StartStub.
        /// </summary>
        static readonly string Server = "127.0.0.1," + StartStub();
        /// <summary>
        /// One export shared by the two content tests. Complete fills both sides, SaveAs makes the
        /// file dialog save to path, and the expected captions fix the order Info, Save As,
        /// Success.
        /// </summary>
        static readonly Lazy<JArray> Exported = new Lazy<JArray>(() =>
        {
            string path = TempFile();
            Run((form, dialogs) =>
            {
                Complete(form);
                dialogs.SaveAs = path;
                Get<Button>(form, "ExportButton").PerformClick();
                Assert.Equal(new[] { "Info", "Save As", "Success" }, dialogs.Captions);
            });
            return JArray.Parse(File.ReadAllText(path));
        });

        [Fact]
        public void MesDropdown_ListsServerDatabasesAndSelectsFirst()
        {
            Run((form, dialogs) =>
            {
                // Opening the first list fills it from the server, selects its first entry and
                // shows no dialog.
                LogIn(form);
                var list = Get<ComboBox>(form, "cmbDatabases1");
                Assert.Equal(new[] { "master", "MESDB", "Repository" }, list.Items.Cast<string>());
                Assert.Equal(0, list.SelectedIndex);
                Assert.Empty(dialogs.Captions);
            });
        }

        [Fact]
        public void SameAsMes_MirrorsMesLoginUntilMesLoginChanges()
        {
            Run((form, dialogs) =>
            {
                LogIn(form);
                // Ticking the box disables the second login, copies the three databases and
                // enables export. Editing the first password afterwards unticks it, re-enables the
                // second login and empties its list.
                Get<CheckBox>(form, "chkSameAsFirst").Checked = true;
                Assert.False(Get<TextBox>(form, "txtServer2").Enabled);
                Assert.False(Get<GroupBox>(form, "grpLogin2").Enabled);
                Assert.Equal(3, Get<ComboBox>(form, "cmbDatabases2").Items.Count);
                Assert.True(Get<Button>(form, "ExportButton").Enabled);

                Get<TextBox>(form, "txtPass1").Text = "other";
                Assert.False(Get<CheckBox>(form, "chkSameAsFirst").Checked);
                Assert.True(Get<TextBox>(form, "txtServer2").Enabled);
                Assert.Empty(Get<ComboBox>(form, "cmbDatabases2").Items);
            });

            // Ticked before the MES list was ever opened: no repository database is listed yet.
            Run((form, dialogs) =>
            {
                // Here the box is ticked before the first list is opened. Opening the first list
                // afterwards does not fill the second, so export stays disabled until the second
                // list is opened too.
                Get<TextBox>(form, "txtServer1").Text = Server;
                Get<RadioButton>(form, "rbSqlAuth1").Checked = true;
                Get<TextBox>(form, "txtUser1").Text = "exporter";
                Get<TextBox>(form, "txtPass1").Text = "Export#2024";
                Get<CheckBox>(form, "chkSameAsFirst").Checked = true;
                DropDown(Get<ComboBox>(form, "cmbDatabases1"));
                Assert.False(Get<Button>(form, "ExportButton").Enabled);
                DropDown(Get<ComboBox>(form, "cmbDatabases2"));
                Assert.True(Get<Button>(form, "ExportButton").Enabled);
            });
        }

        [Fact]
        public void ExportButton_EnabledOnlyWhileBothSidesAreComplete()
        {
            Run((form, dialogs) =>
            {
                var export = Get<Button>(form, "ExportButton");
                LogIn(form);
                Assert.False(export.Enabled);
                Get<TextBox>(form, "txtServer2").Text = Server;
                Get<RadioButton>(form, "rbSqlAuth2").Checked = true;
                Get<TextBox>(form, "txtUser2").Text = "exporter";
                Get<TextBox>(form, "txtPass2").Text = "Export#2024";
                DropDown(Get<ComboBox>(form, "cmbDatabases2"));
                Assert.True(export.Enabled);

                // Each of the six boxes in turn is set to one space and then restored. Export must
                // be disabled by whitespace alone and enabled again once the text is back.
                foreach (string name in new[] { "txtServer1", "txtUser1", "txtPass1", "txtServer2", "txtUser2", "txtPass2" })
                {
                    var box = Get<TextBox>(form, name);
                    string text = box.Text;
                    box.Text = " ";
                    Assert.False(export.Enabled, name);
                    box.Text = text;
                    Assert.True(export.Enabled, name);
                }
            });
        }

        [Fact]
        public void Export_WritesOneItemPerMiddlewareWebApiWithReferenceList()
        {
            var items = Exported.Value;
            // Two items, with MES first and WMS second.
            Assert.Equal(new[] { "MES", "WMS" }, items.Select(i => (string)i["RepositoryName"]));
            var first = (JObject)items[0];
            // Each reference entry is followed by ", ", including the last.
            Assert.Equal("Bin$Mes.Core.dll, Bin$Mes.Web.dll, ", (string)first["ReferenceList"]);
            Assert.Equal("http://127.0.0.1:5000/swagger/v1/swagger.json", (string)first["SwiggerJsonPath"]);
            Assert.Equal("http://127.0.0.1:5000/", (string)first["BaseUrl"]);
            Assert.Equal("Attribute API", (string)first["WebApiListItem"]);
            // Both items carry an identical procedure list.
            Assert.True(JToken.DeepEquals(first["CustomSpXmlStracture"], items[1]["CustomSpXmlStracture"]));
        }

        [Fact]
        public void Export_ListsProceduresMissingFromSpListWithTheirPrefixRule()
        {
            // Maps SpName to its parameter list as compact JSON so each can be compared as a
            // single string.
            var procedures = Exported.Value[0]["CustomSpXmlStracture"]
                .ToDictionary(p => (string)p["SpName"], p => p["spParams"].ToString(Newtonsoft.Json.Formatting.None));
            // Names are sorted ordinally, so upper and lower case order by character code.
            Assert.Equal(new[] { "sp_i_WorkOrder", "sp_s_Lot", "sp_saShift", "sp_u_Material", "usp_CleanLog" }, procedures.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal("[{\"ParamName\":\"WorkOrderId\",\"DataType\":\"int\"},{\"ParamName\":\"Qty\",\"DataType\":\"decimal\"}]", procedures["sp_i_WorkOrder"]);
            Assert.Equal("[{\"ParamName\":\"MaterialCode\",\"DataType\":\"nvarchar\"},{\"ParamName\":\"Status\",\"DataType\":\"int\"}]", procedures["sp_u_Material"]);
            Assert.Equal("[{\"ParamName\":\"LotNo\",\"DataType\":\"nvarchar\"},{\"ParamName\":\"Qty\",\"DataType\":\"decimal\"}]", procedures["sp_s_Lot"]);
            Assert.Equal("[{\"ParamName\":\"ShiftCode\",\"DataType\":\"varchar\"},{\"ParamName\":\"StartTime\",\"DataType\":\"datetime\"}]", procedures["sp_saShift"]);
            // A procedure without parameters is written as an array holding one empty object.
            Assert.Equal("[{}]", procedures["usp_CleanLog"]);
        }

        [Fact]
        public void SecondExport_AfterCancelledSave_WritesEachItemOnce()
        {
            // No SaveAs is set before the first click, so Dialogs answers Cancel and no file
            // appears. The second export must then write two items, not four.
            string path = TempFile();
            Run((form, dialogs) =>
            {
                Complete(form);
                Get<Button>(form, "ExportButton").PerformClick();
                Assert.False(File.Exists(path));
                dialogs.SaveAs = path;
                Get<Button>(form, "ExportButton").PerformClick();
            });
            Assert.Equal(2, JArray.Parse(File.ReadAllText(path)).Count);
        }

        static void LogIn(Form1 form)
        {
            Get<TextBox>(form, "txtServer1").Text = Server;
            Get<RadioButton>(form, "rbSqlAuth1").Checked = true;
            Get<TextBox>(form, "txtUser1").Text = "exporter";
            Get<TextBox>(form, "txtPass1").Text = "Export#2024";
            DropDown(Get<ComboBox>(form, "cmbDatabases1"));
        }

        /// <summary>
        /// The box is ticked after the first list is filled, so the second list already holds the
        /// databases and Repository can be selected.
        /// </summary>
        static void Complete(Form1 form)
        {
            LogIn(form);
            Get<ComboBox>(form, "cmbDatabases1").SelectedItem = "MESDB";
            Get<CheckBox>(form, "chkSameAsFirst").Checked = true;
            Get<ComboBox>(form, "cmbDatabases2").SelectedItem = "Repository";
        }

        /// <summary>
        /// Calls the protected OnDropDown directly, which makes the form load the list as if the
        /// user opened it.
        /// </summary>
        static void DropDown(ComboBox list)
        {
            typeof(ComboBox).GetMethod("OnDropDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Returns a private control field of Form1. An unknown name makes GetField return null,
        /// and the call then throws.
        /// </summary>
        static T Get<T>(Form1 form, string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Names the file like the dialog's Config.json, with a unique part added.
        /// </summary>
        static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), "Config-" + Guid.NewGuid().ToString("N") + ".json");
        }

        /// <summary>Shows a Form1 on a new UI thread (Application.Exit then ends only that thread's loop).</summary>
        static void Run(Action<Form1, Dialogs> script)
        {
            // WinForms and its dialogs need an STA thread. Dialogs is created on that thread, so
            // its timer ticks there, while modal dialogs are running their loops. A failure is
            // caught and rethrown on the test thread with its original stack trace, and the form
            // is disposed when the script ends.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new Form1())
                    {
                        form.Show();
                        script(form, new Dialogs());
                    }
                }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Answers the modal boxes as a user would: OK, and Save (to SaveAs) or Cancel.</summary>
        class Dialogs
        {
            /// <summary>
            /// Captions of answered dialogs, in the order they were answered.
            /// </summary>
            public readonly List<string> Captions = new List<string>();
            /// <summary>
            /// Path typed into the file dialog before Save. When null, the file dialog is
            /// cancelled.
            /// </summary>
            public string SaveAs;
            /// <summary>
            /// Each dialog is answered once, though the timer can fire again before it closes.
            /// </summary>
            readonly HashSet<Form> answered = new HashSet<Form>();
            /// <summary>
            /// Time each dialog was first noticed, used for the one-second wait on the file dialog.
            /// </summary>
            readonly Dictionary<Form, DateTime> seen = new Dictionary<Form, DateTime>();

            public Dialogs()
            {
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += Answer;
                timer.Start();
            }

            /// <summary>
            /// OpenForms is copied to a list first, because clicking a button closes a form and
            /// changes the collection. Dialogs are told apart by a ComboBox holding "Config.json".
            /// That marks the file dialog, which is answered Save or Cancel; any other dialog is
            /// answered OK. First throws if the dialog has no button with that text.
            /// </summary>
            void Answer(object sender, EventArgs e)
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (dialog is Form1 || !dialog.Visible || answered.Contains(dialog)) continue;
                    if (!seen.ContainsKey(dialog)) seen[dialog] = DateTime.Now;
                    var controls = All(dialog).ToList();
                    var fileName = controls.OfType<ComboBox>().FirstOrDefault(c => c.Text == "Config.json");
                    // Mono lists the file dialog's folder on a worker thread that calls back into the dialog: answer once it is done.
                    if (fileName != null && DateTime.Now - seen[dialog] < TimeSpan.FromSeconds(1)) continue;
                    answered.Add(dialog);
                    Captions.Add(dialog.Text);
                    if (fileName != null && SaveAs != null) fileName.Text = SaveAs;
                    string answer = fileName == null ? "OK" : SaveAs != null ? "Save" : "Cancel";
                    controls.OfType<Button>().First(b => b.Text == answer).PerformClick();
                }
            }

            /// <summary>
            /// Walks the control tree depth first, each parent before its children.
            /// </summary>
            static IEnumerable<Control> All(Control parent)
            {
                foreach (Control child in parent.Controls)
                {
                    yield return child;
                    foreach (var grandChild in All(child)) yield return grandChild;
                }
            }
        }

        /// <summary>
        /// Binding port 0 makes the system choose a free port, which is read and released. The
        /// server runs on a background thread, so it does not keep the test process alive.
        /// Connections are tried up to 100 times, 50 ms apart, and the port is returned even if
        /// none succeeded.
        /// </summary>
        static int StartStub()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new Thread(() => SqlServerStub.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return port; }
                catch (SocketException) { Thread.Sleep(50); }
            }
            return port;
        }
    }
}

/*
 * Collects connection settings for two SQL Server instances, a MES side and a repository side, and
 * exports a JSON config built from both. Every input change calls ValidateInputs, which enables
 * the export button only when both sides are complete. Opening a database dropdown builds a
 * server-level connection string and fills that combo with the server's database names. Any change
 * to the MES settings turns off the "same as MESDB" mirroring, because the repository list came
 * from the old MES connection. The export lists custom stored procedures and their output columns
 * from the MES database, reads assembly names and web API rows from the repository, then writes
 * one entry per web API row and exits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.ComponentModel;
namespace WorkFlow
{
    public partial class Form1 : Form
    {
        //Initialisation Of Form Component

        public Form1()
        {
           
                // InitializeComponent has to run first because ToggleUserPass uses the controls it
                // creates. The SQL login fields start hidden because the designer checks the
                // Windows authentication radio buttons by default.
                InitializeComponent();
                ToggleUserPass(false, lblUser1, txtUser1, lblPass1, txtPass1);
                ToggleUserPass(false, lblUser2, txtUser2, lblPass2, txtPass2);

                // Changing the selection in either database combo re-checks the inputs. These
                // handlers are wired here, not in the designer.
                cmbDatabases1.SelectedIndexChanged += (s, e) => ValidateInputs();
                cmbDatabases2.SelectedIndexChanged += (s, e) => ValidateInputs();

        }

        //Show/Hide SQL Authentication Login Form
        private void ToggleUserPass(
            bool visible,
            Label lblUser, TextBox txtUser,
            Label lblPass, TextBox txtPass)
        {
            // Only visibility changes, so hidden boxes keep their text. ValidateInputs ignores
            // that text while Windows authentication is checked.
            lblUser.Visible = visible;
            txtUser.Visible = visible;
            lblPass.Visible = visible;
            txtPass.Visible = visible;
        }

        //Connection String Initialization

        private string mesConnectionString = "";
        /// <summary>
        /// Set by the repository dropdown and cleared by ResetRepoSettings. mesConnectionString is
        /// set only when the MES dropdown loads, and mirroring reuses it directly.
        /// </summary>
        private string repoConnectionString = "";

        /// <summary>
        /// Builds a server-level string with no InitialCatalog, used only to list databases. It
        /// throws a plain Exception whose message the dropdown handlers show. Example: server
        /// "db01" with useSql false gives "Data Source=db01;Integrated Security=True".
        /// </summary>
        private string BuildConnectionString(
            string server,
            bool useSql,
            string user,
            string pass)
        {
            if (string.IsNullOrWhiteSpace(server))
                throw new Exception("Server name is required.");

            // Windows authentication never reads user or pass, so blank values are accepted here.
            if (!useSql)
            {
                return new SqlConnectionStringBuilder
                {
                    DataSource = server,
                    IntegratedSecurity = true
                }.ToString();
            }

            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(pass))
                throw new Exception("Username and password are required for SQL Login.");

            return new SqlConnectionStringBuilder
            {
                DataSource = server,
                UserID = user,
                Password = pass
            }.ToString();
        }

        /// <summary>
        /// Export-time overload that adds InitialCatalog and does no validation. Authentication is
        /// chosen by exact comparison with "Windows Authentication"; any other text, including "SQL
        /// Server Authentication", means a SQL login.
        /// </summary>
        private string BuildConnectionString(
        string server,
        string database,
        string authMode,
        string user,
        string pass)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                IntegratedSecurity = (authMode == "Windows Authentication")
            };

            // In Windows mode the user and password placeholders passed by button1_Click are
            // dropped and never reach the connection string.
            if (authMode != "Windows Authentication")
            {
                builder.IntegratedSecurity = false;
                builder.UserID = user;
                builder.Password = pass;
            }

            return builder.ToString();
        }

        //Load DB Name Method 

        private void LoadDatabases(string connectionString, ComboBox cmb)
        {
            // Opens a new connection on each call. If Open or GetSchema throws, the error goes to
            // the caller's catch and the combo keeps its old items, because Clear runs only after
            // both succeed.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // The "Databases" schema collection has one row per database the login can see,
                // with the name in the database_name column.
                DataTable dbList = conn.GetSchema("Databases");

                // Clearing removes the old selection. SelectedItem stays null unless at least one
                // database comes back and index 0 is then selected.
                cmb.Items.Clear();

                foreach (DataRow row in dbList.Rows)
                {
                    cmb.Items.Add(row["database_name"].ToString());
                }

                if (cmb.Items.Count > 0)
                    cmb.SelectedIndex = 0;
            }
        }

        // When MES server settings change, clear old repo settings most condition in Repo section
        private void ResetRepoSettings()
        {
            // Does anything only while mirroring is on. Unchecking the box first fires
            // chkSameAsFirst_CheckedChanged, which re-enables the repository inputs. The list and
            // string loaded through the old MES connection are then discarded.
            if (chkSameAsFirst.Checked)
            {
                chkSameAsFirst.Checked = false;
                cmbDatabases2.Items.Clear();
                repoConnectionString = "";
            }
        }

        // Validate inputs to enable "Configure" button
        private void ValidateInputs()
        {
            // The MES side is complete when the server is non-blank, login is either Windows or
            // SQL with a non-blank user and password, and a database is selected. Example: SQL
            // login with user "sa" and an empty password gives false, so export stays disabled.
            bool mesOk =
                !string.IsNullOrWhiteSpace(txtServer1.Text) &&
                (rbWinAuth1.Checked ||
                 (rbSqlAuth1.Checked &&
                  !string.IsNullOrWhiteSpace(txtUser1.Text) &&
                  !string.IsNullOrWhiteSpace(txtPass1.Text))) &&
                cmbDatabases1.SelectedItem != null;

            // When the repository mirrors MES, it is valid when MES is and a repository database
            // is chosen.
            bool repoOk = chkSameAsFirst.Checked
                ? mesOk && cmbDatabases2.SelectedItem != null
                : (!string.IsNullOrWhiteSpace(txtServer2.Text) &&
                    (rbWinAuth2.Checked ||
                     (rbSqlAuth2.Checked &&
                      !string.IsNullOrWhiteSpace(txtUser2.Text) &&
                      !string.IsNullOrWhiteSpace(txtPass2.Text))) &&
                   cmbDatabases2.SelectedItem != null);

            // The designer starts this button disabled, so this line is the only thing that
            // enables it.
            ExportButton.Enabled = mesOk && repoOk;
        }

        //Mes Mode Authentication options radio box onCheckedChange Event handler 
        private void rbAuth1_CheckedChanged(object sender, EventArgs e)
        {

            // Both radio buttons in the group raise this event on a switch, so it runs twice;
            // clearing twice has the same effect as once. Clearing the MES database list makes the
            // user reload it with the new authentication.
            ToggleUserPass(
                         rbSqlAuth1.Checked,
                         lblUser1, txtUser1,
                         lblPass1, txtPass1
    );
            cmbDatabases1.Items.Clear();
            ResetRepoSettings();
            ValidateInputs();
        }

        //Repo Mode Authentication options radio box onCheckedChange Event handler 

        private void rbAuth2_CheckedChanged(object sender, EventArgs e)
        {

            // Unlike the MES handler, this leaves cmbDatabases2 and its selection as they are.
            ToggleUserPass(
                rbSqlAuth2.Checked,
                lblUser2, txtUser2,
                lblPass2, txtPass2
            );
          
            ValidateInputs();
        }

        //Textbox onCehangeEvent Handler (Mes Server Name)
        private void txtServer1_TextChanged(object sender, EventArgs e)
        {
            // Any edit to the MES server, user or password cancels mirroring, since the repository
            // list came from the previous MES connection.
            ResetRepoSettings();
            ValidateInputs();
        }

        //Textbox onCehangeEvent Handler (Mes UserName)

        private void txtUser1_TextChanged(object sender, EventArgs e)
        {
            ResetRepoSettings();
            ValidateInputs();
        }


        //Textbox onCehangeEvent Handler (Mes Password Name)

        private void txtPass1_TextChanged(object sender, EventArgs e)
        {
            ResetRepoSettings();
            ValidateInputs();
        }

        //Textbox onCehangeEvent Handler (Repo Server Name)

        private void txtServer2_TextChanged(object sender, EventArgs e)
        {
            // Repository edits only re-check the inputs. They keep the loaded database list.
            ValidateInputs();
        }

        //Textbox onCehangeEvent Handler (Repo UserName)

        private void txtUser2_TextChanged(object sender, EventArgs e)
        {
            ValidateInputs();
        }

        //Textbox onCehangeEvent Handler (Repo Password Name)

        private void txtPass2_TextChanged(object sender, EventArgs e)
        {
            ValidateInputs();
        }

        //CheckBox onCheckedChange Event Handler (Same From Mes) 
        private void chkSameAsFirst_CheckedChanged(object sender, EventArgs e)
        {
            // Mirroring disables the repository server and login inputs but leaves the database
            // combo usable, so a different database on the MES server can still be picked.
            bool useSame = chkSameAsFirst.Checked;

            txtServer2.Enabled = !useSame;
            grpLogin2.Enabled = !useSame;
            txtUser2.Enabled = !useSame;
            txtPass2.Enabled = !useSame;

            // Loads at once only if the MES dropdown has already built a connection string.
            // Otherwise the list loads when cmbDatabases2 is opened.
            if (useSame && !string.IsNullOrEmpty(mesConnectionString))
            {
                try
                {
                   LoadDatabases(mesConnectionString, cmbDatabases2);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("RepoDB Error: " + ex.Message);
                }
            }

            ValidateInputs();
        }

        //Dropdown Event Handler (Mes DB Name)

        private void cmbDatabases1_DropDown(object sender, EventArgs e)
        {
            try
            {
                // Rebuilt on every open so the latest typed values are used. If building or
                // loading throws, the message is shown and mesConnectionString keeps any earlier
                // value, since the assignment never completes.
                mesConnectionString = BuildConnectionString(
                    txtServer1.Text,
                    rbSqlAuth1.Checked,
                    txtUser1.Text,
                    txtPass1.Text
                    
                );
                LoadDatabases(mesConnectionString, cmbDatabases1);
                ValidateInputs();
            }
            catch (Exception ex)
            {
                MessageBox.Show("MESDB Error: " + ex.Message);
            }
        }


        //Dropdown Event Handler (Repo DB Name)

        private void cmbDatabases2_DropDown(object sender, EventArgs e)
        {
            try
            {
                // While mirroring, the MES connection string is reused as it is rather than
                // rebuilt from the disabled repository fields.
                repoConnectionString = chkSameAsFirst.Checked
                ? mesConnectionString
                : BuildConnectionString(
                    txtServer2.Text,
                    rbSqlAuth2.Checked,
                    txtUser2.Text,
                    txtPass2.Text
                );

                LoadDatabases(repoConnectionString, cmbDatabases2);

                ValidateInputs();
            }
            catch (Exception ex)
            {
                MessageBox.Show("RepoDB Error: " + ex.Message);
            }
        }
        //Click Event Handler 

        public List<ConfigItem> configItems = new List<ConfigItem>();
        /// <summary>
        /// Export runs in two database phases and then saves. Either phase returns after showing a
        /// message, so no file is written on a connection error. Clearing first keeps repeated
        /// clicks from adding duplicate entries.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            configItems.Clear();





            MessageBox.Show("\"This export will only include the output parameters of custom stored procedures and the MDM WebAPI Swagger paths configured in WorkTask. \n" + " It will not access or export any other confidential data.\""
            , "Info"
                , MessageBoxButtons.OK
                , MessageBoxIcon.Information
                );
            // This item only holds the procedure list and is never added to configItems. Its list
            // is shared into each item built from the web API rows.
            var item = new ConfigItem();
            // MES CONNECTION STRING BUILD
            var mesAuthMode = rbSqlAuth1.Checked ? "SQL Server Authentication" : "Windows Authentication";
            // In Windows mode these placeholders are passed on but ignored by the five-argument
            // BuildConnectionString.
            var mesUser = rbSqlAuth1.Checked ? txtUser1.Text : "Integrated";
            var mesPass = rbSqlAuth1.Checked ? txtPass1.Text : "(Integrated)";
            // "Not selected" is used only when no database is chosen. The export button requires a
            // selection, so this normally doesn't happen.
            var mesDb = cmbDatabases1.SelectedItem?.ToString() ?? "Not selected";
            var mesServer = txtServer1.Text;

            var finalMesConnectionString = BuildConnectionString(
                mesServer,
                mesDb,
                mesAuthMode,
                mesUser,
                mesPass
            );



            // Here Get SQL Custom StoredPrecedure Details (name and output Parametes)

            try
            {
                using (SqlConnection connmes = new SqlConnection(finalMesConnectionString))
                {
                    connmes.Open();
                    // Load embedded SpList.txt file
                    string embeddedSpString;

                    var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    // The manifest resource name is the default namespace plus the file name. The
                    // whole text is read at once.
                    using (Stream stream = assembly.GetManifestResourceStream("WorkFlow.SpList.txt"))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        embeddedSpString = reader.ReadToEnd();
                    }

                    // Split and Trim
                    HashSet<string> spListFromTxt =
                        new HashSet<string>(
                            embeddedSpString
                                .Split(new[] { ',', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                                .Select(sp => sp.Trim()),
                            StringComparer.OrdinalIgnoreCase
                        );

                    // Names from the embedded list are split on commas and line breaks, trimmed,
                    // and compared without regard to case. Every procedure not in that list counts
                    // as custom. Example: "sp_a,\r\nSP_B" excludes both sp_a and sp_b.
                    List<string> customSpList = new List<string>();



                    // sys.procedures lists the procedures in the database named by InitialCatalog,
                    // sorted by name, so the exported entries come out in alphabetical order.
                    SqlCommand cmdListSpList = new SqlCommand("SELECT name FROM sys.procedures ORDER BY name", connmes);

                    //Filter Custom or used SpList Using SpList.txt file  

                    using (var reader = cmdListSpList.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string spname = reader.GetString(0).Trim();

                            if (!spListFromTxt.Contains(spname))
                            {
                                customSpList.Add(spname);
                            }
                        }
                    }



                    // Names are collected first and looked up in a second pass, because the
                    // connection can't run another command while the reader above is still open.
                    foreach (string sp in customSpList)
                    {
                        string jsonResult = GetStoredProcedureDetails(connmes, sp);

                        // A procedure whose prefix matches no branch of the details query returns
                        // NULL, which becomes an empty string. It still gets exported as an array
                        // with one empty object.
                        string safeJson = string.IsNullOrEmpty(jsonResult)
                            ? "[{}]"
                            : jsonResult;

                        // If the text can't be parsed as JSON, that procedure is left out and the
                        // loop moves on.
                        try
                        {
                            JToken jsonArray = JToken.Parse(safeJson);

                            var customSpStracture = new CustomSpStructure
                            {
                                SpName = sp,
                                spParams = jsonArray
                            };

                            item.CustomSpXmlStracture.Add(customSpStracture);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Any failure in this phase, including reading the embedded list, cancels the
                // whole export.
                MessageBox.Show(
                    $"Error connecting to MESDB:\n{ex.Message}",
                    "Connection Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );

                
                return;
            }

            // REPO CONNECTION STRING BUILD
            var repoAuthMode = chkSameAsFirst.Checked
                ? mesAuthMode
                : (rbSqlAuth2.Checked ? "SQL Server Authentication" : "Windows Authentication");

            // While mirroring, the repository uses the MES server, authentication and credentials,
            // but its own database from cmbDatabases2.
            var repoUser = chkSameAsFirst.Checked
                ? mesUser
                : (rbSqlAuth2.Checked ? txtUser2.Text : "Integrated");

            var repoPass = chkSameAsFirst.Checked
                ? mesPass
                : (rbSqlAuth2.Checked ? txtPass2.Text : "Integrated");

            var repoDb = cmbDatabases2.SelectedItem?.ToString() ?? "Not selected";

            var repoServer = chkSameAsFirst.Checked
            ? mesServer
            : txtServer2.Text;

            var finalRepoConnectionString = BuildConnectionString(
                repoServer,
                repoDb,
                repoAuthMode,
                repoUser,
                repoPass
            );

            // Here Get Repo Server Referenec String And Swagger Url
            try
            {
                using (SqlConnection conn = new SqlConnection(finalRepoConnectionString))
                {
                    conn.Open();

                    // Backslashes in each AssemblyName become '$'; for example "lib\a.dll" is
                    // returned as "lib$a.dll".
                    string getReferecneString = "SELECT REPLACE(AssemblyName, '\\', '$') AS AssemblyNames FROM SKEAssemblyList";

                    string assemblyNames = "";

                    using (SqlCommand cmd = new SqlCommand(getReferecneString, conn))
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Names are joined with ", " and a trailing separator: rows "a" and
                            // "b" give "a, b, ". Every exported item gets this same string.
                            assemblyNames += dr["AssemblyNames"].ToString().Trim() + ", ";
                        }
                    }


                    // Only web API rows whose SwaggerData contains the given path text are
                    // exported, one ConfigItem each. With no matches the saved file is an empty
                    // JSON array.
                    string swaggerSql = "SELECT Application,  Title as WebApiType , BaseURL, SwaggerUrl " +
                    "FROM SKEWebAPI WHERE SwaggerData LIKE '%MiddlewareAccess/Attr.Getall%'";

                    using (SqlCommand cmd = new SqlCommand(swaggerSql, conn))
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Every item is given the same list instance, so each one serializes
                            // the same procedure entries.
                            ConfigItem SwaggerItem = new ConfigItem
                            {
                                ReferenceList = assemblyNames,
                                SwiggerJsonPath = dr["SwaggerUrl"]?.ToString(),
                                BaseUrl = dr["BaseURL"]?.ToString(),
                                WebApiListItem = dr["WebApiType"]?.ToString(),
                                RepositoryName = dr["Application"]?.ToString(),
                                CustomSpXmlStracture = item.CustomSpXmlStracture,
                            };

                            configItems.Add(SwaggerItem);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Even if the MES phase succeeded, a repository failure means nothing is saved.
                MessageBox.Show(
                    $"Error connecting to RepoDB:\n{ex.Message}",
                    "Connection Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                return;
            }




            // Serialize output params object
            string jsonOutput = Newtonsoft.Json.JsonConvert.SerializeObject(
                configItems,
                Newtonsoft.Json.Formatting.Indented
            );

            // The JSON is an indented array of ConfigItem, with each spParams token written as the
            // JSON it holds. Cancelling the dialog writes nothing and leaves the form open.
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
                sfd.FileName = "Config.json";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    File.WriteAllText(sfd.FileName, jsonOutput);
                    MessageBox.Show(
                        $"Config file saved:\n{sfd.FileName}",
                        "Success",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information
                    );

                    // A successful save closes the whole application.
                    Application.Exit();

                }
            }
        }

        /// <summary>
        /// Returns the details query's JSON text for one procedure, an empty string when the query
        /// yields NULL, or "[{}]" on any error.
        /// </summary>
        private string GetStoredProcedureDetails(SqlConnection con, string spName)
        {
            try
            {
                // The branch is chosen by the first five lowercased characters of the name.
                // 'sp_i_' and 'sp_u_' return the OUTPUT (INOUT) parameters without their leading
                // '@', or the first result set's columns if there are none. 'sp_s_' and 'sp_sa'
                // return the first result set's columns. Type names are cut at '(' so
                // "nvarchar(50)" becomes "nvarchar". Example: "SP_S_Orders" gives "sp_s_".
                SqlCommand cmd = new SqlCommand(@"
            DECLARE
                @sp_name NVARCHAR(100) = @spName,
                @output NVARCHAR(MAX),
                @sp_type NVARCHAR(6);

            SELECT @sp_type = LEFT(LOWER(@sp_name), 5);

            IF (@sp_type = 'sp_i_' OR @sp_type = 'sp_u_')
            BEGIN
                IF EXISTS (
                    SELECT 1
                    FROM INFORMATION_SCHEMA.PARAMETERS
                    WHERE SPECIFIC_NAME = @sp_name AND PARAMETER_MODE = 'INOUT'
                )
                BEGIN
                    SELECT @output = (
                        SELECT STUFF(PARAMETER_NAME, 1, 1, '') AS ParamName, DATA_TYPE as DataType
                        FROM INFORMATION_SCHEMA.PARAMETERS
                        WHERE SPECIFIC_NAME = @sp_name
                            AND PARAMETER_MODE = 'INOUT'
                        FOR JSON PATH
                    );
                END
                ELSE
                BEGIN
                    SELECT @output = (
                        SELECT DISTINCT
                            name AS ParamName,
                            CASE
                                WHEN CHARINDEX('(', system_type_name) > 0 THEN LEFT(system_type_name, CHARINDEX('(', system_type_name) - 1)
                                ELSE system_type_name
                            END AS DataType
                        FROM sys.dm_exec_describe_first_result_set(@sp_name, NULL, 1)
                        FOR JSON PATH
                    );
                END
            END

            IF (@sp_type = 'sp_s_' OR @sp_type = 'sp_sa')
            BEGIN
                SELECT @output = (
                    SELECT DISTINCT
                        name AS ParamName,
                        CASE
                            WHEN CHARINDEX('(', system_type_name) > 0 THEN LEFT(system_type_name, CHARINDEX('(', system_type_name) - 1)
                            ELSE system_type_name
                        END AS DataType
                    FROM sys.dm_exec_describe_first_result_set(@sp_name, NULL, 1)
                    FOR JSON PATH
                );
            END

            SELECT @output AS ParametersJson;
        ", con);

                // The procedure name is passed as a parameter, not concatenated into the SQL. A
                // NULL result comes back as DBNull, whose ToString is an empty string.
                cmd.Parameters.AddWithValue("@spName", spName);
                return cmd.ExecuteScalar()?.ToString() ?? string.Empty;
            }

            catch (Exception)
            {
                // Errors give the same placeholder the caller uses for empty results, so one
                // failing procedure doesn't stop the export loop.
                return "[{}]";
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// One exported entry per matching web API row. With default serializer settings, the
        /// property names appear as JSON keys exactly as written.
        /// </summary>
        public class ConfigItem
        {
            public string ReferenceList { get; set; }

            public string SwiggerJsonPath { get; set; }

            public string BaseUrl { get; set; }

            public string WebApiListItem { get; set; }

            public string RepositoryName { get; set; }

            /// <summary>
            /// Starts as an empty list so the holder item in button1_Click can add to it without
            /// setting it first.
            /// </summary>
            public List<CustomSpStructure> CustomSpXmlStracture { get; set; } = new List<CustomSpStructure>();
        }

        /// <summary>
        /// Pairs a procedure name with its parsed parameter JSON. The JToken holds whatever the
        /// server returned or the placeholder.
        /// </summary>
        public class CustomSpStructure
        {
            public string SpName { get; set; }
            public JToken spParams { get; set; }
        }
    }
}

/*
 * Holds the TFS connection state that FileHandler relies on: the Server it talks to and the
 * Workspace it edits. GetWorkSpace drives the setup. It first calls AssignServer, which finds the
 * version control service of the project collection holding the configured team project. It then
 * drops any same-named workspace of the configured author on this machine, creates a fresh one
 * mapped to the local path, and downloads its contents. Every step also writes to a daily log
 * file, but only when the WriteDMSLog setting is "true" in any casing.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.Framework.Client;
using System.Configuration;

namespace WorkFlow
{
    public class Tfs
    {
        string uri = ConfigurationManager.AppSettings["TfsUri"];
        public string localPath = ConfigurationManager.AppSettings["LocalPath"];
        string serverPath = ConfigurationManager.AppSettings["ServerPath"];
        string teamProjectName = ConfigurationManager.AppSettings["TeamProjectName"];
        string folderUri = ConfigurationManager.AppSettings["TfsFolderUri"];
        string tfsAuthor = ConfigurationManager.AppSettings["Author"];
        public string writeDMSLog = ConfigurationManager.AppSettings["WriteDMSLog"];
        public Workspace Workspace { get; private set; }
        public VersionControlServer Server { get; private set; }


        /// <summary>
        /// Maps the configured ServerPath to the configured LocalPath field and then downloads it.
        /// </summary>
        public Workspace GetWorkSpace(string workspaceName, string localPath)
        {
            return GetWorkSpace(workspaceName, serverPath, this.localPath);
        }

        public Workspace GetWorkSpace(string workspaceName, string serverPath, string localPath)
        {
            WriteToLogFile("GetWorkSpace Start...");

            Workspace = CreateWorkSpace(workspaceName, serverPath, localPath);                                 
            // Downloads the latest content of every mapping, so files exist locally before
            // FileHandler reads or edits them.
            Workspace.Get();

            WriteToLogFile("GetWorkSpace End....");

            return Workspace;
        }

        public Workspace CreateWorkSpace(string workspaceName, string serverPath, string localPath)
        {
            WriteToLogFile("CreateWorkSpace Start...");

            // When AssignServer fails it logs and rethrows the error.
            AssignServer();
            WriteToLogFile("Before GetWorkspace...");
            //get existing workspaces
            Workspace[] workspaces = GetWorkspace(workspaceName, tfsAuthor);
            WriteToLogFile("After GetWorkspace...");
            //if existing workspace has same name, delete it
            if (workspaces.Length > 0 && workspaces[0].Name.ToString() == workspaceName)
            {
                WorkingFolder[] workingFolders = workspaces[0].Folders;
                foreach (WorkingFolder folder in workingFolders)
                {
                    if (localPath == folder.LocalItem)
                    {
                        workspaces[0].DeleteMapping(folder);
                        WriteToLogFile("After Deleting Mapping Folder...");
                    }
                }
                WriteToLogFile("Before Deleting WorkingFolder...");
                workspaces[0].Delete();
            }
            //createing new workspace
            WriteToLogFile("Before Creating WorkSpace...");
            // If AssignServer matched no team project, Server is still null here on first use and
            // this call throws. The new workspace is owned by the authenticated user of the
            // credential provider.
            Workspace = Server.CreateWorkspace(workspaceName, Server.AuthorizedUser);
            WriteToLogFile("After Creating WorkSpace...");
            Workspace.Map(serverPath, localPath);
            WriteToLogFile("CreateWorkSpace End...");

            return Workspace;
        }

        /// <summary>
        /// Connects separately, through the TfsFolderUri setting rather than the configuration
        /// server, and logs any failure before rethrowing it.
        /// </summary>
        public Workspace[] GetWorkspace(string workspaceName, string userName)
        {
            try
            {

               TfsTeamProjectCollection teamProjectCollection = TfsTeamProjectCollectionFactory.GetTeamProjectCollection(new Uri(folderUri));
               teamProjectCollection.Authenticate();

                VersionControlServer server = (VersionControlServer)teamProjectCollection.GetService(typeof(VersionControlServer));

                VersionControlServer vcs = teamProjectCollection.GetService<VersionControlServer>();

                //get list of workspaces
                return vcs.QueryWorkspaces(workspaceName, userName, Environment.MachineName);

            }
            catch (Exception ex)
            {
                WriteToLogFile("GetWorkspace-" + ex.Message);
                throw;

            }
        }

        private void AssignServer()
        {
            WriteToLogFile("AssignServer Start...");
            try
            {
                var configurationServer = TfsConfigurationServerFactory.GetConfigurationServer(new Uri(uri), new CustomCredentials());

                configurationServer.EnsureAuthenticated();

                CatalogNode catalogNode = configurationServer.CatalogNode;

                // Lists only the direct children of the root catalog node that are project
                // collections.
                ReadOnlyCollection<CatalogNode> tpcNodes = catalogNode.QueryChildren(new[] { CatalogResourceTypes.ProjectCollection }, false, CatalogQueryOptions.None);

                foreach (CatalogNode node in tpcNodes)
                {
                    // Retrieve guid and name properties
                    Guid tpcGuid = new Guid(node.Resource.Properties["InstanceId"]);

                    TfsTeamProjectCollection tfsTeamProjectCollection = configurationServer.GetTeamProjectCollection(tpcGuid);

                    ReadOnlyCollection<CatalogNode> teamProjectCatalogNodes = node.QueryChildren(new[] { CatalogResourceTypes.TeamProject }, false, CatalogQueryOptions.None);

                    foreach (CatalogNode teamProjectCatalogNode in teamProjectCatalogNodes)
                    {
                        // Uses an exact, case-sensitive name match; if several collections hold a
                        // project with this name, the last one visited sets Server.
                        if (teamProjectCatalogNode.Resource.DisplayName.Equals(teamProjectName))
                        {
                            Server = tfsTeamProjectCollection.GetService<VersionControlServer>();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLogFile("AssignServer-" + ex.Message);
                throw;
            }
        }

        public void WriteToLogFile(string Message)
        {
            // Logging failures are not caught, so a bad LogFile path makes the calling TFS
            // operation fail as well.
            if (!string.IsNullOrEmpty(writeDMSLog)  && writeDMSLog.ToLower() == "true")
            {
                // The file is opened and closed for each message, so entries are appended one at a
                // time.
                using (StreamWriter w = CreateFile())
                {
                    w.WriteLine(Environment.NewLine + Message);
                    w.Flush();
                    w.Close();
                }
            }

        }

        public StreamWriter CreateFile()
        {
            // Uses a day, month and four-digit year stamp, so a new log file is started each day.
            string strFileName = "WorkFlowLog" + DateTime.Now.ToString("ddMMyyyy");

            // LogFile must end in a path separator, because the name is appended straight onto it;
            // a doubled backslash is collapsed below, past the first character so a share prefix stays.
            string strPath = ConfigurationManager.AppSettings["LogFile"].ToString() + strFileName + ".txt";

            strPath = strPath.Substring(0, 1) + strPath.Substring(1).Replace(@"\\", @"\");      

            // A missing LogFile setting fails above; otherwise the writer is returned open, and
            // the caller must dispose it.
            if (!File.Exists(strPath))
            {
                return File.CreateText(strPath);
            }
            else
            {
                return File.AppendText(strPath);
            }



        }
    }
}

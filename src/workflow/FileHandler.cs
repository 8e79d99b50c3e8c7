/*
 * Moves documents into and out of TFS version control through a shared Tfs adaptor, whose
 * Workspace and Server must already be set by GetWorkSpace before any method here is called.
 * Upload moves a staged file onto its mapped workspace path, pends an add or an edit, and checks
 * in only that file. Delete first gets the latest version, then pends a recursive delete, checks
 * it in and removes the local copy. Read and Read_Display resolve a name under the configured root
 * folder of the first workspace mapping, and either return the latest content as text or download
 * it to that path. Upload and Delete log failures and return false, while the read methods let
 * exceptions propagate.
 */
using Microsoft.TeamFoundation.VersionControl.Client;
using System;
using System.Collections.Generic;
using System.IO;
using ERPApp.BE;
using ERPApp.BAL;
using System.Configuration;

namespace WorkFlow
{
    public class FileHandler
    {
        /// <summary>
        /// Shared connection state; every TFS call and log line goes through it.
        /// </summary>
        private Tfs adaptor;
        /// <summary>
        /// Recorded as the check-in author on every upload.
        /// </summary>
        private string author = ConfigurationManager.AppSettings["Author"];
        private string rootFolder = ConfigurationManager.AppSettings["RootFolder"];

        public FileHandler(Tfs adaptor)
        {
            this.adaptor = adaptor;
        }

        #region Upload versioning File

        /// <summary>
        /// filename is the mapped destination inside the workspace and localFolderPath is the
        /// staged source file; returns true only once a check-in has been issued.
        /// </summary>
        public bool Upload(string filename, string localFolderPath, string strComment)
        {
            bool blnStatus = false;
            try
            {
                string strLogMessage = string.Empty;
                adaptor.WriteToLogFile("FH Upload - Check File Exist in  TFS Starts..");
                // Chooses between add and edit by asking the server whether the server path mapped
                // from filename already exists as a file.
                if (!adaptor.Server.ServerItemExists(adaptor.Workspace.GetServerItemForLocalItem(filename), ItemType.File))
                {
                    strLogMessage = " New File Upload with name " + Path.GetFileName(filename);
                    // If the copy fails for a new file, nothing is pended and no exception is
                    // raised here.
                    if (CopyFileTempToDMS(localFolderPath, filename))
                    {
                        adaptor.Workspace.PendAdd(filename, true);
                    }
                    adaptor.WriteToLogFile("FH Upload - Create New File..");
                }
                else
                {
                    strLogMessage = " New Version Upload with name " + Path.GetFileName(filename);
                    // The edit is pended before overwriting so the file is checked out first; if
                    // the copy then fails, the edit is undone so no pending edit is left behind.
                    adaptor.Workspace.PendEdit(filename);
                    if (!CopyFileTempToDMS(localFolderPath, filename))
                    {
                        adaptor.Workspace.Undo(filename);
                        throw new IOException("Copy of " + localFolderPath + " to " + filename + " failed");
                    }
                    adaptor.WriteToLogFile("FH Upload - Update File..");
                }
                PendingChange[] pendingChanges = adaptor.Workspace.GetPendingChanges();
                if (pendingChanges.Length > 0)
                {
                    PendingChange[] pc = new PendingChange[1];
                    // Other pending changes in the workspace are left out of the check-in; only
                    // the change whose local path equals filename exactly (an ordinal,
                    // case-sensitive comparison) is kept, and the last such match wins.
                    foreach (PendingChange file in pendingChanges)
                    {
                        adaptor.WriteToLogFile("FH Upload -Check Pending Changes");
                        if (file.LocalItem == filename)
                        {
                            pc[0] = file;
                        }
                    }
                    adaptor.WriteToLogFile("FD Upload -After Pending Changes");
                    {
                        // The log text is appended to the caller's comment, e.g. "Approved"
                        // becomes "Approved New Version Upload with name a.pdf";
                        // OverrideGatedCheckIn bypasses any gated build on the path.
                        WorkspaceCheckInParameters parameters = new WorkspaceCheckInParameters(pc, strComment + strLogMessage) { Author = author, OverrideGatedCheckIn = true };
                        adaptor.Workspace.CheckIn(parameters);
                        adaptor.WriteToLogFile("FH Upload -After Check In File");
                        blnStatus = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by CheckIn, is turned into a false result.
                adaptor.WriteToLogFile("FH -" + ex.Message);
                blnStatus = false;
            }

            return blnStatus;
        }


        #endregion Upload versioning File

        #region Delete Versioning File

        /// <summary>
        /// Returns true even when nothing was pending, because the local delete and the status
        /// assignment still run.
        /// </summary>
        public bool Delete(string fileNameWithPath, string strComment)
        {
            bool blnStatus = false;
            try
            {
                //Local path
                ItemSpec itemSpecs = new ItemSpec(fileNameWithPath, RecursionType.Full);

                //Fetch latest
                ItemSpec[] items = { itemSpecs };

                // Overwrite together with GetAll forces the local copy to match the server before
                // the delete is pended.
                GetRequest request = new GetRequest(itemSpecs, VersionSpec.Latest);
                adaptor.Workspace.Get(request, GetOptions.Overwrite | GetOptions.GetAll);
                adaptor.WriteToLogFile("FH Delete - Before Deleting From TFS");
                //delete file from workspace
                adaptor.Workspace.PendDelete(fileNameWithPath, RecursionType.Full);
                adaptor.WriteToLogFile("FH Delete - After Deleting From TFS"); ;
                // Apply  delete            
                PendingChange[] pendingChanges = adaptor.Workspace.GetPendingChanges(items);
                adaptor.WriteToLogFile("FH Delete - Get Pending Changes After");
                if (pendingChanges.Length > 0)
                {
                    // Only the changes under this item spec are checked in, and the comment is
                    // passed through unchanged.
                    adaptor.Workspace.CheckIn(pendingChanges, strComment);
                    adaptor.WriteToLogFile("FH Delete - After Check In"); ;
                }
                File.Delete(fileNameWithPath);
                adaptor.WriteToLogFile("FH Delete - After Deleting file from Local Folder");
                blnStatus = true;
            }
            catch (Exception ex)
            {
                blnStatus = false;
                adaptor.WriteToLogFile("FH Delete -" + ex.Message);
            }
            return blnStatus;
        }

        #endregion Delete Versioning File

        #region Download Versioned File

        /// <summary>
        /// Needs at least one working folder mapping; e.g. mapping C:\DMS, root Docs and name a.txt
        /// give C:\DMS\Docs\a.txt.
        /// </summary>
        public string Read(string filename)
        {
            string localPath = Path.Combine(adaptor.Workspace.Folders[0].LocalItem, rootFolder) + "\\" + filename;
            Item item = adaptor.Server.GetItem(localPath, VersionSpec.Latest);

            return GetFileString(item);
        }

        #endregion Download Versioned File

        #region Display values from TFS

        /// <summary>
        /// Downloads the latest server version over the local file at the resolved path and returns
        /// that path rather than the content.
        /// </summary>
        public string Read_Display(string filename)
        {
            string localPath = Path.Combine(adaptor.Workspace.Folders[0].LocalItem, rootFolder) + "\\" + filename;
            Item item = adaptor.Server.GetItem(localPath, VersionSpec.Latest);
            item.DownloadFile(localPath);
            return localPath;
        }

        #endregion Display values from TFS

        #region Private Methods

        /// <summary>
        /// The download is buffered in memory and then decoded by StreamReader, which uses UTF-8
        /// unless a byte order mark says otherwise.
        /// </summary>
        private string GetFileString(Item item)
        {
            string fileData = string.Empty;
            using (Stream s = item.DownloadFile())
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    using (StreamReader reader = new StreamReader(new MemoryStream(ms.ToArray())))
                    {
                        fileData = reader.ReadToEnd();
                    }
                }
            }
            return fileData;
        }

        /// <summary>
        /// Acts as a move: it copies with overwrite, then deletes the source. It returns false for
        /// an empty argument or any IO error, including a failed delete after the destination was
        /// already overwritten.
        /// </summary>
        private bool CopyFileTempToDMS(string localFolderPath, string dmsFolderPath)
        {
            bool blnStatus = false;
            try
            {
                if (!string.IsNullOrEmpty(localFolderPath) && !string.IsNullOrEmpty(dmsFolderPath))
                {
                    File.Copy(localFolderPath, dmsFolderPath, true);
                    File.Delete(localFolderPath);
                    blnStatus = true;
                }
            }
            catch (Exception)
            {
                blnStatus = false;
            }
            return blnStatus;
        }

        #endregion Private Methods
    }
}

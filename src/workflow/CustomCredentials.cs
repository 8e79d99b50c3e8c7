/*
 * Supplies the TFS client with one fixed network credential, built from the Author and
 * AuthorPassword app settings when the provider is constructed; Tfs.AssignServer hands an instance
 * to the configuration server factory.
 */
using System;
using Microsoft.TeamFoundation.VersionControl.Client;


using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.Framework.Client;
using System.Configuration;
using System.Net;

namespace WorkFlow
{
    public class CustomCredentials : ICredentialsProvider
    {
        string tfsAuthor = ConfigurationManager.AppSettings["Author"];
        string tfsAuthorPassword = ConfigurationManager.AppSettings["AuthorPassword"];

        /// <summary>
        /// The failed credentials are ignored, so each retry receives the same name and password
        /// again.
        /// </summary>
        ICredentials ICredentialsProvider.GetCredentials(Uri uri, ICredentials failedCredentials)
        {
            return new NetworkCredential(tfsAuthor, tfsAuthorPassword);
        }

        void ICredentialsProvider.NotifyCredentialsAuthenticated(Uri uri)
        {

        }
    }
}

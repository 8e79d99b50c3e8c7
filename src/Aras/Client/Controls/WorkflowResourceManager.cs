/*
 * Looks up localized strings by key in the WFStrings resources embedded in this assembly, through
 * one shared ResourceManager for the current UI culture.
 */
using System.Text;
using System.Resources;
using System.Reflection;

namespace Aras.Client.Controls
{
    static class WorkflowResourceManager
    {
        private static ResourceManager _resourceManager = new ResourceManager("Aras.Client.Controls.WFStrings", typeof(WorkflowResourceManager).Assembly);

        public static string GetString(string str)
        {
            return _resourceManager.GetString(str);
        }
    }
}

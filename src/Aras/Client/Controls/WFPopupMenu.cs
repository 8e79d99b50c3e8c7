/*
 * Context menu for the Workflow control. Its entries call back into the workflow to clear the
 * selection, add or delete a step, switch to link mode, or delete a link. Item labels are looked
 * up in WorkflowResourceManager by key. Each delete entry acts only when the highlighted item has
 * the matching type and does nothing otherwise.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
    public class WFPopupMenu : ContextMenuStrip
    {
        internal Workflow workflow;

        /// <summary>
        /// ADD_ACTIVITY, DEL_ACTIVITY, ADD_LINK, DEL_LINK and PROPERTY double as resource keys for
        /// the item labels.
        /// </summary>
        internal const string ADD_ACTIVITY = "AddActivity";
        internal const string DEL_ACTIVITY = "DelActivity";
        internal const string ADD_LINK = "AddLink";
        internal const string DEL_LINK = "DelLink";
        internal const string ACTIVITY_MODE = "ActivityMode";
        internal const string LINK_MODE = "LinkMode";
        internal const string NEUTRAL_MODE = "NeutralMode";
        internal const string PROPERTY = "Property";

        public WFPopupMenu(Workflow workflow)
        {
            this.workflow = workflow;

            Items.Add(WorkflowResourceManager.GetString("DeselectItem"), null, new EventHandler(this.Deselect_Click));
            Items.Add(WorkflowResourceManager.GetString(ADD_ACTIVITY), null, new EventHandler(this.addAct_Click));
            Items.Add(WorkflowResourceManager.GetString(DEL_ACTIVITY), null, new EventHandler(this.delAct_Click));
            Items.Add(new ToolStripSeparator());
            Items.Add(WorkflowResourceManager.GetString(ADD_LINK), null, new EventHandler(this.addLink_Click));
            Items.Add(WorkflowResourceManager.GetString(DEL_LINK), null, new EventHandler(this.delLink_Click));
            Items.Add(WorkflowResourceManager.GetString(PROPERTY), null, new EventHandler(this.Property_Click));
        }

        private void Deselect_Click(Object sender, EventArgs e)
        {
            workflow.dehighlightItem();
        }

        private void addAct_Click(Object sender, EventArgs e)
        {
            // The new step gets the default name "activityName", and its top-left corner is placed
            // at the point the workflow reports for the popup.
            Point p = workflow.GetPopupLocation();
            workflow.AddItem(new Activity(workflow, "activityName", p.X, p.Y));
        }

        private void delAct_Click(Object sender, EventArgs e)
        {
            WFItem highlighted = workflow.getHighlightedItem();
            if (highlighted is Activity)
            {
                workflow.DeleteItem(highlighted);
            }
        }

        private void addLink_Click(Object sender, EventArgs e)
        {
            // No link is created here. The workflow only switches to link mode, and the link is
            // made by later interaction with the control.
            workflow.SetWorkbenchMode(Workflow.LINK_MODE);
        }

        private void delLink_Click(Object sender, EventArgs e)
        {
            WFItem highlighted = workflow.getHighlightedItem();
            if (highlighted is Link)
            {
                workflow.DeleteItem(highlighted);
            }
        }

        private void Property_Click(Object sender, EventArgs e)
        {
        }
    }
}

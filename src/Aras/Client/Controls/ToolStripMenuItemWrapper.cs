/*
 * A menu item that COM callers can also use as a submenu. It adds, counts, looks up and clears
 * entries in its own drop-down, in the same way ContextMenuWrapper does for a whole menu. Children
 * created by Add inherit this item's onClickHandler, so the handler given to a top-level item
 * reaches every item built beneath it. Images load through ToolStripImageLoader on the drop-down,
 * and failures are reported through UnhandledErrorHandler and then rethrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using Aras.Client.Controls.ImageLoader;
using Aras.Diagnostics;

namespace Aras.Client.Controls
{
	[Guid("2CC643C3-F199-4c86-861F-977F71BA5738")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class ToolStripMenuItemWrapper: ToolStripMenuItem, IContextMenuBaseWrapperComIncoming
	{
		/// <summary>
		/// Set only when Add receives a check state; the toggle handler flips Checked only for
		/// items where this flag is true.
		/// </summary>
		internal bool isCheckable;
		private EventHandler onClickHandler;

		public ToolStripMenuItemWrapper(string text, Image image, EventHandler onClickHandler):
            base(text, image, onClickHandler)
		{
			this.onClickHandler = onClickHandler;
			// The image is drawn at its own size rather than being scaled to the item's image
			// area.
			this.ImageScaling = ToolStripItemImageScaling.None;
		}

		public ToolStripMenuItemWrapper Add(string cmdId, string label, 
            [Optional] object image,
			[Optional] object isEnabled, 
            [Optional] object isChecked)
		{
            try
            {
                if (String.IsNullOrEmpty(label))
                    label = cmdId;

                // "-" adds a separator to the drop-down and returns null; an empty label falls
                // back to cmdId, just above.
                if (cmdId == "-")
                    return AddSeparator();

                ToolStripMenuItemWrapper newMenuItm = null;
                ToolStripMenuItemWrapper newMenuItmReturn = null;
                // Once the item is added, the local is cleared so finally does not dispose an item
                // the drop-down now owns; on an earlier throw, the unfinished item is disposed.
                try
                {
                    newMenuItm = new ToolStripMenuItemWrapper(label, null, onClickHandler);
                    newMenuItm.Name = cmdId;

                    // Unlike ContextMenuWrapper.Add, optional arguments are checked by type. A
                    // non-string or empty image and a non-bool isEnabled or isChecked, including
                    // Missing, are ignored.
                    string imageURL = image as String;
                    if (!string.IsNullOrEmpty(imageURL))
                    {
                        ToolStripImageLoader imageLoader = 
                            new ToolStripImageLoader(imageURL, newMenuItm, this.DropDown);
                        imageLoader.LoadImages();
                    }

                    if (isEnabled is Boolean)
                        newMenuItm.Enabled = (bool)isEnabled;

                    if (isChecked is Boolean)
                    {
                        newMenuItm.isCheckable = true;
                        newMenuItm.Checked = (bool)isChecked;
                        newMenuItm.Click += new EventHandler(newMenuItm_Click);
                    }

                    this.DropDownItems.Add(newMenuItm);

                    newMenuItmReturn = newMenuItm;
                    newMenuItm = null;
                }
                finally
                {
                    if (newMenuItm != null)
                        newMenuItm.Dispose();
                }

                return newMenuItmReturn;
            }
            catch (Exception e)
            {
                UnhandledErrorHandler.HandleException(e);
                throw;
            }
		}

        /// <summary>
        /// Changes the currently checked state of a context menu item
        /// </summary>
        private void newMenuItm_Click(object sender, EventArgs e)
        {
            // Runs after the inherited onClickHandler, which was attached first, so that handler
            // sees the state from before the flip.
            ToolStripMenuItemWrapper menuItm = (ToolStripMenuItemWrapper)sender;
            if (menuItm.isCheckable)
                menuItm.Checked = !menuItm.Checked;
        }

		public ToolStripMenuItemWrapper AddSeparator()
		{
            try
            {
                this.DropDownItems.Add(new ToolStripSeparator());
                // Returns null, so a separator is never handed back as a wrapper.
                return null;
            }
            catch (Exception e)
            {
                UnhandledErrorHandler.HandleException(e);
                throw;
            }
        }

		public void RemoveAll()
		{
            try
            {
                this.DropDownItems.Clear();
            }
            catch (Exception e)
            {
                UnhandledErrorHandler.HandleException(e);
                throw;
            }
        }

		public int GetItemCount()
		{
            try
            {
                return this.DropDownItems.Count;
            }
            catch (Exception e)
            {
                UnhandledErrorHandler.HandleException(e);
                throw;
            }
		}

		public ToolStripMenuItemWrapper GetItemById(string key)
		{
            try
            {
                // Returns null when no drop-down item has that name.
                return (ToolStripMenuItemWrapper)this.DropDownItems[key];
            }
            catch (Exception e)
            {
                UnhandledErrorHandler.HandleException(e);
                throw;
            }
		}

		/// <summary>
		/// Reports the current check state, including the flips made by the toggle handler.
		/// </summary>
		public bool GetCheck()
		{
			return this.Checked;
		}
	}
}

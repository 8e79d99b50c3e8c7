/*
 * Wraps a WinForms ContextMenuStrip so COM callers can fill, count, look up, clear and show it
 * through IContextMenuWrapperComIncoming. Every item built by Add gets the onClickHandler given to
 * the constructor, so one handler serves the whole menu. Checkable items also get a handler that
 * flips their check mark, and item images are fetched through ContextMenuWrapperImageLoader tied
 * to the same strip. Each public method reports a failure through UnhandledErrorHandler and then
 * rethrows it, so the COM caller still receives the error.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using Aras.Client.Controls.ImageLoader;
using Aras.Diagnostics;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("F462B674-91D6-4ac9-9756-AD63C3546310")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ContextMenuWrapper : IContextMenuWrapperComIncoming
	{
		private ContextMenuStrip menu;
        private EventHandler onClickHandler;

		/// <summary>
		/// menu may be null here, because the Menu setter can supply it later; the Disposed hook is
		/// attached only when a strip is actually present.
		/// </summary>
		internal ContextMenuWrapper(ContextMenuStrip menu, 
            EventHandler onClickHandler)
		{
			this.menu = menu;
            this.onClickHandler = onClickHandler;
            if (this.menu != null)
            {
                this.menu.Disposed += new EventHandler(menu_Disposed);
            }
		}

        private void menu_Disposed(object sender, EventArgs e)
        {
            if (!menu.IsDisposed)
                ImageLoaderManager.Break(menu);
        }

		internal ContextMenuStrip Menu
		{
		    get 
            {
                return menu;
            }
			set 
            {
			    // The strip can be set only once. A non-null value is accepted only while no strip
			    // is held, so null and any later assignment are ignored, and the Disposed hook is
			    // never attached twice.
			    if (menu == null && value != null)
                {
                    menu = value;
                    menu.Disposed += new EventHandler(menu_Disposed);
                }
            }
		}

		public void RemoveAll()
		{
            try
            {
                menu.Items.Clear();
            }
            catch (Exception e)
            {
                UnhandledErrorHandler.HandleException(e);
                throw;
            }
        }

		public ToolStripMenuItemWrapper Add(string cmdId, string label,  
            [Optional] object image,
			[Optional] object isEnabled, 
            [Optional] object isChecked)
		{
            try
            {
                // An empty or null label falls back to the command id; for example, Add("save",
                // "") shows the text "save".
                if (String.IsNullOrEmpty(label))
                    label = cmdId;

                // The command id "-" adds a separator instead of an item and returns null, so no
                // wrapper comes back for it.
                if (cmdId == "-")
                    return AddSeparator();

                ToolStripMenuItemWrapper newMenuItm = null;
                ToolStripMenuItemWrapper newMenuItmReturn = null;
                // Ownership pattern: once the item is in menu.Items, the local is cleared so
                // finally leaves it alone. If anything throws before that point, finally disposes
                // the half-built item instead of leaking it.
                try
                {
                    newMenuItm = new ToolStripMenuItemWrapper(
                        label, null, onClickHandler);
                    newMenuItm.Name = cmdId;

                    // Missing marks an optional COM argument that the caller left out. A supplied
                    // image is cast to a string URL and loaded onto this item through the strip.
                    if (image != null && !(image is Missing))
                    {
                        ContextMenuWrapperImageLoader imageLoader =
                            new ContextMenuWrapperImageLoader(
                                (String)image, newMenuItm, menu);
                        imageLoader.LoadImages();
                    }

                    // Enabled keeps its default unless a value is passed. Passing a check state
                    // makes the item checkable and wires the toggle handler.
                    if (!(isEnabled is Missing))
                        newMenuItm.Enabled = (bool)isEnabled;

                    if (!(isChecked is Missing))
                    {
                        newMenuItm.isCheckable = true;
                        newMenuItm.Checked = (bool)isChecked;
                        newMenuItm.Click += new EventHandler(newMenuItm_Click);
                    }

                    menu.Items.Add(newMenuItm);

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
            // The toggle handler is attached after the onClickHandler passed to the constructor,
            // so the shared handler runs first and reads the check state from before the flip.
            ToolStripMenuItemWrapper menuItm = (ToolStripMenuItemWrapper)sender;
            if (menuItm.isCheckable)
                menuItm.Checked = !menuItm.Checked;
        }

		public ToolStripMenuItemWrapper AddSeparator()
		{
            try
            {
                menu.Items.Add(new ToolStripSeparator());
                return null;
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
                return menu.Items.Count;
            }
            catch (Exception e)
            {
                UnhandledErrorHandler.HandleException(e);
                throw;
            }
		}

		public void Show([Optional] object x, [Optional] object y)
		{
            try
            {
                // Each coordinate falls back to the current mouse position when it is omitted or
                // does not parse. For example, x "120" gives 120, x "abc" gives the mouse X, and a
                // null x also falls back because the inner catch traps the ToString failure.
                if (x is Missing)
                    x = Control.MousePosition.X;
                else
                {
                    try
                    {
                        x = int.Parse(x.ToString(), CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        x = Control.MousePosition.X;
                    }
                }
                if (y is Missing)
                    y = Control.MousePosition.Y;
                else
                {
                    try
                    {
                        y = int.Parse(y.ToString(), CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        y = Control.MousePosition.Y;
                    }
                }
                menu.Show((int)x, (int)y);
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
                // A key that matches no item name gives null, because the collection's string
                // indexer returns null when nothing matches.
                return (ToolStripMenuItemWrapper) menu.Items[key];
            }
            catch (Exception e)
            {
                UnhandledErrorHandler.HandleException(e);
                throw;
            }
		}
	}
}

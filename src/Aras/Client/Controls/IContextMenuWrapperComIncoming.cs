/*
 * IDispatch surface that ContextMenuWrapper implements for a whole context menu. It declares the
 * same five item calls as the submenu interface rather than inheriting them, and adds Show to pop
 * the menu up.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("3519B20C-C9D7-478f-B709-FB031156F74A")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IContextMenuWrapperComIncoming
	{
		new ToolStripMenuItemWrapper Add(string cmdId, string label,
            [Optional] object image,
            [Optional] object isEnabled, 
            [Optional] object isChecked);
		new ToolStripMenuItemWrapper AddSeparator();
		new void RemoveAll();
		new int GetItemCount();
		new ToolStripMenuItemWrapper GetItemById(string key);
		void Show([Optional] object x, [Optional] object y);
	}
}

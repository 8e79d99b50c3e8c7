/*
 * IDispatch surface of a menu item that holds a submenu. ToolStripMenuItemWrapper implements it
 * over its drop-down, with the same add, separator, clear, count and lookup calls as the context
 * menu.
 */
using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("8CC46EF5-E036-4a77-9CDF-343B9B37FD21")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IContextMenuBaseWrapperComIncoming
	{
        new ToolStripMenuItemWrapper Add(string cmdId, string label,
            [Optional] object image,
            [Optional] object isEnabled, 
            [Optional] object isChecked);
        new ToolStripMenuItemWrapper AddSeparator();
        new void RemoveAll();
        new int GetItemCount();
        ToolStripMenuItemWrapper GetItemById(string key);
    }
}

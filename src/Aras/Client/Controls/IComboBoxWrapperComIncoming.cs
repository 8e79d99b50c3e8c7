/*
 * IDispatch view of a combo box for COM callers: get or set the selected index, read the selected
 * item, or clear it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("53BD815C-EC58-4a26-B37D-B0D736D09181")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IComboBoxWrapperComIncoming
	{
		int SelectedIndex
		{
			get;
			set;
		}

		string GetSelectedItem();
		void RemoveAll();
	}
}	

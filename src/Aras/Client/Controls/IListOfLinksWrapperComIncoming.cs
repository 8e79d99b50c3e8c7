/*
 * Positional list of links for COM callers: Size gives the count, ElementAt reads an entry and
 * RemoveElementAt deletes one.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[Guid("44AEDA77-512A-4562-9A7F-9F27B4E4EE43")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IListOfLinksWrapperComIncoming
	{
		int Size();
		ILinkComIncoming ElementAt(int index);
		void RemoveElementAt(int index);
	}
}

/*
 * Exposes a list of Link objects to COM callers, with size, bounds-checked access and removal.
 * Exceptions are reported to UnhandledErrorHandler and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using Aras.Diagnostics;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("F772898F-9CEC-4a09-A46B-DECC64140B85")]
	public class ListOfLinksWrapper : IListOfLinksWrapperComIncoming
	{
		private List<Link> list;

		/// <summary>
		/// Keeps the given list itself, so removals here also change the caller's list.
		/// </summary>
		internal ListOfLinksWrapper(List<Link> list)
		{
			this.list = list;
		}

		/// <summary>
		/// Copies the ArrayList into a new list. An element that is not a Link fails the foreach
		/// cast.
		/// </summary>
		public ListOfLinksWrapper(ArrayList AL)
		{
			list = new List<Link>(AL.Count);
			foreach (Link link in AL)
				list.Add(link);
		}

		#region IListOfLinkWrapper Members

		public int Size()
		{
			try
			{
				return list.Count;
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Returns null instead of throwing when the index is out of range.
		/// </summary>
		public ILinkComIncoming ElementAt(int index)
		{
			try
			{
				if ((index < 0) || (list.Count <= index))
					return null;

				return list[index];
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// An out-of-range index is ignored silently.
		/// </summary>
		public void RemoveElementAt(int index)
		{
			try
			{
				if ((index >= 0) && (list.Count > index))
					list.RemoveAt(index);
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		#endregion
	}
}

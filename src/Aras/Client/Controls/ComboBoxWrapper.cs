/*
 * Exposes a Windows Forms ComboBox to COM callers through IComboBoxWrapperComIncoming. Each member
 * passes the call straight to the wrapped control. Any exception is first reported to
 * UnhandledErrorHandler and then rethrown, so the caller still gets it.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Aras.Diagnostics;

namespace Aras.Client.Controls
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("06921102-339E-41d6-9FCE-2779A19C335B")]
	public class ComboBoxWrapper : IComboBoxWrapperComIncoming
	{
		private ComboBox comboBox;

		internal ComboBoxWrapper(ComboBox comboBox)
		{
			this.comboBox = comboBox;
		}

		#region IComboBoxWrapper Members

		public int SelectedIndex
		{
			get
			{
				try
				{
					return comboBox.SelectedIndex;
				}
				catch (Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}

			// The ComboBox accepts -1, which clears the selection, and rejects any other value
			// outside the item range with an exception.
			set
			{
				try
				{
					comboBox.SelectedIndex = value;
				}
				catch (Exception ex)
				{
					UnhandledErrorHandler.HandleException(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Returns the selected item's ToString text. With nothing selected, SelectedItem is null
		/// and the call throws.
		/// </summary>
		public string GetSelectedItem()
		{
			try
			{
				return comboBox.SelectedItem.ToString();
			}
			catch (Exception ex)
			{
				UnhandledErrorHandler.HandleException(ex);
				throw;
			}
		}

		public void RemoveAll()
		{
			try
			{
				comboBox.Items.Clear();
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

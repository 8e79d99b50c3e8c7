/*
 * A plain record of an identifier, a name and a description.
 */
using System;

namespace Kingdee.ERP.HRMS.Form
{
	public class FormItemRelation
	{
		public Guid Id;
		public string Name;
		public string Description;

		public FormItemRelation()
		{
		}
	}
}

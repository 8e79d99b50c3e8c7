using System;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace Kingdee.ERP.HRMS.Common
{
	/// <summary>
	/// Texts of the HRMS library by resource id (HRResource.resx), in the culture of the current
	/// thread.
	/// </summary>
	public static class HRResource
	{
		private static readonly ResourceManager s_resources =
			new ResourceManager("Kingdee.ERP.HRMS.Common.HRResource", typeof(HRResource).Assembly);

		public static string GetResource(string id, Type owner)
		{
			return s_resources.GetString(id, GetCultureInfo());
		}

		public static CultureInfo GetCultureInfo()
		{
			return Thread.CurrentThread.CurrentUICulture;
		}
	}
}

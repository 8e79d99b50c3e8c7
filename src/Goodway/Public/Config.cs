using System.Collections.Specialized;
using System.Configuration;

namespace Goodway.Public
{
	/// <summary>
	/// Settings of the site: Get("System", "AdminCntString") reads key AdminCntString of the
	/// &lt;System&gt; section (a NameValueSectionHandler section) of web.config / app.config.
	/// </summary>
	public class Config
	{
		public static string Get(string section, string key)
		{
			NameValueCollection values = ConfigurationManager.GetSection(section) as NameValueCollection;
			return values == null ? null : values[key];
		}
	}
}

using System;
using System.Collections;
using workflow;

namespace Hooks
{
	/// <summary>
	/// Step plug-in (act="Hooks,Hooks.Archive"): run after a step's actions all agreed. It marks the
	/// caller's data as archived and counts its runs there.
	/// </summary>
	public class Archive : IRunable
	{
		public void run(IDictionary datas)
		{
			datas["archived"] = (datas.Contains("archived") ? (int)datas["archived"] : 0) + 1;
			Console.WriteLine("Hooks.Archive: bag {0} archived", datas["bag"]);
		}
	}
}

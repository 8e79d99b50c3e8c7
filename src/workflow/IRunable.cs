using System.Collections;

namespace workflow
{
	/// <summary>
	/// 通用的可以执行方法的接口
	/// </summary>
	public interface IRunable
	{
		/// <summary>
		/// Called by Workflow.next after an agreed step's state change is written, with the
		/// caller's datas passed through.
		/// </summary>
		void run(IDictionary datas);
	}
}

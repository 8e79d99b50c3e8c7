/*
 * Builds an HTML table string from three callbacks. Init stores the head, body and foot delegates,
 * and ToString calls whichever are set, in that order, between the TABLE tags. Without Init,
 * ToString gives an empty table.
 */
using System.Text;

namespace Goodway.Function
{
	/// <summary>表头、表体、表尾的 HTML 片段</summary>
	public delegate string HeadDelegate();
	public delegate string BodyDelegate();
	public delegate string FootDelegate();
	/// <summary>单元格的 HTML：值、横坐标、最大横坐标</summary>
	public delegate string cellHtmlDelegate(string value, int x, int maxX);

	/// <summary>
	/// 简易 HTML 表格：由表头、表体、表尾三个委托拼出一个 TABLE。
	/// </summary>
	public class EasyTable
	{
		private HeadDelegate head;
		private BodyDelegate body;
		private FootDelegate foot;

		public void Init(HeadDelegate head, BodyDelegate body, FootDelegate foot)
		{
			this.head = head;
			this.body = body;
			this.foot = foot;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("<TABLE border=\"0\" cellpadding=\"0\" cellspacing=\"0\">");
			if (head != null) sb.Append(head());
			if (body != null) sb.Append(body());
			if (foot != null) sb.Append(foot());
			sb.Append("</TABLE>");
			return sb.ToString();
		}
	}
}

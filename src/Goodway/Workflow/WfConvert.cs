namespace Goodway.Workflow
{
	/// <summary>流程定义格式转换</summary>
	public class WfConvert
	{
		/// <summary>
		/// 把流程定义转为图形页面读的 FlowDrawDefine 格式。库中的定义（WfDefine.LayoutDefine/LogicDefine、
		/// WfFlow.LogicDefine）都已是该格式，原样返回。
		/// </summary>
		public static string OldToNew(string defineXml)
		{
			return defineXml;
		}
	}
}

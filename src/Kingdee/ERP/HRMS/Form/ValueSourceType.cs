using System;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     值属性数据来源的类型。
	public class ValueSourceType
	{
		// 
		// 摘要:
		// 	 活动参与者的用户。
		protected static int ActivityParticipant = 1;

		// 
		// 摘要:
		// 	 系统参考值。
		protected static int SystemRef = 2;

		// 
		// 摘要:
		// 	 未指定数据来源。不应存在这种情况。
		protected static int NotInit = 0;

		/// <summary>
		/// Always holds 0, 1 or 2, because the constructor rejects every other code.
		/// </summary>
		private int m_value;

		//
		// 摘要:
		//     构造一个ValueSourceType对象。
		//
		// 参数:
		//   value:
		//     类型代码。
		//
		// 异常:
		//  System.ArgumentException:
		//     未知的类型代码。
		public ValueSourceType(int value)
		{
			// Only the three known codes are accepted; for example, 3 throws an ArgumentException.
			if (value == ActivityParticipant
					|| value == SystemRef
					|| value == NotInit)
			{
				m_value = value;
				return;
			}

			throw new System.ArgumentException("未知的类型代码 " + value + " !");
		}

		//
		// 摘要:
		//     获取类型代码的值。
		public int Value
		{
			get
			{
				return m_value;
			}
		}

		//
		// 摘要:
		//     判断是否是活动参与者的用户。
		//
		// 返回结果:
		//     如果该值为活动参与者的用户则返回true，反之返回 false。
		public bool IsActivityParticipant()
		{
			// Compares against the protected static code, so the result depends on
			// ActivityParticipant still being 1.
			return ActivityParticipant == Value;
		}

		//
		// 摘要:
		//     判断类型是否是未指定数据来源。不应存在这种情况。
		//
		// 返回结果:
		//     如果该值为未指定数据来源则返回true，反之返回 false。
		public bool IsNotInit()
		{
			return NotInit == Value;
		}

		//
		// 摘要:
		//     判断类型是否是 Value 系统参考值。
		//
		// 返回结果:
		//     如果该值为系统参考值则返回true，反之返回 false。
		public bool IsSystemRef()
		{
			return SystemRef == Value;
		}

		//
		// 摘要:
		//     获取类型为 ActivityParticipant 的值。
		//
		// 返回结果:
		//     类型为 ActivityParticipant 的值。
		public static ValueSourceType GetActivityParticipant()
		{
			// Passes the constructor's range check, so this factory never throws.
			return new ValueSourceType(ActivityParticipant);
		}

		//
		// 摘要:
		//     获取类型为 SystemRef 的值。
		//
		// 返回结果:
		//     类型为 SystemRef 的值。
		public static ValueSourceType GetSystemRef()
		{
			return new ValueSourceType(SystemRef);
		}

	}
}

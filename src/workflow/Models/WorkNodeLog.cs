/*
 * Defines the workflow exception types and a persisted log record for one node of a work item. The
 * record links to its Work and Node and to the Person who acted. Four separate join tables track
 * who has signed, not signed, read and not read it. A finished flag and a nullable finish time
 * complete the record. Nothing in this code keeps the four lists or the two completion fields
 * consistent with each other.
 */
using System;
using Castle.ActiveRecord;
using NHibernate.Criterion;
using System.Collections;
using System.Collections.Generic;

#region WorkNodeLog模型
namespace workflow.Models
{
	
	#region 工作流异常
	/// <summary>
	/// 工作流异常
	/// </summary>
	public class WorkFlowException : System.Exception
	{
		/// <summary>
		/// Passes the message straight to System.Exception, so catch blocks can handle every
		/// workflow error through this one base type.
		/// </summary>
		public WorkFlowException(string message) : base(message)
		{ 
		}
	}
	#endregion


	#region 工作流名称已存在
	/// <summary>
	/// 工作流名称已存在
	/// </summary>
	public class WorkFlowNameExistsException : WorkFlowException
	{
		/// <summary>
		/// Puts the name in square brackets inside a fixed message, so a name of "A" gives a
		/// message containing "[A]".
		/// </summary>
		public WorkFlowNameExistsException(string name)
			: base(String.Format("名称[{0}]已经存在！",name))
		{ }
	}
	#endregion



	#region 工作流节点日志
	/// <summary>
	/// 工作流节点日志
	/// </summary>
	[ActiveRecord("WorkNodeLog")]
	public class WorkNodeLog : ActiveRecordBase<WorkNodeLog>
	{



		#region ID
		/// <summary>
		/// Stays 0 until the record is loaded or given a key, and is mapped to the Id column.
		/// </summary>
		private int _id = 0;
		/// <summary>
		/// ID
		/// </summary>
		[PrimaryKey("Id")]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}
		#endregion

		#region 工作
		/// <summary>
		/// Maps to a WorkId foreign key, and stays null until it is set or loaded.
		/// </summary>
		private Work _work = null;
		/// <summary>
		/// 工作
		/// </summary>
		[BelongsTo("WorkId")]
		public Work Work
		{
			get { return _work; }
			set { _work = value; }
		}
		#endregion

		#region 节点
		private Node _node = null;
		/// <summary>
		/// 节点
		/// </summary>
		[BelongsTo("NodeId")]
		public Node Node
		{
			get { return _node; }
			set { _node = value; }
		}
		#endregion

		#region 节点会签人列表
		/// <summary>
		/// Starts as an empty List&lt;Person&gt;, so a new record has a non-null list, but the
		/// setter accepts any IList, including null. Rows live in WorkNodeLog_SignedActors, keyed
		/// by NodeLogId and ActorId, and load in batches of up to 20.
		/// </summary>
		private IList _signedActors = new List<Person>();
		/// <summary>
		/// 节点会签人列表
		/// </summary>
		[HasAndBelongsToMany(typeof(Person), Table = "WorkNodeLog_SignedActors", ColumnKey = "NodeLogId", ColumnRef = "ActorId", BatchSize = 20)]
		public IList SignedActors
		{
			get { return _signedActors; }
			set { _signedActors = value; }
		}
		#endregion

		#region 节点未会签人列表
		/// <summary>
		/// Stored in its own join table with the same key columns, so one Person can appear in this
		/// list and in SignedActors.
		/// </summary>
		private IList _unsignedActors = new List<Person>();
		/// <summary>
		/// 节点未会签人列表
		/// </summary>
		[HasAndBelongsToMany(typeof(Person), Table = "WorkNodeLog_UnsignedActors", ColumnKey = "NodeLogId", ColumnRef = "ActorId", BatchSize = 20)]
		public IList UnsignedActors
		{
			get { return _unsignedActors; }
			set { _unsignedActors = value; }
		}
		#endregion

		#region 节点阅读人列表
		private IList _readActors = new List<Person>();
		/// <summary>
		/// 节点阅读人列表
		/// </summary>
		[HasAndBelongsToMany(typeof(Person), Table = "WorkNodeLog_ReadActors", ColumnKey = "NodeLogId", ColumnRef = "ActorId", BatchSize = 20)]
		public IList ReadActors
		{
			get { return _readActors; }
			set { _readActors = value; }
		}
		#endregion

		#region 节点未阅读人列表
		private IList _unreadActors = new List<Person>();
		/// <summary>
		/// 节点未阅读人列表
		/// </summary>
		[HasAndBelongsToMany(typeof(Person), Table = "WorkNodeLog_UnreadActors", ColumnKey = "NodeLogId", ColumnRef = "ActorId", BatchSize = 20)]
		public IList UnreadActors
		{
			get { return _unreadActors; }
			set { _unreadActors = value; }
		}
		#endregion


		#region 实际操作用户
		private Person _realActor = null;
		/// <summary>
		/// 实际操作用户
		/// </summary>
		[BelongsTo("RealActorId")]
		public Person RealActor
		{
			get { return _realActor; }
			set { _realActor = value; }
		}
		#endregion

		#region 是否已经结束
		/// <summary>
		/// Stored apart from FinishTime, so setting this flag leaves FinishTime unchanged.
		/// </summary>
		private bool _finished = false;
		/// <summary>
		/// 是否已经结束
		/// </summary>
		[Property("Finished")]
		public bool Finished
		{
			get { return _finished; }
			set { _finished = value; }
		}
		#endregion

		#region 结束时间
		/// <summary>
		/// Nullable, so null means no finish time has been recorded.
		/// </summary>
		private DateTime? _finishTime = null;
		/// <summary>
		/// 结束时间
		/// </summary>
		[Property("FinishTime")]
		public DateTime? FinishTime
		{
			get { return _finishTime; }
			set { _finishTime = value; }
		}
		#endregion




	}
	#endregion
}
#endregion

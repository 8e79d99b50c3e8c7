/*
 * Keeps workflow definitions in the database and edits them: processes with their packages,
 * categories, attributes and variables; the activities, participants and transitions inside each
 * process; and the service, service-variable and application records that refer to processes.
 * Every statement uses "?" placeholders that are filled by position, so the DbUtils parameters
 * must follow the order in which their columns appear in the SQL, whatever names the parameters
 * carry. A whole process is built from an XML document with /Process/Header and /Process/Body. The
 * parts are written in an order that lets each name reference resolve to an id that is already
 * stored. Deletion runs the other way and removes dependent rows before the rows they point at.
 * Updating from XML keeps the process row but rebuilds its body. Cloning copies a process under
 * new ids and remaps the activity and participant references.
 */
using System;
using Kingdee.ERP.HRMS.Xml;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Common;

namespace Kingdee.ERP.HRMS.Base.Workflow
{
	/// <summary>
	/// 工作流模版信息的读写访问。
	/// </summary>
	[System.EnterpriseServices.Transaction(System.EnterpriseServices.TransactionOption.Required)]
	public class WorkflowEnactmentRuleService : BaseRule
	{
		/// <summary>
		/// Inserts one Wf_Activities row under a newly generated Guid and returns that id, which
		/// callers then use to attach templates, attributes, variables and participants. Name is
		/// bound as nvarchar of 50 characters, Description as 500, and Layout as long text.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateActivity(Guid ProcessId, int StartMode, int FinishMode, int ActivityType, 
			int InstanceMode, string Name, int Duration, int DurationUnit, int Priority, 
			string Layout, string Description)
		{
			string sql = 
				@"
					INSERT INTO Wf_Activities
						(Id,ProcessId,StartMode,FinishMode,
							ActivityType,InstanceMode,Name,Duration,
							Priority,DurationUnit,Layout,Description )
					VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?,?)
				";
			Guid id = Guid.NewGuid();
			// The column list puts Priority before DurationUnit, so the parameters follow the
			// column order rather than the method signature. Both are Int32 values, so swapping
			// them would store each value silently in the other column.
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("ProcessId", ProcessId),
				DbUtils.MakeInt32InParam("StartMode", StartMode),
				DbUtils.MakeInt32InParam("FinishMode", FinishMode),
				DbUtils.MakeInt32InParam("ActivityType", ActivityType),
				DbUtils.MakeInt32InParam("InstanceMode", InstanceMode),
				DbUtils.MakeNVarCharInParam("Name", Name, 50),
				DbUtils.MakeInt32InParam("Duration", Duration),
				DbUtils.MakeInt32InParam("Priority", Priority),
				DbUtils.MakeInt32InParam("DurationUnit", DurationUnit),
				DbUtils.MakeLongVarWCharInParam("Layout", Layout),
				DbUtils.MakeNVarCharInParam("Description", Description, 500));

			return id;
		}

		/// <summary>
		/// Copies an activity row into destProcess under a new id, then its participant links and
		/// each of its variables, and returns the new id. CloneProcessRows calls it for every
		/// source activity and records the returned id against the source id in activityMaps.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CloneActivity(Guid sourceActivity, Guid destProcess)
		{
			Guid id = Guid.NewGuid();

			string sql = 
				@"
				INSERT INTO Wf_Activities
					(Id, ProcessId, StartMode, FinishMode, ActivityType, Name, InstanceMode, Duration, 
					Priority, Layout, DurationUnit, Description)
				SELECT ?, ?, StartMode, FinishMode, ActivityType, Name, InstanceMode, 
					Duration, Priority, Layout, DurationUnit, Description
				FROM Wf_Activities
				WHERE Id= ? ";
			// The first and last parameters share the name Id. Only their position decides that
			// the first becomes the new row's id and the last filters for the source row.
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id), 
				DbUtils.MakeGuidInParam("ProcessId", destProcess), 
				DbUtils.MakeGuidInParam("Id", sourceActivity) );

			// Participant links are copied by id only. The clone points at the same
			// Wf_Participants rows as the source, so cloning into another process assumes those
			// participant ids are valid there too; CloneProcess then points them at its own copies.
			sql = 
				@"
				INSERT INTO Wf_ActivityParticipants
					(ActivityId, ParticipantId)
				SELECT ?, ParticipantId
				FROM Wf_ActivityParticipants
				WHERE ActivityId= ? ";
			RunCommand(sql,
				DbUtils.MakeGuidInParam("ActivityId", id),
				DbUtils.MakeGuidInParam("ActivityId", sourceActivity));

			DbInfo dbInfo = new DbInfo();
			sql = 
				@"
				SELECT Id
					FROM Wf_ActivityVaraints
				WHERE ActivityId= ? ";
			System.Data.DataTable dt;
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ActivityId", sourceActivity));
			// Each variable of the source activity is copied through CloneActivityVariant and gets
			// its own new id. A source activity without variables leaves this loop empty.
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid sourceVariantId;
				DbUtils.GetValue(dr, "Id", out sourceVariantId);

				CloneActivityVariant(sourceVariantId, id);
			}

			return id;
		}

		/// <summary>
		/// Removes an activity and everything attached to it, dependents first. The order is: its
		/// variables, every transition that starts or ends at it (through DropTransition, so their
		/// conditions go too), its work item templates, its participant links and its attributes.
		/// The Wf_Activities row is deleted last. Wf_Processes.StartActivityId is not touched here,
		/// so DropProcessBody clears it before it reaches this method.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropActivity(Guid activityId)
		{
			string sql = @"
					SELECT Id FROM Wf_ActivityVaraints
							WHERE ActivityId = ?
						";
			DbInfo dbInfo = new DbInfo();
			System.Data.DataTable dt;
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ActivityId", activityId));
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid variantId = DbUtils.GetGuidValue(dr[0]);
				DropActivityVariant(variantId);
			}

			// The same activity id fills both placeholders, so transitions in either direction are
			// found. A transition from the activity to itself is one row and is dropped once.
			sql = @"
					SELECT ID FROM Wf_Transitions
							WHERE ToActivityId = ?
								Or FromActivityId = ?
						";
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ToActivityId", activityId), 
				DbUtils.MakeGuidInParam("FromActivityId", activityId));
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid transitionId = DbUtils.GetGuidValue(dr[0]);
				DropTransition(transitionId);
			}

			sql = @"
					DELETE FROM Wf_WorkItemTemplates
						WHERE (ActivityId = ?)
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", activityId));

			sql = @"
					DELETE FROM Wf_ActivityParticipants
						WHERE (ActivityId = ?)
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", activityId));

			sql = @"
					DELETE FROM Wf_ActivityAttributes
						WHERE (ActivityId = ?)
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("ActivityId", activityId));

			sql = @"
					DELETE FROM Wf_Activities
							WHERE ID = ?
						";
			// The activity row goes last because the deletes above remove every row that referred
			// to it by ActivityId.
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", activityId));
		}
		/// <summary>
		/// Takes a comma-separated list of Guid strings. Empty entries are skipped, so "a,,b" drops
		/// two activities. An entry that is not a valid Guid makes new Guid throw FormatException,
		/// after the earlier entries were already dropped.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropActivity(string activityIds)
		{
			foreach(string str in activityIds.Split(','))
			{
				if( str != null && str.Length > 0 )
					DropActivity(new Guid(str));
			}
		}

		/// <summary>
		/// Looks up an activity by process and exact name. The single scalar result is read as the
		/// activity id, so the query relies on Id being the first column of Wf_Activities. Callers
		/// treat Guid.Empty as "not found". If two activities in a process share a name, only one
		/// id comes back.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		private Guid GetActivityId(Guid processId, string activityName)
		{
			string sql = @"
					SELECT * 
						FROM Wf_Activities 
							WHERE ProcessId = ?
								AND Name = ?
				";
			DbInfo dbInfo = new DbInfo();
			object id = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeGuidInParam("ProcessId", processId),
				DbUtils.MakeNVarCharInParam("Name", activityName, 50) );
			return DbUtils.GetGuidValue(id);
		}

		/// <summary>
		/// Builds an activity from an XML element. The scalar fields come first. Then it reads at
		/// most one WorkItemTemplate child (SelectSingleNode takes the first), an optional
		/// Attributes child with Item entries, any Variant children and any Participant children.
		/// The stored name is trimmed, which is why later lookups by name must match the trimmed
		/// form.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateActivity(Guid processId, System.Xml.XmlNode node)
		{
			int startMode, finishMode, activityType,
				instanceMode;
			XmlUtils.GetValue(node, "StartMode", out startMode);
			XmlUtils.GetValue(node, "FinishMode", out finishMode);
			XmlUtils.GetValue(node, "ActivityType", out activityType);
			XmlUtils.GetValue(node, "InstanceMode", out instanceMode);

			string name, description, layout;
			int duration, durationUnit, priority;
			XmlUtils.GetValue(node, "Name", out name);
			XmlUtils.GetValue(node, "Duration", out duration);
			XmlUtils.GetValue(node, "DurationUnit", out durationUnit);
			XmlUtils.GetValue(node, "Priority", out priority);
			XmlUtils.GetValue(node, "Layout", out layout);
			XmlUtils.GetValue(node, "Description", out description);

			// The activity row must exist before its children, because each child insert needs the
			// activityId returned here.
			Guid activityId = CreateActivity(processId, 
				startMode, finishMode, activityType, instanceMode, name.Trim(),
				duration, durationUnit, priority, layout, description);

			System.Xml.XmlNode childNode;
			childNode = node.SelectSingleNode("./WorkItemTemplate");
			if( childNode != null )
			{
				CreateWorkItemTemplate(activityId, childNode);
			}

			childNode = node.SelectSingleNode("./Attributes");
			if( childNode != null )
			{
				CreateActivityAttributes(activityId, childNode);
			}

			System.Xml.XmlNodeList nl;
			// Variant and Participant children are processed in document order. An activity with
			// none of them simply gets no rows in those tables.
			nl = node.SelectNodes("./Variant");
			for(int i=0;i<nl.Count;i++)
			{
				CreateActivityVariant(activityId, nl[i]);
			}

			// Participants are matched by trimmed name among the Wf_Participants rows already
			// created for this process. The process's Header/Participant elements must therefore
			// be written before its activities, and CreateProcessBody keeps that order.
			nl = node.SelectNodes("./Participant");
			for(int i=0;i<nl.Count;i++)
			{
				string participantName;
				XmlUtils.GetValue(nl[i], "Name", out participantName);

				string participantDescription;
				XmlUtils.GetValue(nl[i], "Description", out participantDescription);

				Guid participantId = GetParticipantId(processId, participantName.Trim());
				// An unknown participant name throws with that name in the message, rather than
				// linking the activity to Guid.Empty.
				if( participantId == Guid.Empty )
				{
					throw new Exception("解释参与人信息出错。 Name is " + participantName);
				}

				AddParticipantToActivity(activityId, participantId, participantDescription);
			}

			return activityId;
		}

		/// <summary>
		/// Turns a reference of the form "name,type" into one that carries an id in place of the
		/// name. Null or empty input is returned unchanged. Input without a comma makes the [1]
		/// index throw IndexOutOfRangeException. The type is lower-cased, and only "activity" is
		/// resolved, through GetActivityId within the process; any other type throws. Example:
		/// "Approve,Activity" gives refName "Approve" and refType "activity", and the method
		/// returns the Approve activity's id followed by ",Activity". Replace swaps every
		/// occurrence of the name in the string, not only the first field.
		/// </summary>
		private string DeparseParticipantRefDescriptionInfo(Guid processId, string refDesc)
		{
			if( refDesc == null || refDesc.Length == 0 )
			{
				return refDesc;
			}

			string refName = refDesc.Split(',')[0];
			string refType = refDesc.Split(',')[1].ToLower();
			switch(string.Intern(refType))
			{
				case "activity":
					Guid activityId = GetActivityId(processId, refName.Trim());
					if( activityId == Guid.Empty )
					{
						throw new Exception("解释关系描述信息出错。refName is '" + refName + "'.");
					}
					return refDesc.Replace(refName, activityId.ToString());

				default:
					throw new Exception("TODO." + refType);
			}
		}

		/// <summary>
		/// Adds one activity attribute for each Item child of the Attributes element. Keys are not
		/// checked for repeats here, so a repeated key leads to a second insert.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void CreateActivityAttributes(Guid activityId, System.Xml.XmlNode xmlNode)
		{
			System.Xml.XmlNodeList nl = xmlNode.SelectNodes("./Item");
			for(int i=0;i<nl.Count;i++)
			{
				AddActivityAttribute(activityId, nl[i]);
			}
		}

		/// <summary>
		/// Links an existing participant to an activity, with a description of up to 500
		/// characters. It runs the insert through its own DbUpdate object rather than the inherited
		/// RunCommand.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void AddParticipantToActivity(Guid activityId, Guid participantId, string description)
		{
			string sql = @"
					INSERT INTO Wf_ActivityParticipants
						(ActivityId, ParticipantId, Description)
					VALUES (? , ?, ?)

				";
			DbUpdate dbUpdate = new DbUpdate();
			dbUpdate.RunCommand(sql,  
				DbUtils.MakeGuidInParam("ActivityId", activityId),
				DbUtils.MakeGuidInParam("ParticipantId", participantId),
				DbUtils.MakeNVarCharInParam("Description", description, 500) );
		}
		/// <summary>
		/// Makes the same link as the overload above, but leaves Description out of the insert.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void AddParticipantToActivity(Guid activityId, Guid participantId)
		{
			string sql = @"
					INSERT INTO Wf_ActivityParticipants
						(ActivityId, ParticipantId)
					VALUES (? , ?)

				";
			DbUpdate dbUpdate = new DbUpdate();
			dbUpdate.RunCommand(sql,  
				DbUtils.MakeGuidInParam("ActivityId", activityId),
				DbUtils.MakeGuidInParam("ParticipantId", participantId));
		}

		/// <summary>
		/// Reads Key, Value and DataType from an Item element and stores them through the typed
		/// overload. The key is bound at 50 characters and the value at 3000.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void AddActivityAttribute(Guid activityId, System.Xml.XmlNode xmlNode)
		{
			AddActivityAttribute(activityId,
				XmlUtils.GetString(xmlNode, "Key"), 
				XmlUtils.GetString(xmlNode, "Value"), 
				XmlUtils.GetInt32(xmlNode, "DataType"));
		}
		[System.EnterpriseServices.AutoComplete]
		public void AddActivityAttribute(Guid activityId, string key, string value, int dataType)
		{
			string sql = @"
					INSERT INTO Wf_ActivityAttributes
						(ActivityId, AttributeKey, AttributeValue, DataType)
							VALUES (?, ?, ?, ?)
				";
			RunCommand(sql, DbUtils.MakeGuidInParam("ActivityId", activityId),
				DbUtils.MakeNVarCharInParam("AttributeKey", key, 50),
				DbUtils.MakeNVarCharInParam("AttributeValue", value, 3000),
				DbUtils.MakeInt32InParam("DataType", dataType) );
		}
		/// <summary>
		/// Runs the same insert as AddActivityAttribute and also writes the owning process id to
		/// the ProcessID column.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void AddActivityAttributes(Guid activityId, string key, string value, int dataType,Guid processId)
		{
			string sql = @"
					INSERT INTO Wf_ActivityAttributes
						(ActivityId, AttributeKey, AttributeValue, DataType,ProcessID)
							VALUES (?, ?, ?, ?,?)
				";
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("ActivityId", activityId),
				DbUtils.MakeNVarCharInParam("AttributeKey", key, 50),
				DbUtils.MakeNVarCharInParam("AttributeValue", value, 3000),
				DbUtils.MakeInt32InParam("DataType", dataType) ,
				DbUtils.MakeGuidInParam("ProcessID", processId) );
		}
		/// <summary>
		/// Overwrites the value and data type of the attribute that matches both the activity and
		/// the key. If no such row exists, nothing changes and no row is added.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void UpdateActivityAttribute(Guid activityId, string key, string value, int dataType)
		{
			string sql = @"
					UPDATE Wf_ActivityAttributes
						SET AttributeValue = ?, DataType = ?
							WHERE ActivityId = ? AND AttributeKey = ?
				";
			RunCommand(sql, 
				DbUtils.MakeNVarCharInParam("AttributeValue", value, 3000),
				DbUtils.MakeInt32InParam("DataType", dataType),
				DbUtils.MakeGuidInParam("ActivityId", activityId),
				DbUtils.MakeNVarCharInParam("AttributeKey", key, 50) );
		}
		/// <summary>
		/// Runs the same statement as UpdateActivityAttribute, with the same matching rule.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void UpdateActivityAttributes(Guid activityId, string key, string value, int dataType)
		{
			string sql = @"
					UPDATE Wf_ActivityAttributes
						SET AttributeValue = ?, DataType = ?
							WHERE ActivityId = ? AND AttributeKey = ?
				";
			RunCommand(sql, 
				DbUtils.MakeNVarCharInParam("AttributeValue", value, 3000),
				DbUtils.MakeInt32InParam("DataType", dataType),
				DbUtils.MakeGuidInParam("ActivityId", activityId),
				DbUtils.MakeNVarCharInParam("AttributeKey", key, 50) );
		}

		/// <summary>
		/// Deletes every attribute row of the activity that has this key.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void RemoveActivityAttribute(Guid activityId, string key)
		{
			string sql = @"
					DELETE FROM Wf_ActivityAttributes
							WHERE ActivityId = ? AND AttributeKey = ?
				";
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("ActivityId", activityId),
				DbUtils.MakeNVarCharInParam("AttributeKey", key, 50));
		}

		[System.EnterpriseServices.AutoComplete]
		public void SetActivityForm(Guid activityId, Guid formId)
		{
			throw new Exception("This is method is reservered for future!");
		}
		/// <summary>
		/// Points the process at a form by id. RemoveProcessForm only clears this reference, while
		/// DropProcessRows also drops the form itself.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void SetProcessForm(Guid processId, Guid formId)
		{
			string sql = @"
				UPDATE Wf_Processes
				SET FormId = ?
				WHERE Id = ? 
				";
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("FormId", formId),
				DbUtils.MakeGuidInParam("Id", processId));
		}
		/// <summary>
		/// Sets FormId to NULL and leaves the form record in place.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void RemoveProcessForm(Guid processId)
		{
			string sql = @"
				UPDATE Wf_Processes
				SET FormId = null
				WHERE Id = ? 
				";
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("Id", processId));
		}

		/// <summary>
		/// Generates the process id, passes it to the overload that takes an explicit id, and
		/// returns it.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcess(Guid packageId, Guid authorId, string name, 
			int publicationStatus, bool isCrossCompany, string description, int version, 
			string layout)
		{
			Guid id = Guid.NewGuid();
			CreateProcess(id, packageId, authorId, name, publicationStatus, isCrossCompany, description, version, layout);
			return id;
		}

		/// <summary>
		/// Copies a process as a new version of the same definition. Its variables and category
		/// memberships are copied first, then its activities and participants, then its
		/// transitions. Transitions go last because they must be pointed at the copied activities.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CloneProcess(Guid source)
		{
			// The whole copy runs inside DbUtils.InTransaction, and the id produced by
			// CloneProcessRows is passed back as the result.
			return DbUtils.InTransaction(() => CloneProcessRows(source));
		}

		/// <summary>
		/// Carries out the copy for CloneProcess. activityMaps maps each source activity id to its
		/// clone id. It is filled only while the activities are cloned, and it is read both to set
		/// the start activity and by CloneTransition.
		/// </summary>
		private Guid CloneProcessRows(Guid source)
		{
			Guid id = Guid.NewGuid();

			DbInfo dbInfo = new DbInfo();
			// The version is one more than the highest version among all processes that share the
			// source's package and name, not the source's own version plus one. Example: siblings
			// at versions 1, 2 and 4, cloning version 2, give version 5. If the source id matches
			// nothing, MAX yields NULL and the cast to int fails.
			string sql = @"
								SELECT MAX(b.Version) + 1
								FROM Wf_Processes a,Wf_Processes b
								WHERE a.Id=  ? and a.PackageId=b.PackageId and a.name = b.name
								";
			int version = (int)dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeGuidInParam("Id", source));
			
			// StartActivityId and ResponsibleId are pointed at their copies once the activities and
			// participants are cloned below. CreationTime is copied, not reset.
			sql = 
				@"
				INSERT INTO Wf_Processes
					(Id, AuthorId, PackageId, StartActivityId, ResponsibleId, Name, PublicationStatus, 
					IsCrossCompany, Version, Layout, DataSchema, Description, CreationTime)
				SELECT ?, AuthorId, PackageId, StartActivityId, ResponsibleId, Name, PublicationStatus, 
					IsCrossCompany, ?, Layout, DataSchema, Description, CreationTime
				FROM Wf_Processes
				WHERE Id= ? ";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id), 
				DbUtils.MakeInt32InParam("Version", version),
				DbUtils.MakeGuidInParam("Id", source) );

			sql = 
				@"
				SELECT Id
					FROM Wf_ProcesseVariants
				WHERE ProcessId= ? ";
			System.Data.DataTable dt;
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ProcessId", source));
			// Process variables are copied before activities. Nothing in the activity copy depends
			// on them, but they are in place when the participants, which may refer to variables,
			// are copied.
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid sourceVariantId;
				DbUtils.GetValue(dr, "Id", out sourceVariantId);

				CloneProcessVariant(sourceVariantId, id);
			}

			sql = 
				@"
				INSERT INTO Wf_ProcessGagoryMembers
					(CategoryId, ProcessId)
				SELECT CategoryId, ?
				FROM Wf_ProcessGagoryMembers
				WHERE ProcessId= ? ";
			// The new process id takes the first placeholder and the source id the second. Each
			// category of the source gets a membership row for the clone.
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id), 
				DbUtils.MakeGuidInParam("ProcessId", source) );

			sql = 
				@"
				SELECT Id
					FROM Wf_Activities
				WHERE ProcessId= ? ";
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ProcessId", source));
			System.Collections.Hashtable activityMaps = new System.Collections.Hashtable();
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid sourceActivityId;
				DbUtils.GetValue(dr, "Id", out sourceActivityId);

				Guid destActivityId = CloneActivity(sourceActivityId, id);

				activityMaps.Add(sourceActivityId, destActivityId);
			}

			sql =
				@"
				SELECT StartActivityId, ResponsibleId
					FROM Wf_Processes
				WHERE Id= ? ";
			// The source row is read again only for its two reference columns. It exists, because
			// the version query above already found it.
			dbInfo.RunSelectCommand(sql, out dt, DbUtils.MakeGuidInParam("Id", source));
			Guid startActivityId = DbUtils.GetGuidValue(dt.Rows[0]["StartActivityId"]);
			Guid responsibleId = DbUtils.GetGuidValue(dt.Rows[0]["ResponsibleId"]);
			// If the source's start activity is not one of its own activities, for example
			// Guid.Empty, the value copied by the INSERT above stays on the clone.
			if( activityMaps.Contains(startActivityId) )
				SetProcessStartActivity(id, (Guid)activityMaps[startActivityId]);

			// Each participant is copied into the clone, and the responsible and the cloned
			// activities' links are pointed at the copy, so dropping the source leaves them intact.
			dbInfo.RunSelectCommand("SELECT Id FROM Wf_Participants WHERE ProcessId= ? ", out dt,
				DbUtils.MakeGuidInParam("ProcessId", source));
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid sourceParticipantId = DbUtils.GetGuidValue(dr[0]);
				Guid destParticipantId = Guid.NewGuid();
				RunCommand(@"
				INSERT INTO Wf_Participants
					(Id, ProcessId, ParticipantType, ParticipantId, Name, Description)
				SELECT ?, ?, ParticipantType, ParticipantId, Name, Description
				FROM Wf_Participants
				WHERE Id= ? ", DbUtils.MakeGuidInParam("Id", destParticipantId),
					DbUtils.MakeGuidInParam("ProcessId", id), DbUtils.MakeGuidInParam("Id", sourceParticipantId));
				// The update is limited to links whose activity belongs to the new process. The
				// source process's own links therefore keep pointing at the source participant.
				RunCommand(@"
				UPDATE Wf_ActivityParticipants SET ParticipantId = ?
				WHERE ParticipantId = ? AND ActivityId IN (SELECT Id FROM Wf_Activities WHERE ProcessId = ?)",
					DbUtils.MakeGuidInParam("ParticipantId", destParticipantId),
					DbUtils.MakeGuidInParam("ParticipantId", sourceParticipantId), DbUtils.MakeGuidInParam("ProcessId", id));
				// Only the participant equal to the source's ResponsibleId is set as the clone's
				// responsible. If none matches, the clone keeps the ResponsibleId copied by the
				// INSERT.
				if( sourceParticipantId == responsibleId )
					SetProcessResponsible(id, destParticipantId);
			}

			sql = 
				@"
				SELECT Id
					FROM Wf_Transitions
				WHERE ProcessId= ? ";
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ProcessId", source));
			// Transitions are cloned only after every activity is in activityMaps, because
			// CloneTransition looks up both endpoints there.
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid sourceTransitionId;
				DbUtils.GetValue(dr, "Id", out sourceTransitionId);

				CloneTransition(sourceTransitionId, id, activityMaps);
			}

			return id;
		}

		/// <summary>
		/// Inserts the process row under the given id. An empty packageId is replaced by the id of
		/// the package named Global. CreationTime is taken from DateTime.Now, the local clock of
		/// the running code. StartActivityId and ResponsibleId are not set here;
		/// SetProcessStartActivity and SetProcessResponsible fill them in later.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void CreateProcess(Guid processId, Guid packageId, Guid authorId, string name, 
			int publicationStatus, bool isCrossCompany, string description, int version, 
			string layout)
		{
			string sql = 
				@"
					INSERT INTO Wf_Processes
						(Id, PackageId, AuthorId, Name, PublicationStatus, IsCrossCompany, 
						Version, Layout, Description, CreationTime)
					VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)
				";
			if( packageId == Guid.Empty )
			{
				packageId = GetPackageId("Global");
			}
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", processId),
				DbUtils.MakeGuidInParam("PackageId", packageId),
				DbUtils.MakeGuidInParam("AuthorId", authorId),
				DbUtils.MakeNVarCharInParam("Name", name, 50),
				DbUtils.MakeInt32InParam ("PublicationStatus", publicationStatus),
				DbUtils.MakeBitInParam ("IsCrossCompany", isCrossCompany),
				DbUtils.MakeInt32InParam("Version", version),
				DbUtils.MakeLongVarWCharInParam("Layout", layout),
				DbUtils.MakeNVarCharInParam("Description", description, 500),
				DbUtils.MakeDateTimeInParam("CreationTime", DateTime.Now)
				);
		}
		/// <summary>
		/// Reads PublicationStatus for one process and converts it through DbUtils.GetInt32Value.
		/// </summary>
		private int GetProcessStatus(Guid processId)
		{
			string sql = @"
					SELECT PublicationStatus FROM Wf_Processes
							WHERE Id = ?
						";
			DbInfo dbInfo = new DbInfo();
			object status = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeGuidInParam("Id", processId));
			return DbUtils.GetInt32Value(status);
		}

		/// <summary>
		/// Drops every process of the package one at a time through DropProcess(Guid), so each
		/// removal runs in its own InTransaction call. The package row itself stays;
		/// DropProcessPackage removes it.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropPackageAllProcess(Guid packageId)
		{
			string sql = @"
					SELECT ID FROM Wf_Processes
							WHERE PackageId = ?
						";
			DbInfo dbInfo = new DbInfo();
			System.Data.DataTable dt;
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("PackageId", packageId));
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid processId = DbUtils.GetGuidValue(dr[0]);
				DropProcess(processId);
			}
		}

		/// <summary>
		/// Takes a comma-separated list of Guid strings. Empty entries are skipped, and an invalid
		/// entry throws FormatException after the earlier processes were already dropped.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropProcess(string processids)
		{
			foreach(string str in processids.Split(','))
			{
				if( str != null && str.Length > 0 )
					DropProcess(new Guid(str));
			}
		}
		/// <summary>
		/// Wraps the full removal of one process in DbUtils.InTransaction. The order of the deletes
		/// lives in DropProcessRows.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropProcess(Guid processId)
		{
			DbUtils.InTransaction(() => DropProcessRows(processId));
		}

		/// <summary>
		/// Removes a process definition together with every row tied to it. That means its form,
		/// its body, its category memberships, its service links in HRMS_ServiceProcesses and its
		/// attributes. The Wf_Processes row is deleted last, because all of those rows refer to it
		/// by ProcessId.
		/// </summary>
		private void DropProcessRows(Guid processId)
		{
			string sql = @" 
					SELECT FormId
						FROM dbo.Wf_Processes
					WHERE ID = ?
					";
			DbInfo dbInfo = new DbInfo();
			Guid formId = DbUtils.GetGuidValue(dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeGuidInParam("ProcessId", processId)));
			// FormId is cleared on the process row before DropForm runs, so the process no longer
			// references the form while the form is removed.
			if( formId != Guid.Empty )
			{
				sql = @" 
					UPDATE dbo.Wf_Processes
						SET FormId = null 
					WHERE ID = ?
					";
				RunCommand(sql, 
					DbUtils.MakeGuidInParam("ProcessId", processId));

				Kingdee.ERP.HRMS.Form.FormRuleService frs = new Kingdee.ERP.HRMS.Form.FormRuleService();
				frs.DropForm(formId);
			}

			// The body goes before the membership and link tables. Every step runs against the
			// process id, so the order among these later deletes only matters for rows that point
			// at one another.
			DropProcessBody(processId);

			//流程类别成员
			sql = @"
					DELETE FROM Wf_ProcessGagoryMembers
							WHERE ProcessId = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("ProcessId", processId));

			//服务流程章节
			sql = @"
					DELETE FROM HRMS_ServiceProcesses
							WHERE ProcessId = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("ProcessId", processId));

			sql = @"
					DELETE FROM Wf_ProcessAttributes
							WHERE ProcessId = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("ProcessId", processId));

			//删除流程
			sql = @"
					DELETE FROM Wf_Processes
							WHERE ID = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", processId));
		}

		/// <summary>
		/// Empties a process definition but keeps its Wf_Processes row. This lets UpdateProcess
		/// rebuild the body under the same process id, and DropProcessRows delete the row
		/// afterwards.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		private void DropProcessBody(Guid processId)
		{

			string sql;
            // Runtime instances of the process are removed through WorkflowExecuteRuleService
            // first. Any caller that drops the body, including UpdateProcess, therefore also
            // removes those instances.
            WorkflowExecuteRuleService execRule = new WorkflowExecuteRuleService();
            execRule.DropProcesssAllInstance(processId);
            execRule.Dispose();

            //设置起始节点为空
			SetProcessStartActivity(processId, Guid.Empty);
			// StartActivityId and ResponsibleId are cleared before activities and participants are
			// deleted, so the process row no longer points at rows that are about to vanish.
			SetProcessResponsible(processId, Guid.Empty);

			DbInfo dbInfo = new DbInfo();
			sql = @"
					SELECT Id FROM Wf_ProcesseVariants
							WHERE ProcessId = ?
						";
			dbInfo = new DbInfo();
			System.Data.DataTable dt;
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ProcessId", processId) );
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid variantId = DbUtils.GetGuidValue(dr[0]);
				DropProcessVariant(variantId);
			}

			// Transitions are dropped before activities, so when DropActivity later looks for
			// transitions, none of this process's transitions remain.
			sql = @"
					SELECT ID FROM Wf_Transitions
							WHERE ProcessId = ?
						";
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ProcessId", processId) );
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid tid = DbUtils.GetGuidValue(dr[0]);
				DropTransition(tid);
			}

			// Removes the ReceiverType 0 rows that CreateProcessBody adds for the start activity.
			// They are matched through the process's activity ids, so this step must run while the
			// activities still exist.
			sql = @"
					DELETE FROM Wf_ProcessOverReceivers where ReceiverID in (
					SELECT ID FROM Wf_Activities
							WHERE ProcessId = ? ) and ReceiverType =0
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("ProcessId", processId) );

			sql = @"
					SELECT ID FROM Wf_Activities
							WHERE ProcessId = ?
						";
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ProcessId", processId) );
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid aid = DbUtils.GetGuidValue(dr[0]);
				DropActivity(aid);
			}
			
			sql = @"
					SELECT ID FROM Wf_Participants
							WHERE ProcessId = ?
						";
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("ProcessId", processId) );
			// Participants go last. DropParticipant deletes any remaining activity links before
			// the participant row, although DropActivity has already removed the links of this
			// process's activities.
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid pid = DbUtils.GetGuidValue(dr[0]);
				DropParticipant(pid);
			}
		}

		/// <summary>
		/// Writes a whole process from XML under an id chosen by the caller. /Process/Header
		/// supplies the Wf_Processes row and its attributes, then CreateProcessBody adds everything
		/// else. This method does not wrap the work in a transaction; CreateProcess(XmlDocument,
		/// bool) calls it inside DbUtils.InTransaction.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		internal void CreateProcess(Guid processId, System.Xml.XmlDocument xmlDoc)
		{
			System.Xml.XmlNode node = xmlDoc.SelectSingleNode("/Process/Header");

			CreateProcessBaseInfo(processId, node);

			CreateProcessBody(processId, xmlDoc);
		}

		/// <summary>
		/// The order matters because later elements refer to earlier ones by name. Process
		/// variables come first, since participants of type 7 resolve against them. Participants
		/// follow, since Responsible and each activity's Participant children look them up.
		/// Activities come before transitions, whose From and To are activity names. The start
		/// activity is set last.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		private void CreateProcessBody(Guid processId, System.Xml.XmlDocument xmlDoc)
		{
			System.Xml.XmlNodeList processVariants = xmlDoc.SelectNodes("/Process/Header/Variant");
			foreach(System.Xml.XmlNode node in processVariants)
			{
				CreateProcessVariant(processId, node);
			}

			System.Xml.XmlNodeList nl = xmlDoc.SelectNodes("/Process/Header/Participant");
			foreach(System.Xml.XmlNode node in nl)
			{
				CreateParticipant(processId, node);
			}

			System.Xml.XmlNode nameNode;
			// The Responsible text is looked up untrimmed and without a not-found check. An
			// unknown name stores whatever GetParticipantId returns when nothing matches.
			nameNode = xmlDoc.SelectSingleNode("/Process/Header/Responsible");
			if( nameNode != null )
			{
				Guid participantId = GetParticipantId(processId, nameNode.InnerText);
				SetProcessResponsible(processId, participantId);
			}

			nl = xmlDoc.SelectNodes("/Process/Body/Activity");
			foreach(System.Xml.XmlNode node in nl)
			{
				CreateActivity(processId, node);
			}

			nl = xmlDoc.SelectNodes("/Process/Body/Transition");
			foreach(System.Xml.XmlNode node in nl)
			{
				CreateTransition(processId, node);
			}

			nameNode = xmlDoc.SelectSingleNode("/Process/Header/StartActivity");
			if( nameNode != null )
			{
				// Besides setting StartActivityId, this adds a Wf_ProcessOverReceivers row with
				// ReceiverType 0, the start activity as receiver and Condition 'All'.
				// DropProcessBody removes exactly these type-0 rows.
				Guid actId = GetActivityId(processId, nameNode.InnerText);
				SetProcessStartActivity(processId, actId);

				//创建流程使用者--用Activity名称
				string sql = @"
					INSERT INTO Wf_ProcessOverReceivers
						(ID,ProcessID,ReceiverID,ReceiverType,Condition)
					VALUES (?, ?, ?, 0, 'All') ";
				RunCommand(sql,					
					DbUtils.MakeGuidInParam("id", Guid.NewGuid()),
					DbUtils.MakeGuidInParam("id", processId),
					DbUtils.MakeGuidInParam("id", actId)
					);

			}
		}

		[System.EnterpriseServices.AutoComplete]
		public void SetProcessResponsible(Guid processId, Guid responsibleId)
		{
			string sql = @"
					UPDATE Wf_Processes
						SET ResponsibleId = ?
							WHERE Id = ?
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("ResponsibleId", responsibleId),
				DbUtils.MakeGuidInParam("Id", processId));
		}

		[System.EnterpriseServices.AutoComplete]
		public void SetProcessStartActivity(Guid processId, Guid activityId)
		{
			string sql = @"
					UPDATE Wf_Processes
						SET StartActivityId = ?
							WHERE Id = ?
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("StartActivityId", activityId),
				DbUtils.MakeGuidInParam("Id", processId));
		}

		/// <summary>
		/// With isUseNewID true the process gets a new Guid. With false it takes the Id value from
		/// /Process/Header, and a missing or malformed value makes new Guid throw before anything
		/// is written. The write runs inside DbUtils.InTransaction, and the chosen id is returned.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcess(System.Xml.XmlDocument xmlDoc, bool isUseNewID)
		{
			Guid processId;
			if( isUseNewID )
			{
				processId = Guid.NewGuid();
			}
			else
			{
				System.Xml.XmlElement eleHead = (System.Xml.XmlElement)xmlDoc.SelectSingleNode("/Process/Header");
				string idStr = null;
				XmlUtils.GetValue(eleHead, "Id", out idStr);
				processId = new Guid(idStr);
			}

			DbUtils.InTransaction(() => CreateProcess(processId, xmlDoc));

			return processId;
		}

		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcess(System.Xml.XmlDocument xmlDoc)
		{
			// Always imports under a new id, so the same document can be loaded more than once as
			// separate processes.
			return CreateProcess(xmlDoc,true);
		}

		/// <summary>
		/// Overwrites PublicationStatus with the given integer; the value is not checked against
		/// any set of statuses.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void ChangeProcessPulicationsStatus(Guid processId, int status)
		{
			string sql = @"
					UPDATE Wf_Processes
						SET PublicationStatus = ?
							WHERE Id = ?
					";
			RunCommand(sql, DbUtils.MakeInt32InParam("Status", status),
				DbUtils.MakeGuidInParam("Id", processId));
		}

		/// <summary>
		/// Rewrites the header columns of an existing process from an XML element holding the same
		/// fields that CreateProcessBaseInfo reads. StartActivityId and ResponsibleId are not part
		/// of this UPDATE, so they keep their current values.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void UpdateProcessInfo(Guid processId, System.Xml.XmlNode node)
		{
			Guid packageId = XmlUtils.GetGuid(node, "PackageId");
			Guid authorId = XmlUtils.GetGuid(node, "AuthorId");
			string name = XmlUtils.GetString(node, "Name");
			string description = XmlUtils.GetString(node, "Description");
			string layout = XmlUtils.GetString(node, "Layout");
			Guid startActivityId = XmlUtils.GetGuid(node, "StartActivityId");
			Guid respId = XmlUtils.GetGuid(node, "ResponsibleId");
			int pubStatus = XmlUtils.GetInt32(node, "PublicationStatus");
			int version = XmlUtils.GetInt32(node, "Version");
			bool crossCompany = XmlUtils.GetBoolean(node, "IsCrossCompany");
			string sql = 
				@"
					UPDATE Wf_Processes
						SET AuthorId = ?, PackageId = ?, Name = ?, 
								PublicationStatus = ?, IsCrossCompany = ?, 
								Version = ?, Layout = ?, Description = ?
							WHERE (Id = ?)
				";
			if( packageId == Guid.Empty )
			{
				packageId = GetPackageId("Global");
			}
			// This statement sets AuthorId before PackageId, the reverse of the typed overload,
			// and the parameters follow that order. Both are Guids, so swapping them would go
			// unnoticed.
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("AuthorId", authorId),
				DbUtils.MakeGuidInParam("PackageId", packageId),
				DbUtils.MakeNVarCharInParam("Name", name, 50),
				DbUtils.MakeInt32InParam ("PublicationStatus", pubStatus),
				DbUtils.MakeBitInParam ("IsCrossCompany", crossCompany),
				DbUtils.MakeInt32InParam("Version", version),
				DbUtils.MakeLongVarWCharInParam("Layout", layout),
				DbUtils.MakeNVarCharInParam("Description", description, 500),
				DbUtils.MakeGuidInParam("Id", processId) );

			// Attributes under the header replace the process's attributes.
			System.Xml.XmlNode attributesNode = node.SelectSingleNode("./Attributes");
			// Without an Attributes element, the existing attributes are kept. With one, even an
			// empty one, all of the process's attributes are deleted and then the Item entries are
			// inserted.
			if( attributesNode != null )
			{
				RunCommand("DELETE FROM Wf_ProcessAttributes WHERE ProcessId = ?", DbUtils.MakeGuidInParam("ProcessId", processId));
				CreateProcessAttributes(processId, attributesNode);
			}
		}
		/// <summary>
		/// Inserts the process row from the Header element through CreateProcess, then adds any
		/// Attributes/Item entries. CreationTime comes from the current clock, not from the XML.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void CreateProcessBaseInfo(Guid processId, System.Xml.XmlNode node)
		{
			Guid packageId = XmlUtils.GetGuid(node, "PackageId");
			Guid authorId = XmlUtils.GetGuid(node, "AuthorId");
			string name = XmlUtils.GetString(node, "Name");
			string description = XmlUtils.GetString(node, "Description");
			string layout = XmlUtils.GetString(node, "Layout");
			 XmlUtils.GetGuid(node, "StartActivityId");
			 XmlUtils.GetGuid(node, "ResponsibleId");
			int pubStatus = XmlUtils.GetInt32(node, "PublicationStatus");
			int version = XmlUtils.GetInt32(node, "Version");
			bool crossCompany = XmlUtils.GetBoolean(node, "IsCrossCompany");
			CreateProcess(processId, packageId, authorId, name, pubStatus, 
				crossCompany, description, version, layout);

			System.Xml.XmlNode attributesNode = node.SelectSingleNode("./Attributes");
			if( attributesNode != null )
			{
				CreateProcessAttributes(processId, attributesNode);
			}
		}

		/// <summary>
		/// Replaces a process definition in place. The existence check runs first and throws for an
		/// unknown id. The header update, the body drop and the rebuild then run together inside
		/// DbUtils.InTransaction. The process id stays the same, but every activity, participant
		/// and transition gets a new id, and the process's instances are removed by
		/// DropProcessBody.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void UpdateProcess(Guid processId, System.Xml.XmlDocument xmlDoc)
		{
			if( !ExistsProcess(processId) )
			{
				throw new Exception("Process not exist.");
			}

			System.Xml.XmlNode node = xmlDoc.SelectSingleNode("/Process/Header");
			
			DbUtils.InTransaction(() =>
			{
				UpdateProcessInfo(processId, node);

				DropProcessBody(processId);

				CreateProcessBody(processId, xmlDoc);
			});
		}

		/// <summary>
		/// Counts rows with the id and reports true for any count above zero.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		private bool ExistsProcess(Guid processId)
		{
			string sql = @"
					SELECT count(*)
						FROM Wf_Processes 
							WHERE Id = ?
				";

			DbInfo dbInfo = new DbInfo();
			object count = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeGuidInParam("Id", processId) );

			return DbUtils.GetInt32Value(count) > 0;
		}

		/// <summary>
		/// Updates the header columns from typed arguments. An empty packageId falls back to the
		/// Global package, as it does when a process is created.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void UpdateProcessInfo(Guid processId, Guid packageId, Guid authorId,
			string name, int publicationStatus, bool isCrossCompany, string description, 
			int version, string layout)
		{
			string sql = 
				@"
					UPDATE Wf_Processes
						SET PackageId = ?, AuthorId = ?, Name = ?, 
							PublicationStatus = ?, IsCrossCompany = ?, 
							Version = ?, Layout = ?, Description = ?
							WHERE (Id = ?)
					";
			if( packageId == Guid.Empty )
			{
				packageId = GetPackageId("Global");
			}
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("PackageId", packageId),
				DbUtils.MakeGuidInParam("AuthorId", authorId),
				DbUtils.MakeNVarCharInParam("Name", name, 50),
				DbUtils.MakeInt32InParam ("PublicationStatus", publicationStatus),
				DbUtils.MakeBitInParam ("IsCrossCompany", isCrossCompany),
				DbUtils.MakeInt32InParam("Version", version),
				DbUtils.MakeLongVarWCharInParam("Layout", layout),
				DbUtils.MakeNVarCharInParam("Description", description, 500),
				DbUtils.MakeGuidInParam("Id", processId) );
		}

		/// <summary>
		/// Reads the Id value of /Process/Header as a Guid.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		private Guid GetProcessId(System.Xml.XmlDocument xmlDoc)
		{
			System.Xml.XmlNode node = xmlDoc.SelectSingleNode("/Process/Header");
			return XmlUtils.GetGuid(node, "Id");
		}

		/// <summary>
		/// Reads Key, Value and DataType from an Item element and inserts them as one process
		/// attribute.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void AddProcessAttribute(Guid processId, System.Xml.XmlNode xmlNode)
		{
			AddProcessAttribute(processId,
				XmlUtils.GetString(xmlNode, "Key"), 
				XmlUtils.GetString(xmlNode, "Value"), 
				XmlUtils.GetInt32(xmlNode, "DataType"));
		}

		[System.EnterpriseServices.AutoComplete]
		public void AddProcessAttribute(Guid processId, string key, string value, int dataType)
		{
			string sql = @"
					INSERT INTO Wf_ProcessAttributes
						(ProcessId, AttributeKey, AttributeValue, DataType)
							VALUES (?, ?, ?, ?)
				";
			RunCommand(sql, DbUtils.MakeGuidInParam("ProcessId", processId),
				DbUtils.MakeNVarCharInParam("AttributeKey", key, 50),
				DbUtils.MakeNVarCharInParam("AttributeValue", value, 3000),
				DbUtils.MakeInt32InParam("DataType", dataType) );
		}

		/// <summary>
		/// Changes the value and data type of the process attribute with this key. If the key does
		/// not exist, no row is added.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void UpdateProcessAttribute(Guid processId, string key, string value, int dataType)
		{
			string sql = @"
					UPDATE Wf_ProcessAttributes
						SET AttributeValue = ?, DataType = ?
							WHERE ProcessId = ? AND AttributeKey = ?
				";
			RunCommand(sql, 
				DbUtils.MakeNVarCharInParam("AttributeValue", value, 3000),
				DbUtils.MakeInt32InParam("DataType", dataType),
				DbUtils.MakeGuidInParam("ProcessId", processId),
				DbUtils.MakeNVarCharInParam("AttributeKey", key, 50) );
		}

		/// <summary>
		/// Deletes the process attribute rows that have this key.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void RemoveProcessAttribute(Guid processId, string key)
		{
			string sql = @"
					DELETE FROM Wf_ProcessAttributes
							WHERE ProcessId = ? AND AttributeKey = ?
				";
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("ProcessId", processId),
				DbUtils.MakeNVarCharInParam("AttributeKey", key, 50));
		}

		/// <summary>
		/// Adds one process attribute for each Item child. It serves both new processes and the
		/// attribute replacement in UpdateProcessInfo.
		/// </summary>
		public void CreateProcessAttributes(Guid processId, System.Xml.XmlNode xmlNode)
		{
			System.Xml.XmlNodeList nl = xmlNode.SelectNodes("./Item");
			for(int i=0;i<nl.Count;i++)
			{
				AddProcessAttribute(processId, nl[i]);
			}
		}
		/// <summary>
		/// Creates a forward transition by delegating with the back-transition flag set to false.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateTransition(Guid fromActivityId, Guid toActivityId,
			Guid processId, string name, string layout, string description)
		{
			return CreateTransition(fromActivityId, toActivityId, processId, 
				name, layout, description, false);
		}

		/// <summary>
		/// Inserts a transition under a new id and returns it. The endpoints are stored exactly as
		/// given, so a Guid.Empty from a failed name lookup in CreateTransition(xml) is written as
		/// is.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateTransition(Guid FromActivityId, Guid ToActivityId, Guid ProcessId,
			string Name, string Layout, string Description, 
			bool isBackTransition)
		{
			string sql = @"
					INSERT INTO Wf_Transitions
						(Id, FromActivityId, ToActivityId, ProcessId, 
							Name, Layout, Description, IsBackTransition)
					VALUES (?, ?, ?, ?, ?, ?, ?, ?)
					";
			Guid Id = Guid.NewGuid();
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", Id), 
				DbUtils.MakeGuidInParam("FromActivityId", FromActivityId), 
				DbUtils.MakeGuidInParam("ToActivityId", ToActivityId), 
				DbUtils.MakeGuidInParam("ProcessId", ProcessId), 
				DbUtils.MakeNVarCharInParam("Name", Name, 50), 
				DbUtils.MakeLongVarWCharInParam("Layout", Layout), 
				DbUtils.MakeNVarCharInParam("Description", Description, 500),
				DbUtils.MakeBitInParam("IsBackTransition", isBackTransition));
			return Id;
		}

		/// <summary>
		/// Conditions are deleted before the transition they belong to, because they refer to it by
		/// TransitionId.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropTransition(Guid transitionid)
		{
			string sql = @"
					DELETE FROM Wf_TransitionConditions
							WHERE TransitionId = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("TransitionId", transitionid));

			sql = @"
					DELETE FROM Wf_Transitions
							WHERE ID = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", transitionid));
		}

		/// <summary>
		/// Copies one transition into process, replacing both endpoints with their clone ids from
		/// activityMaps, then copies its conditions. A source id that matches no row returns
		/// Guid.Empty without writing anything. Hashtable returns null for an absent key, and
		/// unboxing null to Guid throws, so both endpoints must be activities that were cloned into
		/// the map.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CloneTransition(Guid source, Guid process, System.Collections.Hashtable activityMaps)
		{
			Guid id = Guid.NewGuid();

			DbInfo dbInfo = new DbInfo();
			System.Data.DataTable dt;
			string sql = 
				@"SELECT FromActivityId, ToActivityId
								FROM Wf_Transitions
								WHERE Id = ?";
			dbInfo.RunSelectCommand(sql, out dt, DbUtils.MakeGuidInParam("Id", source));
			if( dt.Rows.Count <= 0 )
			{
				return Guid.Empty;
			}
			// The endpoints are read as text and parsed again, so a NULL endpoint column turns
			// into an empty string and new Guid throws.
			System.Guid sourceFromActivityId = new Guid(dt.Rows[0]["FromActivityId"].ToString());
			System.Guid sourceToActivityId = new Guid(dt.Rows[0]["ToActivityId"].ToString());
			

			sql = 
				@"
				INSERT INTO Wf_Transitions
					(Id, FromActivityId, ToActivityId, ProcessId, Name, Label, Layout, Description, IsBackTransition)
				SELECT ?, ?, ?, ?, Name, Label, Layout, Description, IsBackTransition
				FROM Wf_Transitions
				WHERE Id= ? ";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id), 
				DbUtils.MakeGuidInParam("FromActivityId", (System.Guid)activityMaps[sourceFromActivityId]), 
				DbUtils.MakeGuidInParam("ToActivityId", (System.Guid)activityMaps[sourceToActivityId]), 
				DbUtils.MakeGuidInParam("ProcessId", process),
				DbUtils.MakeGuidInParam("Id", source) );

			// Conditions are listed from the source transition and attached to the new id one by
			// one.
			sql = 
				@"
				SELECT Id
					FROM Wf_TransitionConditions
				WHERE TransitionId= ? ";
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("TransitionId", source));
			foreach( System.Data.DataRow dr in dt.Rows )
			{
				Guid sourceTransitionConditionId;
				DbUtils.GetValue(dr, "Id", out sourceTransitionConditionId);

				CloneTransitionCondition(sourceTransitionConditionId, id);
			}

			return id;
		}

		[System.EnterpriseServices.AutoComplete]
		public void DropTransition(string transitionids)
		{
			foreach(string str in transitionids.Split(','))
			{
				if( str != null && str.Length > 0 )
					DropTransition(new Guid(str));
			}
		}

		/// <summary>
		/// From and To are activity names resolved within the process, so those activities must
		/// already exist. The names are looked up as read, while activity names were trimmed when
		/// they were stored. IsBackTransition defaults to false when absent, and each Condition
		/// child becomes one Wf_TransitionConditions row.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateTransition(Guid processId, System.Xml.XmlNode node)
		{
			string from, to, name, layout, description;
			XmlUtils.GetValue(node, "From", out from);
			XmlUtils.GetValue(node, "To", out to);
			XmlUtils.GetValue(node, "Name", out name);
			XmlUtils.GetValue(node, "Layout", out layout);
			XmlUtils.GetValue(node, "Description", out description);

			bool isBackTransition = XmlUtils.GetBoolean(node, "IsBackTransition", false);

			Guid fromId = GetActivityId(processId, from);
			Guid toId = GetActivityId(processId, to);

			Guid transitionId = CreateTransition(fromId, toId, processId, 
				name, layout, description, isBackTransition);

			System.Xml.XmlNodeList nodes = node.SelectNodes("./Condition");
			foreach(System.Xml.XmlNode item in nodes)
			{
				CreateTransitionCondition(transitionId, item);
			}

			return transitionId;
		}

		/// <summary>
		/// Creates a package with a new id and the current local time as CreationTime.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcessPackage(string name, string description)
		{
			string sql = @"
					INSERT INTO Wf_ProcessPackages
						(Id, Name, Description, CreationTime)
					VALUES (?, ?, ?, ?)
				";
			Guid Id = Guid.NewGuid();
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", Id),
				DbUtils.MakeNVarCharInParam("Name", name, 50),
				DbUtils.MakeNVarCharInParam("Description", description, 500),
				DbUtils.MakeDateTimeInParam("CreationTime", DateTime.Now) );
			return Id;
		}

		/// <summary>
		/// Deletes only the package row. The processes in the package are removed separately by
		/// DropPackageAllProcess.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropProcessPackage(Guid packageId)
		{
			string sql = @"
					DELETE FROM Wf_ProcessPackages
							WHERE ID = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", packageId));
		}
		/// <summary>
		/// Deletes every package with exactly this name, not just one.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropProcessPackage(string packageName)
		{
			string sql = @"
					DELETE FROM Wf_ProcessPackages
							WHERE Name = ?
						";
			RunCommand(sql, DbUtils.MakeNVarCharInParam("Name", packageName, 50));
		}

		/// <summary>
		/// Returns a package id by name, relying on Id being the first column selected by SELECT *.
		/// CreateProcess and both UpdateProcessInfo overloads use it with the name Global.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		private Guid GetPackageId(string packageName)
		{
			string sql = @"
					SELECT * 
						FROM Wf_ProcessPackages 
							WHERE  Name = ?
				";
			DbInfo dbInfo = new DbInfo();
			object id = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeNVarCharInParam("Name", packageName, 50) );
			return DbUtils.GetGuidValue(id);
		}

		/// <summary>
		/// Inserts a participant row under its own new id. The participantId column holds the
		/// referenced id; for the types CreateParticipant(xml) resolves, that is a user, a user
		/// group or a process variable.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateParticipant(Guid processId, Guid participantId, int participantType, 
			string name, string description)
		{
			string sql = @"
					INSERT INTO Wf_Participants
						(Id, ProcessId, ParticipantType, ParticipantId,Name, Description )
							VALUES (?, ?, ?, ?, ?, ?)
					";
			Guid Id = Guid.NewGuid();
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("Id", Id),
				DbUtils.MakeGuidInParam("ProcessId", processId),
				DbUtils.MakeInt32InParam("ParticipantType", participantType),
				DbUtils.MakeGuidInParam("ParticipantId", participantId),
				DbUtils.MakeNVarCharInParam("Name", name, 50),
				DbUtils.MakeNVarCharInParam("Description", description, 500));
			return Id;
		}

		[System.EnterpriseServices.AutoComplete]
		public Guid CloneParticipant(Guid source)
		{
			throw new Exception("TODO");
		}

		/// <summary>
		/// Removes every activity link to the participant first, then the participant row.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropParticipant(Guid participantid)
		{
			string sql = @"
					DELETE FROM Wf_ActivityParticipants
						WHERE (ParticipantId = ?)
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("ParticipantId", participantid));

			sql = @"
					DELETE FROM Wf_Participants
							WHERE ID = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", participantid));
		}
		[System.EnterpriseServices.AutoComplete]
		public void DropParticipant(string participantids)
		{
			foreach(string str in participantids.Split(','))
			{
				if( str != null && str.Length > 0 )
					DropParticipant(new Guid(str));
			}
		}

		/// <summary>
		/// Builds a participant from XML. A non-empty ParticipantId element is used directly.
		/// Otherwise ParticipantName is resolved according to ParticipantType.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateParticipant(Guid processId, System.Xml.XmlNode node)
		{
			System.Xml.XmlNode nParticipantId = node.SelectSingleNode("./ParticipantId");
			System.Xml.XmlNode nParticipantName = node.SelectSingleNode("./ParticipantName");

			string name, description;
			int participantType;
			XmlUtils.GetValue(node, "Name", out name);
			XmlUtils.GetValue(node, "Description", out description);
			XmlUtils.GetValue(node, "ParticipantType", out participantType);

			Guid participantId;
			if( nParticipantId != null && nParticipantId.InnerText.Length != 0 )
			{
				XmlUtils.GetValue(node, "ParticipantId", out participantId);
			}
			else
			{
				string participantName;
				XmlUtils.GetValue(node, "ParticipantName", out participantName);
				// Resolution by type: 2 looks up HRMS_Users by Account, 3 looks up HRMS_UserGroups
				// by Name, and 7 looks up a variable of this process. Example: type 7 with
				// ParticipantName Amount resolves the process variable Amount, which
				// CreateProcessBody has already written. A failed lookup throws, naming the
				// participant.
				if( participantType == 2 ) // Participant
				{
					participantId = GetUserId(participantName);
					if( participantId == Guid.Empty )
					{
						throw new Exception("Get Participant's Id Error. Participant's name is " + participantName);
					}
				}
				else if( participantType == 3) // Participant Group
				{
					participantId = GetUserGroupId(participantName);
					if( participantId == Guid.Empty )
					{
						throw new Exception("Get Participant's Id Error. Participant's name is " + participantName);
					}
				}
				else if( participantType == 7) // ProcessVariant
				{
					participantId = GetProcessVariantId(processId, participantName);
					if( participantId == Guid.Empty )
					{
						throw new Exception("Get Participant's Id Error. Participant's name is " + participantName);
					}
				}
				else
				{
					// Any other type without an explicit id throws, so such participants need a
					// ParticipantId in the XML.
					throw new Exception("TODO. type is " + participantType);
				}
			}

			// Only Name is trimmed; the ParticipantName used for the lookup above is passed
			// exactly as read.
			return CreateParticipant(
				processId, participantId, participantType,  
				name.Trim(), description);
		}

		/// <summary>
		/// Finds a process variable id by its Name column only; Name_CHT and Name_EN are not
		/// searched.
		/// </summary>
		private Guid GetProcessVariantId(Guid processId, string  processVariantName)
		{
			string sql = @"
				SELECT Id
					FROM Wf_ProcesseVariants
					WHERE (Name = ?)
						AND (ProcessId = ?)
				";
			DbInfo dbInfo = new DbInfo();
			object id = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeNVarCharInParam("Name", processVariantName, 50),
				DbUtils.MakeGuidInParam("ProcessId", processId));
			return DbUtils.GetGuidValue(id);
		}

		/// <summary>
		/// Returns a user group id by exact group name.
		/// </summary>
		private Guid GetUserGroupId(string groupName)
		{
			string sql = @"
				SELECT Id
					FROM HRMS_UserGroups
						WHERE (Name = ?)
				";
			DbInfo dbInfo = new DbInfo();
			object id = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeNVarCharInParam("Account", groupName, 50));
			return DbUtils.GetGuidValue(id);
		}
		/// <summary>
		/// Returns a user id by exact account name.
		/// </summary>
		private Guid GetUserId(string accountName)
		{
			string sql = @"
				SELECT Id
					FROM HRMS_Users
						WHERE (Account = ?)
				";
			DbInfo dbInfo = new DbInfo();
			object id = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeNVarCharInParam("Account", accountName, 50));
			return DbUtils.GetGuidValue(id);
		}

		/// <summary>
		/// Finds a participant of the process by exact name, relying on Id being the first column
		/// selected by SELECT *. Callers compare the result with Guid.Empty.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		private Guid GetParticipantId(Guid processId, string participantName)
		{
			string sql = 
				@"
					SELECT * 
						FROM Wf_Participants 
							WHERE ProcessId = ?
								AND Name = ?
				";
			DbInfo dbInfo = new DbInfo();
			object id = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeGuidInParam("ProcessId", processId),
				DbUtils.MakeNVarCharInParam("Name", participantName, 50) );
			return DbUtils.GetGuidValue(id);
		}
		/// <summary>
		/// Reports true when a participant row with this id exists.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		private bool ExistsParticipant(Guid participantId)
		{
			string sql = @"
					SELECT count(*)
						FROM Wf_Participants 
							WHERE Id = ?
				";
			DbInfo dbInfo = new DbInfo();
			object count = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeGuidInParam("Id", participantId));
			return DbUtils.GetInt32Value(count) > 0;
		}

		/// <summary>
		/// Reports true when the process has at least one participant with this name.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		private bool ExistsParticipant(Guid processId, string participantName)
		{
			string sql = @"
					SELECT count(*)
						FROM Wf_Participants 
							WHERE ProcessId = ?
								AND Name = ?
				";
			DbInfo dbInfo = new DbInfo();
			object count = dbInfo.RunScalarCommand(sql, 
				DbUtils.MakeGuidInParam("ProcessId", processId),
				DbUtils.MakeNVarCharInParam("Name", participantName, 50) );
			return DbUtils.GetInt32Value(count) > 0;
		}

		/// <summary>
		/// Inserts a work item template for an activity under a new id, with a subject of up to 50
		/// characters and content as long text.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateWorkItemTemplate(Guid activityId, string subject, string content)
		{
			string sql = @"
					INSERT INTO Wf_WorkItemTemplates
						(Id, ActivityId, Subject, Content)
					VALUES (?, ?, ?, ?) "
				;
			Guid id = Guid.NewGuid();
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("ActivityId", activityId),
				DbUtils.MakeNVarCharInParam("Subject", subject, 50),
				DbUtils.MakeLongVarWCharInParam("Content", content) );
			return id;
		}

		/// <summary>
		/// Reads Subject and Content from the WorkItemTemplate element and delegates to the typed
		/// overload.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateWorkItemTemplate(Guid activityId, System.Xml.XmlNode node)
		{
			string subject, content;
			XmlUtils.GetValue(node, "Subject", out subject);
			XmlUtils.GetValue(node, "Content", out content);
			return CreateWorkItemTemplate(activityId, subject, content);
		}

		[System.EnterpriseServices.AutoComplete]
		public void DropWorkItemTemplate(Guid workItemId)
		{
			string sql = @"
					DELETE FROM Wf_WorkItemTemplates
							WHERE Id = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", workItemId));
		}

		/// <summary>
		/// Takes a comma-separated id list; empty entries are skipped and an invalid Guid throws
		/// partway through.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropWorkItemTemplate(string workItemIds)
		{
			foreach(string str in workItemIds.Split(','))
			{
				if( str != null && str.Length > 0 )
					DropWorkItemTemplate(new Guid(str));
			}
		}

		/// <summary>
		/// Inserts a condition under a new id with an expression of up to 1000 characters. The
		/// expression is stored as text and is not checked here.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateTransitionCondition(Guid transitionId, string name, 
			string validateExpress)
		{
			string sql = @"
					INSERT INTO Wf_TransitionConditions
						(	Id,Name,
							TransitionId,ValidateExpress )
					VALUES (?, ?, ?, ?) ";
			Guid id = Guid.NewGuid();
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id), 
				DbUtils.MakeNVarCharInParam("Name", name, 50), 
				DbUtils.MakeGuidInParam("TransitionId", transitionId), 
				DbUtils.MakeNVarCharInParam("ValidateExpress", validateExpress, 1000));
			return id;
		}

		/// <summary>
		/// Copies a condition's name and expression onto another transition under a new id.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CloneTransitionCondition(Guid source, Guid transition)
		{
			Guid id = Guid.NewGuid();

			string sql = 
				@"
				INSERT INTO Wf_TransitionConditions
					(Id, Name, TransitionId, ValidateExpress)
				SELECT ?, Name, ?, ValidateExpress
				FROM Wf_TransitionConditions
				WHERE Id= ? ";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id), 
				DbUtils.MakeGuidInParam("TransitionId", transition), 
				DbUtils.MakeGuidInParam("Id", source) );

			return id;
		}

		[System.EnterpriseServices.AutoComplete]
		public void DropTransitionCondition(Guid TransitionConditionid)
		{
			string sql = @"
					DELETE FROM Wf_TransitionConditions
							WHERE Id = ?
						";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", TransitionConditionid));
		}

		/// <summary>
		/// Takes a comma-separated id list, following the same skipping and throwing rules as the
		/// other string overloads.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropTransitionCondition(string transitionConditionids)
		{
			foreach(string str in transitionConditionids.Split(','))
			{
				if( str != null && str.Length > 0 )
					DropTransitionCondition(new Guid(str));
			}
		}

		/// <summary>
		/// Reads Name and ValidateExpress from a Condition element and delegates to the typed
		/// overload.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateTransitionCondition(Guid transitionId, System.Xml.XmlNode node)
		{
			string name = XmlUtils.GetString(node, "Name");
			string validateExpress = XmlUtils.GetString(node, "ValidateExpress");
			return CreateTransitionCondition(transitionId, name, validateExpress);
		}

		/// <summary>
		/// Inserts an activity variable under a new id, with its default value as long text.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateActivityVariant(Guid ActivityId, int DataType, 
			string Name, string DefaultValue)
		{
			string sql = @"
					INSERT INTO Wf_ActivityVaraints
						(Id, ActivityId, Name, DataType, DefaultValue)
					VALUES (?,?,?,?,?)
				";
			Guid id = Guid.NewGuid();
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("ActivityId", ActivityId),
				DbUtils.MakeNVarCharInParam("Name", Name, 50),
				DbUtils.MakeInt32InParam("DataType", DataType),
				DbUtils.MakeLongVarWCharInParam("DefaultValue", DefaultValue) );
			return id;
		}

		/// <summary>
		/// Copies one activity variable to another activity under a new id. CloneActivity calls it
		/// for each variable.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CloneActivityVariant(Guid source, Guid Activity)
		{
			Guid id = Guid.NewGuid();

			string sql = 
				@"
				INSERT INTO Wf_ActivityVaraints
					(Id, Name, ActivityId, DefaultValue, DataType)
				SELECT ?, Name, ?, DefaultValue, DataType
				FROM Wf_ActivityVaraints 
				WHERE Id= ? ";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id), 
				DbUtils.MakeGuidInParam("ActivityId", Activity), 
				DbUtils.MakeGuidInParam("Id", source) );

			return id;
		}

		[System.EnterpriseServices.AutoComplete]
		public void DropActivityVariant(Guid variantId)
		{
			string sql = @"
					DELETE FROM Wf_ActivityVaraints
						WHERE (Id = ?)
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", variantId));
		}

		/// <summary>
		/// The variable name is trimmed before it is stored, matching how activity names are
		/// handled.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateActivityVariant(Guid activityId, System.Xml.XmlNode node)
		{
			string name;
			XmlUtils.GetValue(node, "Name", out name);

			string defaultValue;
			int dataType;
			XmlUtils.GetValue(node, "DataType", out dataType);
			XmlUtils.GetValue(node, "DefaultValue", out defaultValue);

			return CreateActivityVariant(activityId, 
				dataType, name.Trim(), defaultValue);
		}

		/// <summary>
		/// Works as get-or-create by name. If the process already has a variable whose Name equals
		/// Name, that id is returned and the given DataType and DefaultValue are ignored. Otherwise
		/// the new row stores Name in Name, Name_CHT and Name_EN alike.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcessVariant(Guid ProcessId, int DataType, 
			string Name, string DefaultValue)
		{
			string sql="select top 1 * from Wf_ProcesseVariants where ProcessId =? and name=?";
			System.Data.DataTable dt;
			DbUtils.RunSelectCommand(sql, out dt,
				DbUtils.MakeGuidInParam("ProcessId", ProcessId),
				DbUtils.MakeNVarCharInParam("Name", Name, 50));
			if(dt.Rows.Count>0)
				return new Guid(dt.Rows[0]["Id"].ToString());
				
			sql = @"
					INSERT INTO Wf_ProcesseVariants
						(Id, ProcessId,DataType,Name,Name_CHT,Name_EN,DefaultValue)
					VALUES (?,?,?,?,?,?,?)
				";
			Guid id = Guid.NewGuid();
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("ProcessId", ProcessId),
				DbUtils.MakeInt32InParam("DataType", DataType),
				DbUtils.MakeNVarCharInParam("Name", Name, 50),
				DbUtils.MakeNVarCharInParam("Name_CHT", Name, 50),
				DbUtils.MakeNVarCharInParam("Name_EN", Name, 50),		
				DbUtils.MakeLongVarWCharInParam("DefaultValue", DefaultValue));
			return id;
		}
	
		/// <summary>
		/// An existing variable matches when any of Name, Name_CHT or Name_EN equals the given
		/// Name, because all three placeholders receive Name. In that case its id is returned and
		/// nothing is written.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcessVariant(Guid ProcessId, int DataType, 
			string Name,string Name_CHT,string Name_EN, string DefaultValue)
		{
			string sql="select top 1 * from Wf_ProcesseVariants where ProcessId =? and (name=? or Name_CHT=? or Name_EN=?)";
			System.Data.DataTable dt;
			DbUtils.RunSelectCommand(sql, out dt,
				DbUtils.MakeGuidInParam("ProcessId", ProcessId),
				DbUtils.MakeNVarCharInParam("Name", Name, 50),
				DbUtils.MakeNVarCharInParam("Name", Name, 50),
				DbUtils.MakeNVarCharInParam("Name", Name, 50));
			if(dt.Rows.Count>0)
				return new Guid(dt.Rows[0]["Id"].ToString());

			// Before inserting, it looks in Wf_serviceVariants, for services linked to this
			// process through HRMS_ServiceProcesses, for a row filtered by that Name. The row's
			// translations are preferred over the arguments.
			sql="Select Name,Name_CHT,Name_EN From Wf_serviceVariants \r\n"+
				"							Where  ServiceId In\r\n"+
				"							(select Distinct ServiceId from HRMS_ServiceProcesses where processId = ? and Name = ?)";
			DbUtils.RunSelectCommand(sql, out dt,
				DbUtils.MakeGuidInParam("ProcessId", ProcessId),
				DbUtils.MakeNVarCharInParam("Name", Name, 50));

			sql = @"
					INSERT INTO Wf_ProcesseVariants
						(Id, ProcessId,DataType,Name,Name_CHT,Name_EN,DefaultValue)
					VALUES (?,?,?,?,?,?,?)
				";
			Guid id = Guid.NewGuid();
			// If a service row is found, its Name_CHT and Name_EN are stored and the arguments are
			// ignored. Only when none is found are the Name_CHT and Name_EN arguments used.
			if(dt.Rows.Count>0)//从服务的变量取Name_CHT
				DbUtils.RunCommand(sql, DbUtils.MakeGuidInParam("Id", id),
					DbUtils.MakeGuidInParam("ProcessId", ProcessId),
					DbUtils.MakeInt32InParam("DataType", DataType),
					DbUtils.MakeNVarCharInParam("Name", Name, 50),
					DbUtils.MakeNVarCharInParam("Name_CHT", dt.Rows[0]["Name_CHT"].ToString(), 50),
					DbUtils.MakeNVarCharInParam("Name_EN", dt.Rows[0]["Name_EN"].ToString(), 50),		
					DbUtils.MakeLongVarWCharInParam("DefaultValue", DefaultValue));
			else
				DbUtils.RunCommand(sql, DbUtils.MakeGuidInParam("Id", id),
					DbUtils.MakeGuidInParam("ProcessId", ProcessId),
					DbUtils.MakeInt32InParam("DataType", DataType),
					DbUtils.MakeNVarCharInParam("Name", Name, 50),
					DbUtils.MakeNVarCharInParam("Name", Name_CHT, 50),
					DbUtils.MakeNVarCharInParam("Name", Name_EN, 50),		
					DbUtils.MakeLongVarWCharInParam("DefaultValue", DefaultValue));

			return id;
		}
		/// <summary>
		/// Follows the same logic as the overload above, but every lookup and the insert go through
		/// DbUtils with connInfo, so the variable is read and written on that connection instead of
		/// through the inherited RunCommand.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcessVariant(string connInfo,Guid ProcessId, int DataType, 
			string Name,string Name_CHT,string Name_EN, string DefaultValue)
		{
			string sql="select top 1 * from Wf_ProcesseVariants where ProcessId =? and (name=? or Name_CHT=? or Name_EN=?)";
			System.Data.DataTable dt;
			DbUtils.RunSelectCommand(sql,connInfo, out dt,
				DbUtils.MakeGuidInParam("ProcessId", ProcessId),
				DbUtils.MakeNVarCharInParam("Name", Name, 50),
				DbUtils.MakeNVarCharInParam("Name", Name, 50),
				DbUtils.MakeNVarCharInParam("Name", Name, 50));
			if(dt.Rows.Count>0)
				return new Guid(dt.Rows[0]["Id"].ToString());

			sql="Select Name,Name_CHT,Name_EN From Wf_serviceVariants \r\n"+
				"							Where  ServiceId In\r\n"+
				"							(select Distinct ServiceId from HRMS_ServiceProcesses where processId = ? and Name = ?)";
			DbUtils.RunSelectCommand(sql,connInfo, out dt,
				DbUtils.MakeGuidInParam("ProcessId", ProcessId),
				DbUtils.MakeNVarCharInParam("Name", Name, 50));

			sql = @"
					INSERT INTO Wf_ProcesseVariants
						(Id, ProcessId,DataType,Name,Name_CHT,Name_EN,DefaultValue)
					VALUES (?,?,?,?,?,?,?)
				";
			Guid id = Guid.NewGuid();
			if(dt.Rows.Count>0)//从服务的变量取Name_CHT
				DbUtils.RunCommand(sql,connInfo, DbUtils.MakeGuidInParam("Id", id),
					DbUtils.MakeGuidInParam("ProcessId", ProcessId),
					DbUtils.MakeInt32InParam("DataType", DataType),
					DbUtils.MakeNVarCharInParam("Name", Name, 50),
					DbUtils.MakeNVarCharInParam("Name_CHT", dt.Rows[0]["Name_CHT"].ToString(), 50),
					DbUtils.MakeNVarCharInParam("Name_EN", dt.Rows[0]["Name_EN"].ToString(), 50),		
					DbUtils.MakeLongVarWCharInParam("DefaultValue", DefaultValue));
			else
				DbUtils.RunCommand(sql,connInfo, DbUtils.MakeGuidInParam("Id", id),
					DbUtils.MakeGuidInParam("ProcessId", ProcessId),
					DbUtils.MakeInt32InParam("DataType", DataType),
					DbUtils.MakeNVarCharInParam("Name", Name, 50),
					DbUtils.MakeNVarCharInParam("Name", Name_CHT, 50),
					DbUtils.MakeNVarCharInParam("Name", Name_EN, 50),		
					DbUtils.MakeLongVarWCharInParam("DefaultValue", DefaultValue));

			return id;
		}
		/// <summary>
		/// Copies a process variable, all three names included, to another process under a new id.
		/// CloneProcessRows calls it for each source variable.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CloneProcessVariant(Guid source, Guid process)
		{
			Guid id = Guid.NewGuid();

			string sql = 
				@"
				INSERT INTO Wf_ProcesseVariants
					(Id, Name,Name_CHT,Name_EN,ProcessId, DefaultValue, DataType)
				SELECT ?, Name,Name_CHT,Name_EN,?, DefaultValue, DataType
				FROM Wf_ProcesseVariants 
				WHERE Id= ? ";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id), 
				DbUtils.MakeGuidInParam("ProcessId", process), 
				DbUtils.MakeGuidInParam("Id", source) );

			return id;
		}

		[System.EnterpriseServices.AutoComplete]
		public void DropProcessVariant(Guid variantId)
		{
			string sql = @"
					DELETE FROM Wf_ProcesseVariants
						WHERE (Id = ?)
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", variantId));
		}

		/// <summary>
		/// The name is passed untrimmed to the get-or-create overload, so a Variant element that
		/// repeats an existing name reuses that row.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcessVariant(Guid processId, System.Xml.XmlNode node)
		{
			string name;
			XmlUtils.GetValue(node, "Name", out name);

			string defaultValue;
			int dataType;
			XmlUtils.GetValue(node, "DataType", out dataType);
			XmlUtils.GetValue(node, "DefaultValue", out defaultValue);

			return CreateProcessVariant(processId, 
				dataType, name, defaultValue);
		}

		/// <summary>
		/// Adds a variable to a service, with IsAllowChange fixed at 1 and the single Name written
		/// to all three name columns.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcessServiceVariant(Guid ServiceId, int DataType, string Name, string DefaultValue)
		{
			string sql = @"
					INSERT INTO Wf_serviceVariants
						(Id, ServiceId,  DataType,Name,Name_CHT,Name_EN, DefaultValue,IsAllowChange)
					VALUES (?,?,?,?,?,?,?,1)
				";
			Guid id = Guid.NewGuid();
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("ServiceId", ServiceId),
				DbUtils.MakeInt32InParam("DataType", DataType),
				DbUtils.MakeNVarCharInParam("Name", Name, 50),
				DbUtils.MakeNVarCharInParam("Name_CHT", Name, 50),
				DbUtils.MakeNVarCharInParam("Name_EN", Name, 50),		
				DbUtils.MakeLongVarWCharInParam("DefaultValue", DefaultValue));
			return id;
		}
		/// <summary>
		/// Copies every variable of one service to another, each under a new id. The copies are
		/// stored with IsAllowChange 0, whatever the source held. NULL text columns become empty
		/// strings through DBNull's ToString.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void CloneProcessServiceVariant(Guid  sourceServiceId,Guid newServiceId)
		{
			DbInfo dbInfo = new DbInfo();
			string sql=@"SELECT *
								FROM Wf_serviceVariants 
									WHERE ServiceId=?";
			System.Data.DataTable dt;
			dbInfo.RunSelectCommand(sql,out dt,
				DbUtils.MakeGuidInParam("ServiceId", sourceServiceId));
			string sqlInsert = @"
				INSERT INTO Wf_serviceVariants
					(Id, Name,Name_CHT,Name_EN, ServiceId, DefaultValue, DataType,IsAllowChange)
					VALUES (?,?,?,?,?,?,?,0)";
			for(int i=0;i!=dt.Rows.Count;i++)
			{
				Guid newId = Guid.NewGuid();
				string Name = dt.Rows[i]["Name"].ToString();
				string Name_CHT = dt.Rows[i]["Name_CHT"].ToString();
				string Name_EN = dt.Rows[i]["Name_EN"].ToString();
				string DefaultValue = dt.Rows[i]["DefaultValue"].ToString();
				// DataType is parsed again from text, so a NULL DataType gives an empty string and
				// int.Parse throws FormatException.
				int DataType = int.Parse(dt.Rows[i]["DataType"].ToString());

				RunCommand(sqlInsert, 
					DbUtils.MakeGuidInParam("Id", newId),			
					DbUtils.MakeNVarCharInParam("Name",	Name,	50),
					DbUtils.MakeNVarCharInParam("Name_CHT",	Name_CHT,	50),
					DbUtils.MakeNVarCharInParam("Name_EN",	Name_EN,	50),
					DbUtils.MakeGuidInParam("ServiceId", newServiceId),		
					DbUtils.MakeLongVarWCharInParam("DefaultValue",		DefaultValue),
					DbUtils.MakeInt32InParam("DataType",DataType));
			}
		}

		[System.EnterpriseServices.AutoComplete]
		public void DropProcessServiceVariant(Guid VariantId)
		{
			string sql = @"
					DELETE FROM Wf_serviceVariants
						WHERE (Id = ?)
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", VariantId));
		}

		/// <summary>
		/// Reads Name, DataType and DefaultValue from the element. The name is passed untrimmed.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcessServiceVariant(Guid ServiceId, System.Xml.XmlNode node)
		{
			string name;
			XmlUtils.GetValue(node, "Name", out name);

			string defaultValue;
			int dataType;
			XmlUtils.GetValue(node, "DataType", out dataType);
			XmlUtils.GetValue(node, "DefaultValue", out defaultValue);

			return CreateProcessServiceVariant(ServiceId, 
				dataType, name, defaultValue);
		}

		/// <summary>
		/// Links a process to a service for one owner, writing the same four columns as
		/// CreateServiceProcess.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void CreateProcessOwner(Guid serviceId, Guid processId, Guid ownerId, int ownerType)
		{
			string sql = @"
					INSERT INTO HRMS_ServiceProcesses
					(serviceId,processId,ownerId,ownerType)
					VALUES (?,?,?,?)";
			RunCommand(sql, DbUtils.MakeGuidInParam("serviceId", serviceId),
				DbUtils.MakeGuidInParam("processId", processId),
				DbUtils.MakeGuidInParam("ownerId", ownerId),
				DbUtils.MakeInt32InParam("ownerType", ownerType) );
		}

		/// <summary>
		/// Removes every link of that owner under that service, whatever process or owner type the
		/// link names.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DeleteProcessOwner(Guid ownerId, Guid serviceId)
		{
			string sql= @"
			Delete from HRMS_ServiceProcesses
				where (ownerId = ?) and ( serviceId = ?)";
			RunCommand(sql,
				DbUtils.MakeGuidInParam("ownerId", ownerId),
				DbUtils.MakeGuidInParam("serviceId", serviceId));
		}
		
		//修改流程Owner
		public void UpdateProcessOwnerType(string ownerType,Guid processId)
		{
			// ownerType is written to the process row as text of up to 50 characters, unlike the
			// integer OwnerType stored in HRMS_ServiceProcesses.
			string sql = @"
			UPDATE Wf_processes 
				SET ownerType = ?
					WHERE Id = ?
				";
			RunCommand(sql,
				DbUtils.MakeNVarCharInParam("ownerType", ownerType,50),
				DbUtils.MakeGuidInParam("Id", processId) );	

		}

		[System.EnterpriseServices.AutoComplete]
		public Guid CreateProcessCategory(string name, string desc)
		{
			string sql = @"
						INSERT INTO Wf_ProcessCategories
							(Id, Name, Description)
						VALUES (?,?,?)
				";
			Guid id = Guid.NewGuid();
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeNVarCharInParam("Name", name, 50),
				DbUtils.MakeNVarCharInParam("Description", desc, 500) );
			return id;
		}

		/// <summary>
		/// Memberships are deleted before the category, so no member row is left pointing at a
		/// category that no longer exists.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropProcessCategory(Guid catId)
		{
			string sql = @"
					DELETE FROM Wf_ProcessGagoryMembers
						WHERE CategoryId = ?
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("CategoryId", catId));

			sql = @"
					DELETE FROM Wf_ProcessCategories
						WHERE Id = ?
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("ID", catId));
		}

		/// <summary>
		/// Adds one membership row. An existing pair is not checked for first.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void AddProcessToCategory(Guid category, Guid process)
		{
			string sql = @"
					INSERT INTO Wf_ProcessGagoryMembers
						(CategoryId, ProcessId)
					VALUES (?,?)
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("CategoryId", category),
				DbUtils.MakeGuidInParam("ProcessId", process) );
		}
		[System.EnterpriseServices.AutoComplete]
		public void RemoveProcessFromCategory(Guid category, Guid process)
		{
			string sql = @"
					DELETE FROM Wf_ProcessGagoryMembers
					WHERE CategoryId = ? and ProcessId =?
					";
			RunCommand(sql, DbUtils.MakeGuidInParam("CategoryId", category),
				DbUtils.MakeGuidInParam("ProcessId", process) );
		}

		/// <summary>
		/// 新建服务分类
		/// </summary>
		/// <param name="name">分类名</param>
		/// <param name="desc">描述</param>
		/// <param name="handler">处理器</param>
		/// <returns></returns>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateService(string name, string desc, int handler)
		{
			// HandlerID is stored exactly as given, and the new Guid is returned to the caller.
			string sql = @"
						INSERT INTO HRMS_Services
							(Id,Name,Description,HandlerID )
						VALUES (?,?,?,?)
				";
			Guid id = Guid.NewGuid();
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeNVarCharInParam("Name", name, 50),
				DbUtils.MakeNVarCharInParam("Description", desc, 500),
				DbUtils.MakeInt32InParam("HandlerID", handler));
			return id;
		}
		/// <summary>
		/// 修改服务分类
		/// </summary>
		/// <param name="name">分类名</param>
		/// <param name="desc">描述</param>
		[System.EnterpriseServices.AutoComplete]
		public void UpdateService(Guid serviceId, string name, string desc)
		{
			// Changes only the name and description; HandlerID and IsBuildIn keep their values.
			string sql = @"
						UPDATE HRMS_Services
							Set Name = ? , Description=? 
						WHERE Id = ?
				";
			RunCommand(sql, 
				DbUtils.MakeNVarCharInParam("Name", name, 50),
				DbUtils.MakeNVarCharInParam("Description", desc, 500),
				DbUtils.MakeGuidInParam("Id",serviceId));
		}

		/// <summary>
		/// 删除服务分类
		/// </summary>
		/// <param name="catId"></param>
		[System.EnterpriseServices.AutoComplete]
		public void DropService(Guid catId)
		{
			string sql;
			DbInfo dbInfo = new DbInfo();

			// A service that rows of t_Wf_DefProcess still use cannot be dropped. The count of
			// those rows is placed between two resource strings in the ApplicationException; for
			// example, 3 referencing rows give the first text, then 3, then the second text.
			sql = @"
					SELECT count(FName)
						FROM t_Wf_DefProcess
							WHERE FServiceID = ? ";
			int n = (int)dbInfo.RunScalarCommand(sql,DbUtils.MakeGuidInParam("Id", catId)) ;
			if (n>0)   
			{
				throw new ApplicationException(Kingdee.ERP.HRMS.Common.HRResource.GetResource("509952",typeof(Kingdee.ERP.HRMS.Base.Workflow.WorkflowEnactmentRuleService))+n+Kingdee.ERP.HRMS.Common.HRResource.GetResource("509953",typeof(Kingdee.ERP.HRMS.Base.Workflow.WorkflowEnactmentRuleService)));
			}
			sql = @"
							SELECT IsBuildIn 
								FROM HRMS_Services
							WHERE Id = ? ";
			// Built-in services, where IsBuildIn is non-zero, are refused as well. Both checks
			// unbox the scalar straight to int, so the id must name an existing service.
			int IsBuildIn=(int)dbInfo.RunScalarCommand(sql,DbUtils.MakeGuidInParam("Id", catId));
			if(IsBuildIn!=0)
				throw new ApplicationException(Kingdee.ERP.HRMS.Common.HRResource.GetResource("509954",typeof(Kingdee.ERP.HRMS.Base.Workflow.WorkflowEnactmentRuleService)));
			
			// One batch deletes the service's variables and then the service. Both placeholders
			// receive the same id, so the parameter order does not matter here.
			sql = @"
				Delete from Wf_serviceVariants
				where (ServiceId = ?)
				Delete from  HRMS_Services
				where (Id = ?) 
				";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", catId),DbUtils.MakeGuidInParam("ServiceId", catId));
		}
		/// <summary>
		/// Each id is checked and dropped separately, so a blocked or built-in service throws after
		/// the earlier services in the list were already removed.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropService(string ids)
		{
			foreach(string str in ids.Split(','))
			{
				if( str != null && str.Length > 0 )
					DropService(new Guid(str));
			}
		}
		/// <summary>
		/// 创建服务流程
		/// </summary>
		/// <param name="serviceId">ServiceId</param>
		/// <param name="processId">ProcessId</param>
		/// <param name="ownerId">ownerId</param>
		/// <param name="ownerType">ownerType</param>
		[System.EnterpriseServices.AutoComplete]
		public void CreateServiceProcess(Guid serviceId, Guid processId, Guid ownerId, int ownerType)
		{			
			// Inserts a service-process link with the same columns that CreateProcessOwner writes.
			string sql = @"
				INSERT INTO HRMS_ServiceProcesses
					(ServiceId, ProcessId, OwnerId, OwnerType)
				VALUES (?,?,?,?)
				";
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("ServiceId", serviceId),
				DbUtils.MakeGuidInParam("ProcessId", processId),
				DbUtils.MakeGuidInParam("OwnerId", ownerId),
				DbUtils.MakeInt32InParam("OwnerType", ownerType) );
		}
		
		[System.EnterpriseServices.AutoComplete]
		public void UpdateServiceProcess(Guid serviceId, Guid processId, Guid ownerId, int ownerType)
		{
			// Repoints the process of the link identified by service, owner and owner type. If no
			// link matches all three exactly, nothing changes.
			string sql = @"
				UPDATE HRMS_ServiceProcesses
				SET ProcessId = ?
				Where ServiceId =? 
					and OwnerId=? and OwnerType=?
				";
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("ProcessId", processId),
				DbUtils.MakeGuidInParam("ServiceId", serviceId),
				DbUtils.MakeGuidInParam("OwnerId", ownerId),
				DbUtils.MakeInt32InParam("OwnerType", ownerType) );
		}
		/// <summary>
		/// 批量修改服务流程
		/// </summary>
		/// <param name="oldProcessIds">当前老的相关询的id</param>
		/// <param name="newProcessId">最后一次的相关询id</param>
		[System.EnterpriseServices.AutoComplete]
		public void UpdateProcess(Guid[] oldProcessIds, Guid newProcessId)
		{
			// Builds one placeholder per old id and puts them into the IN list. For three ids the
			// text becomes IN (?,?,?), and the parameter array holds newProcessId followed by the
			// three ids, matching the placeholder order. An empty array leaves the list empty, so
			// callers pass at least one id.
			string strInsertID="";
			System.Collections.ArrayList prms = new System.Collections.ArrayList();
			prms.Add(DbUtils.MakeGuidInParam("@ProcessId", newProcessId));
			foreach(Guid g in oldProcessIds)
			{
				if(strInsertID!="")strInsertID+=",";
				strInsertID+="?";
				prms.Add(DbUtils.MakeGuidInParam("ID", g));
			}

			string sql = @"
					UPDATE HRMS_ServiceProcesses
						SET ProcessId = ?
							WHERE ProcessId IN (@ID)
					";
			sql=sql.Replace("@ID",strInsertID);
			DbUpdate dbUpdate = new DbUpdate();
			dbUpdate.RunCommand(sql, (System.Data.IDbDataParameter[])prms.ToArray(typeof(System.Data.IDbDataParameter)) );
		}
		
		#region 申请数据操作===============================================
	
		/// <summary>
		/// Inserts the main application record for a process instance and returns its new id. Only
		/// the date part of beginTime is stored, so a time of 14:30 on a given day is stored as
		/// midnight of that day.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateServiceData(Guid processIns,Guid serviceId, Guid applicantId, 
			DateTime beginTime, string location, int status, Guid dataId)
		{
			string sql = @"
				INSERT INTO HRMS_ServiceDatas_Main
					(Id, ProcInstId, ServiceId, ApplicantId, BeginTime, Location, Status, DataId)
				VALUES (?,?,?,?,?,?,?,?)
				";
			Guid id = Guid.NewGuid();
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("ProcInstId", processIns),
				DbUtils.MakeGuidInParam("ServiceId", serviceId), 
				DbUtils.MakeGuidInParam("ApplicantId", applicantId), 
				DbUtils.MakeDateTimeInParam("ApplicantId", beginTime.Date), 
				DbUtils.MakeNVarCharInParam("Location", location, 50), 
				DbUtils.MakeInt32InParam("Status", status),
				DbUtils.MakeGuidInParam("DataId", dataId));
			return id;
		}

		/// <summary>
		/// Deletes each detail row of the record through DropServiceDataDetail, then the main row.
		/// The detail ids are cast directly to Guid, so the Id column must come back as a Guid
		/// value.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropServiceData(Guid serviceDataId)
		{
			string sql = @"
					SELECT ID FROM HRMS_ServiceDatas_Detail
							WHERE MainDataId = ?
						";
			DbInfo dbInfo = new DbInfo();
			System.Data.DataTable dt;
			dbInfo.RunSelectCommand(sql, out dt, 
				DbUtils.MakeGuidInParam("MainDataId", serviceDataId) );
			for(int i=0; i<dt.Rows.Count; i++)
			{
				DropServiceDataDetail((Guid)dt.Rows[i][0]);
			}

			sql = @"
				Delete from  HRMS_ServiceDatas_Main
				where 	Id = ?
				";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", serviceDataId));
		}

		[System.EnterpriseServices.AutoComplete]
		public void DropServiceData(string serviceDataIds)
		{
			foreach(string str in serviceDataIds.Split(','))
			{
				if( str != null && str.Length > 0 )
					DropServiceData(new Guid(str));
			}
		}

		/// <summary>
		/// Overwrites the status of one main record; the value is not checked.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void SetServiceDataStatus(Guid serviceDataId, int status)
		{
			string sql = @"
					UPDATE HRMS_ServiceDatas_Main
						SET Status = ?
							WHERE Id = ?
					";
			RunCommand(sql, DbUtils.MakeInt32InParam("Status", status),
				DbUtils.MakeGuidInParam("Id", serviceDataId));
		}

		/// <summary>
		/// Records one step of an application under a new id. The activity is stored as NodeId and
		/// operationDataId as OperationRowId, with feedback of up to 500 characters and a table
		/// name of up to 50.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public Guid CreateServiceDataDetail(Guid mainData, Guid activity, Guid actorId,
			int sequence, string feedback, int nodeStatus, string operationTable, 
			Guid operationDataId)
		{
			string sql = @"
				INSERT INTO HRMS_ServiceDatas_Detail
					(Id, MainDataId, NodeId, ActorId, Sequence, Feedback, NodeStatus, OperationTable, 
					OperationRowId)
				VALUES (?,?,?,?,?,?,?,?,?)
				";
			Guid id = Guid.NewGuid();
			RunCommand(sql, 
				DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("MainDataId", mainData), 
				DbUtils.MakeGuidInParam("NodeId", activity), 
				DbUtils.MakeGuidInParam("ActorId", actorId), 
				DbUtils.MakeInt32InParam("Sequence", sequence), 
				DbUtils.MakeNVarCharInParam("Feedback", feedback, 500),
				DbUtils.MakeInt32InParam("NodeStatus", nodeStatus),
				DbUtils.MakeNVarCharInParam("OperationTable", operationTable, 50),
				DbUtils.MakeGuidInParam("OperationRowId", operationDataId));
			return id;
		}

		[System.EnterpriseServices.AutoComplete]
		public void DropServiceDataDetail(Guid serviceDataDetail)
		{
			string sql = @"
				Delete from  HRMS_ServiceDatas_Detail
				where 	Id = ?
				";
			RunCommand(sql, DbUtils.MakeGuidInParam("Id", serviceDataDetail));
		}
		/// <summary>
		/// Takes a comma-separated id list; empty entries are skipped and an invalid Guid throws
		/// after earlier rows were deleted.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void DropServiceDataDetail(string serviceDataDetailIds)
		{
			foreach(string str in serviceDataDetailIds.Split(','))
			{
				if( str != null && str.Length > 0 )
					DropServiceDataDetail(new Guid(str));
			}
		}
		/// <summary>
		/// Rewrites the feedback, status and operation reference of one detail row. MainDataId,
		/// NodeId, ActorId and Sequence keep their values.
		/// </summary>
		[System.EnterpriseServices.AutoComplete]
		public void UpdateServiceDataDetail(Guid serviceDataDetailId, string feedback, int nodeStatus, 
			string operationTable, Guid operationRowId)
		{
			string sql = @"
					UPDATE HRMS_ServiceDatas_Detail
						SET Feedback = ?, NodeStatus = ?, 
							OperationTable = ?, OperationRowId = ?
						WHERE Id = ?
				";
			RunCommand(sql, DbUtils.MakeNVarCharInParam("Feedback", feedback, 500),
				DbUtils.MakeInt32InParam("NodeStatus", nodeStatus),
				DbUtils.MakeNVarCharInParam("OperationTable", operationTable, 50),
				DbUtils.MakeGuidInParam("OperationRowId", operationRowId),
				DbUtils.MakeGuidInParam("Id", serviceDataDetailId));
		}
		#endregion
	}
}

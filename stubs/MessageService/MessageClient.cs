// Stand-in for the client of the message web service, which is not in the repository: instead of calling the
// service it stores each message as one row per receiver in the table Message (db/workflow/30-tasks.sql) of the
// given database, where the receiver's message list finds it.
using System;
using Goodway.Data;

namespace Goodway.WebService
{
	/// <summary>消息服务的客户端</summary>
	public class MessageClient
	{
		/// <summary>发送消息：receiverIds 为逗号分隔的用户 Id；senderId 为空时以 userId 为发件人</summary>
		public static void EasySendNewMessage(DbAccess db, string title, string senderId, string receiverIds, string content,
			string priority, string replyMode, string sendMode, string userId, string userName, string attachment)
		{
			string sender = string.IsNullOrEmpty(senderId) ? userId : senderId;
			string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			foreach (string receiver in (receiverIds ?? "").Split(','))
			{
				if (receiver.Trim() == "") continue;
				db.ExecSql("INSERT INTO Message (Id, Title, SenderId, SenderName, ReceiverId, Content, Priority, ReplyMode, SendMode, Attachment, SendTime, State) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, 'New')",
					IdFactory.Get("System.Message"), title ?? "", sender ?? "", userName ?? "", receiver.Trim(), content ?? "", priority ?? "", replyMode ?? "", sendMode ?? "", attachment ?? "", now);
			}
		}
	}
}

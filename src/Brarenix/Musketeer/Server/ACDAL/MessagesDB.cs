using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The system messages (system events): what the server and the operators did. The date is a
	/// real column (ticks), so that messages can be read and deleted by date.
	/// </summary>
	public class MessagesDB : BaseDB<MessagesDB>
	{
		protected override string[] Schema
		{
			get
			{
				return new[]
				{
					EntityTable("Messages", "dtDate INTEGER NOT NULL", "IdPanel INTEGER NOT NULL"),
					"CREATE INDEX IF NOT EXISTS IX_Messages_dtDate ON Messages (dtDate)"
				};
			}
		}

		/// <summary>
		/// Raised after a message was written, with the message.
		/// </summary>
		public event EventHandler<SystemEventArgs> MessageInserted;

		/// <summary>
		/// Writes a message; one without a date gets now. Raises MessageInserted.
		/// </summary>
		public void InsertMessage(MessageInfo info)
		{
			if (info.dtDate == default(DateTime))
				info.dtDate = DateTime.Now;
			Save("Messages", info, "dtDate", info.dtDate.Ticks, "IdPanel", info.IdPanel);
			MessageInserted?.Invoke(this, new SystemEventArgs(info, info.ID));
		}

		/// <summary>
		/// Writes a message of the server itself: the action in the current language and in
		/// English, dated now.
		/// </summary>
		public void InsertMessageForm(string action, string actioneng)
		{
			InsertMessage(new MessageInfo { tEvent = action ?? string.Empty, tEventEng = actioneng ?? string.Empty, dtDate = DateTime.Now });
		}

		/// <summary>
		/// Writes a message of an action on an entity, with its description, in the current language
		/// and in English, for a panel (0 for none), dated now.
		/// </summary>
		public void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl)
		{
			InsertMessageForm(action, actioneng, entitiy, entitiyeng, desc, desceng, pnl, string.Empty, 0, string.Empty, string.Empty, string.Empty);
		}

		/// <summary>
		/// Writes a message of an action on an entity as the 7-argument form does, with the operator
		/// who did it (name and id), the location and details.
		/// </summary>
		public void InsertMessageForm(string action, string actioneng, string entitiy, string entitiyeng, string desc, string desceng, int pnl, string op, int idop, string location, string details, string detailseng)
		{
			InsertMessage(new MessageInfo
			{
				tEvent = action ?? string.Empty,
				tEventEng = actioneng ?? string.Empty,
				tEntity = entitiy ?? string.Empty,
				tEntityEng = entitiyeng ?? string.Empty,
				tDesc = desc ?? string.Empty,
				tDescEng = desceng ?? string.Empty,
				IdPanel = pnl,
				tOperator = op ?? string.Empty,
				IdUser = idop,
				tLocation = location ?? string.Empty,
				tDetails = details ?? string.Empty,
				tDetailsEng = detailseng ?? string.Empty,
				dtDate = DateTime.Now
			});
		}

		/// <summary>
		/// Writes the message of a download to a panel: the action, whether it succeeded, and its
		/// description.
		/// </summary>
		public void InsertMessageDownload(bool success, string act, string acteng, string desc, int pnlid)
		{
			InsertMessage(new MessageInfo
			{
				tEvent = act ?? string.Empty,
				tEventEng = acteng ?? string.Empty,
				tDesc = desc ?? string.Empty,
				tDescEng = desc ?? string.Empty,
				IdPanel = pnlid,
				bSucceed = success,
				dtDate = DateTime.Now
			});
		}

		/// <summary>
		/// The messages dated from from to to (both included), in date order.
		/// </summary>
		public MessageInfo[] GetSystemEventsByDate(DateTime from, DateTime to)
		{
			return Query(r => (MessageInfo)Deserialize((byte[])r["Data"]),
				"SELECT Data FROM Messages WHERE dtDate >= @p0 AND dtDate <= @p1 ORDER BY dtDate, ID", from.Ticks, to.Ticks).ToArray();
		}

		/// <summary>
		/// The number of messages of a panel whose action, in English, is tActionEng (any case).
		/// </summary>
		public int GetMessagesCountSDCard(string tActionEng, int IdPanel)
		{
			return Select<MessageInfo>("Messages", "IdPanel = @p0", IdPanel)
				.Count(m => string.Equals(m.tEventEng, tActionEng, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Deletes the messages dated before dt, or every message when hasdate is false.
		/// </summary>
		public void DeleteMessage(bool hasdate, DateTime dt)
		{
			if (hasdate)
				Delete("Messages", "dtDate < @p0", dt.Ticks);
			else
				Delete("Messages", "1 = 1");
		}
	}
}

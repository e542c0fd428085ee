using System;
using System.Linq;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The links of the panels: what a panel does on an event of a source, and whether the event
	/// raises an alarm.
	/// </summary>
	public class LinksPanelDB : BaseDB<LinksPanelDB>
	{
		protected override string[] Schema
		{
			get { return new[] { EntityTable("LinksPanel", "IdPanel INTEGER NOT NULL") }; }
		}

		public override int GetFreeID()
		{
			return FreeId("LinksPanel");
		}

		public LinksPanelInfo[] GetLinksPanel()
		{
			return Select<LinksPanelInfo>("LinksPanel");
		}

		public LinksPanelInfo GetLinksPanelById(int id)
		{
			return SelectById<LinksPanelInfo>("LinksPanel", id);
		}

		/// <summary>
		/// The links of a panel whose source is the code source.
		/// </summary>
		public LinksPanelInfo[] GetLinksPanelBySource(int idPanel, byte source)
		{
			return Select<LinksPanelInfo>("LinksPanel", "IdPanel = @p0", idPanel).Where(l => l.wSource == source).ToArray();
		}

		/// <summary>
		/// Stores a changed link.
		/// </summary>
		public void UpdateLinksPanel(LinksPanelInfo info)
		{
			Save("LinksPanel", info, "IdPanel", info.IdPanel);
		}

		public void DeleteLinksPanel(int id)
		{
			Delete("LinksPanel", "ID = @p0", id);
		}

		/// <summary>
		/// Deletes the links of a deleted panel.
		/// </summary>
		internal void DeleteLinksPanelByPanel(int idPanel)
		{
			Delete("LinksPanel", "IdPanel = @p0", idPanel);
		}

		private LinksPanelInfo[] GetAlarms(int iSource, int iEvent, int iPanel)
		{
			return Select<LinksPanelInfo>("LinksPanel", "IdPanel = @p0", iPanel).Where(l => l.bAlarm && l.wSource == iSource && (int)l.eEvent == iEvent).ToArray();
		}

		/// <summary>
		/// Whether a link of the panel raises an alarm on this event of this source.
		/// </summary>
		public bool IsAlarmAlreadyDefine(int iSource, int iEvent, int iPanel)
		{
			return GetAlarms(iSource, iEvent, iPanel).Any();
		}

		/// <summary>
		/// Whether the link iIdLink is the one that raises an alarm on this event of this source.
		/// </summary>
		public bool IsAlarmDefineInCurrentLink(int iIdLink, int iSource, int iEvent, int iPanel)
		{
			return GetAlarms(iSource, iEvent, iPanel).Any(l => l.ID == iIdLink);
		}

		/// <summary>
		/// The link that raises an alarm event: of its panel and source, whose event is the alarm's
		/// sub-type; or null.
		/// </summary>
		public LinksPanelInfo GetLinkPanelByAlarmEvent(EventPanelInfo info)
		{
			return GetAlarms(info.iEventSource, info.iEventSubType, info.IdPanel).FirstOrDefault();
		}
	}
}

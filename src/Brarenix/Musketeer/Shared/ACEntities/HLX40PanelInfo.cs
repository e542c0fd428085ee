using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An HLX40 panel: its status is asked for the whole panel, a remote activation names a zone only, and its enrolment
	/// has an expanders section.
	/// </summary>
	[Serializable]
	public class HLX40PanelInfo : AbstractHlxPanelInfo
	{
		public AbstractHlxCommunicationInfo commInfo = new AbstractHlxCommunicationInfo();

		public HlxSecurityInfo securityInfo = new HlxSecurityInfo();

		public HlxEnrollmentInfo enrollmentInfo = new HlxEnrollmentInfo();
	}
}

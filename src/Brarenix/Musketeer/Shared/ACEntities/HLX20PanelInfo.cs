using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// An HLX20 panel: its status is asked per partition (1 to 4), and its enrolment has no expanders section.
	/// </summary>
	[Serializable]
	public class HLX20PanelInfo : AbstractHlxPanelInfo
	{
		public AbstractHlxCommunicationInfo commInfo = new AbstractHlxCommunicationInfo();

		public HlxSecurityInfo securityInfo = new HlxSecurityInfo();

		public HlxEnrollmentInfo enrollmentInfo = new HlxEnrollmentInfo();
	}
}

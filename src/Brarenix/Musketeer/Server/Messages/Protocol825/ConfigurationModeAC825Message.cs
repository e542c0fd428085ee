/*
 * Builds the command that switches a panel into or out of configuration mode and expects ACK as
 * the reply.
 */
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Utilized by the data access layer.")]
	internal sealed class ConfigurationModeAC825Message : BaseAc825ProtocolMessage
	{
		internal bool StartMode { get; private set; }
		
		public ConfigurationModeAC825Message(int id, int netid, int pnlid, bool start) : base(id, netid, pnlid)
		{
			Command = AC215Commands.CONFIGURATION_MODE;
			ExpectedResponse = AC215Commands.ACK;
			// Two-byte payload: Data[0] is 1 to start and 0 to end the mode, and Data[1] stays
			// zero. StartMode keeps the same flag for later reading.
			Data = new byte[2];
			Data[0] = (byte)(start ? 1 : 0);
            StartMode = start;
		}
	}
}

/*
 * Declares an HLX message type with no members, so it only inherits BaseHlxMessage behavior.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace HlxGenericMessages
{
    using Brarenix.Musketeer.Server.Messages.HlxProtocol;

	internal sealed class GenericHlxMessage : Brarenix.Musketeer.Server.Messages.HlxProtocol.BaseHlxMessage
	{

	}
}

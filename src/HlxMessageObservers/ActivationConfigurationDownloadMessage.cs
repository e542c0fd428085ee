/*
 * Declares a sealed type implementing Composite.ILinkedMessage with no members of its own.
 */
using Brarenix.Musketeer.Server.Messages.HlxProtocol;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace HlxMessageObservers
{
	internal sealed class ActivationConfigurationDownloadMessage : Composite.ILinkedMessage
	{
	}
}

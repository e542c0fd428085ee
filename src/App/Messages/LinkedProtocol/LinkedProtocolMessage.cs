/*
 * Declares a sealed subclass of the base protocol's LinkedMessage, as opposed to the 825 one, and
 * adds no members.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace App.Messages.LinkedProtocol
{
    internal sealed class LinkedProtocolMessage : LinkedMessage
    {
    }
}

/*
 * Declares a sealed card-lookup message on the base protocol that adds no members.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace App.Messages.CardLookup
{
    internal sealed class CardLookupMessage : BaseAcProtocolMessage
    {
    }
}

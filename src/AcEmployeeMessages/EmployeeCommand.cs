/*
 * Declares an internal sealed message type derived from BaseAcProtocolMessage that adds no members
 * of its own.
 */
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace AcEmployeeMessages
{
    internal sealed class EmployeeCommand : Brarenix.Musketeer.Server.Messages.Protocol.BaseAcProtocolMessage
    {
    }
}

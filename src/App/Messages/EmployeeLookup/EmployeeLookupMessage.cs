/*
 * Declares a sealed employee-lookup message on the base protocol that adds no members.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace App.Messages.EmployeeLookup
{
    internal sealed class EmployeeLookupMessage : BaseAcProtocolMessage
    {
    }
}

/*
 * Builds a data-request message on the base protocol. The constructor sets the RequestData
 * command, expects a DataResponse reply and sends an empty payload.
 */
using Brarenix.Musketeer.Server.Messages.Protocol;
using Brarenix.Musketeer.Shared.ACEntities;

namespace App.Messages.DataRequest
{
    internal sealed class DataRequestMessage : BaseAcProtocolMessage
    {
        public DataRequestMessage(int customerId, int serverId, int collectorId) : base(customerId, serverId,
            collectorId)
        {
            Command = AC215Commands.RequestData;
            ExpectedResponse = AC215Commands.DataResponse;
            Data = new byte[0];
        }
    }
}

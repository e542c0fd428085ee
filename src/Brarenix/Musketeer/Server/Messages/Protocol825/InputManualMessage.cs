/*
 * Encodes a manual operation on the panel's 32 inputs. Each input named in the request gets the
 * requested operation, the rest keep the enum's zero value, and the message expires after 15
 * seconds.
 */
using System;

using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Server.Messages.Protocol;

namespace Brarenix.Musketeer.Server.Messages.Protocol825
{
    internal sealed class InputManualMessage : BaseAc825ProtocolMessage, IInputManualMessage
    {
        private const int NUMBER_OF_INPUTS = 32;
        public InputOperation[] Operations { get; private set; }
        
        public InputManualMessage(int id, int netid, int pnlid, ManualOperaionInfo info)
            : base(id, netid, pnlid)
        {
            this.Command = AC215Commands.cmdSetInputOperations;
            this.ExpectedResponse = AC215Commands.rspInputOpResult;
            this.CanBeExpirated = true;
            this.ExpirationTime = new TimeSpan(0, 0, 15);

            this.Infos = new BaseEntityInfo[] { info };

            // One byte per input; the final byte of the 33 is never written and stays zero.
            this.Data = new byte[1 + NUMBER_OF_INPUTS];

            this.Operations = new InputOperation[NUMBER_OF_INPUTS];
            // Ids are 1-based, so input 1 lands in Operations[0]; an id of 0 or above 32 throws
            // IndexOutOfRangeException.
            foreach(int i in info.arrId){
                this.Operations[i - 1] = (InputOperation)info.iType;
            }

            for (int i = 0; i < NUMBER_OF_INPUTS && i < this.Operations.Length; i++)
            {
                this.Data[0 + i] = (byte)this.Operations[i];
            }            
        }
    }
}

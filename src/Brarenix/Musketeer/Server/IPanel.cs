using System;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    /// <summary>
    /// One panel of a network, as the networks and the engine see it whatever its protocol.
    /// </summary>
    public interface IPanel
    {
        BasePanelInfo BaseInfo { get; }
        BaseNetworkInfo BaseNetInfo { get; }
        ReaderInfo[] Readers { get; }

        /// <summary>
        /// Whether the panel is in a state that is polled.
        /// </summary>
        bool CanPooling { get; }

        /// <summary>
        /// The time of the last event the panel reported.
        /// </summary>
        DateTime LastEvent { get; set; }

        InOutInfo[] Inputs { get; }
        InOutInfo[] Outputs { get; }
        DoorInfo[] Doors { get; }
        System.Collections.Generic.Dictionary<int, LinksPanelInfo> GlobalLinks { get; }

        /// <summary>
        /// Re-read the panel's doors, inputs, readers or outputs from the database.
        /// </summary>
        void UpdateDoors();
        void UpdateInputs();
        void UpdateReaders();
        void UpdateOutputs();
    }
}

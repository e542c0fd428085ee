// Stand-in for the plate-detection agent library (namespace Brarenix.Musketeer.LPR_Server): the
// agent that receives the plates an LPR engine recognises for one camera and raises them to the
// program. There is no LPR engine here: the device side (the methods marked so below) hands the
// agent a recognised plate, and the agent raises it as the PushSDK's PlateList. The agent is given
// the program's camera record (CameraViTraxInfo) and its database stores, which this project
// cannot name: they are held as dynamic or object and not looked into.
using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.PushSDK;

namespace Brarenix.Musketeer.LPR_Server
{
    /// <summary>
    /// An agent that reports the plates recognised on one camera.
    /// </summary>
    public interface IPlateDetectionAgent
    {
        /// <summary>The camera's record (CameraViTraxInfo).</summary>
        dynamic Info { get; set; }

        /// <summary>The code of the plate format the LPR engine reads.</summary>
        string PlateCode { get; }

        /// <summary>Raised with a PlateList as the arguments.</summary>
        event EventHandler RecognizedPlateEvent;

        void Close();
    }

    /// <summary>
    /// The agent that takes plates from an LPR engine over the network.
    /// </summary>
    public class DetectionAgentNetw : IPlateDetectionAgent
    {
        private static readonly List<DetectionAgentNetw> instances = new List<DetectionAgentNetw>();

        /// <summary>Makes the agent for the LPR engine's monitor folder, with the program's camera and common stores.</summary>
        public DetectionAgentNetw(string monitorPath, object lprCameraStore, object commonStore)
        {
            lock (instances) instances.Add(this);
        }

        public dynamic Info { get; set; }

        /// <summary>Set by the device side: the plate format of the LPR engine.</summary>
        public string PlateCode { get; set; }

        public bool Closed { get; private set; }

        public event EventHandler RecognizedPlateEvent;

        public void Close()
        {
            Closed = true;
            lock (instances) instances.Remove(this);
        }

        // ---- Device side: what the LPR engine reports, called by a test or a simulator ----

        /// <summary>Device side: every agent made and not yet closed, oldest first.</summary>
        public static DetectionAgentNetw[] Instances
        {
            get { lock (instances) return instances.ToArray(); }
        }

        /// <summary>
        /// Device side: the LPR engine recognised a plate on the camera of this name at this time.
        /// A closed agent reports nothing.
        /// </summary>
        public void SimulatePlate(string cameraName, string plate, DateTime recognitionDate)
        {
            if (Closed)
                return;
            RecognizedPlateEvent?.Invoke(this, new PlateList(new[] { new PlateData(cameraName, plate, recognitionDate) }));
        }
    }

    /// <summary>
    /// Where an LPR engine keeps its monitor folder and plate data.
    /// </summary>
    public class LPRServerInfo
    {
        public string MonitorPath { get; set; }

        public string DataPlatePath { get; set; }
    }
}

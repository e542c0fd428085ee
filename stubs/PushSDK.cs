// Stand-in for the plate push SDK (namespace Brarenix.Musketeer.Shared.PushSDK): the list of
// plates an LPR engine recognised, as the plate-detection agent (LprServer.cs) raises it.
using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.PushSDK
{
    /// <summary>
    /// The plates of one recognition, as event arguments.
    /// </summary>
    public class PlateList : EventArgs
    {
        private readonly List<PlateData> plates;

        public PlateList(IEnumerable<PlateData> plates)
        {
            this.plates = new List<PlateData>(plates);
        }

        public IEnumerable<PlateData> GetPlates()
        {
            return plates;
        }
    }

    /// <summary>
    /// One recognised plate.
    /// </summary>
    public class PlateData
    {
        public PlateData(string cameraName, string recognizedPlate, DateTime recogniztionDate)
        {
            CameraName = cameraName;
            RecognizedPlate = recognizedPlate;
            RecogniztionDate = recogniztionDate;
        }

        /// <summary>The name of the camera the plate was read on, as the LPR engine knows it.</summary>
        public string CameraName { get; private set; }

        public string RecognizedPlate { get; private set; }

        public DateTime RecogniztionDate { get; private set; }

        /// <summary>Whether the program already stored an event for this plate.</summary>
        public bool UsedForEvent { get; set; }
    }
}

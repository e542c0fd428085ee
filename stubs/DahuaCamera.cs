// Stand-in for the Dahua camera library (namespace Brarenix.Musketeer.Shared.DahuaCamera): the
// library's client environment (DahuaNetClient), which must be set up before a camera can log in,
// and a camera object per Dahua channel (motion detection, live view, recording, clock). There is
// no camera here: the object records every command the program sends (Commands), reports
// recording through its status event, and raises the other events when the device side (the
// methods marked so below) tells it to. As the program's handlers expect, motion is reported with
// the camera's record as the sender and recording with the camera object as the sender. The camera
// record is the program's entity type (DahuaCameraInfo), which this project cannot name: it is
// held as dynamic and handed back as it came.
using System;
using System.Collections.Generic;

namespace Brarenix.Musketeer.Shared.DahuaCamera
{
    /// <summary>
    /// The Dahua client environment, set up once for all cameras.
    /// </summary>
    public class DahuaNetClient
    {
        private static readonly DahuaNetClient instance = new DahuaNetClient();

        public static DahuaNetClient Instance
        {
            get { return instance; }
        }

        public bool IsInit { get; private set; }

        public void InitNetClient()
        {
            IsInit = true;
        }

        public void CleanupNetClient()
        {
            IsInit = false;
        }
    }

    /// <summary>
    /// One Dahua camera.
    /// </summary>
    public class DahuaCameraObject : IDisposable
    {
        private static readonly List<DahuaCameraObject> instances = new List<DahuaCameraObject>();
        private readonly object sync = new object();
        private readonly List<string> commands = new List<string>();
        private TimeSpan clockOffset;

        /// <summary>Makes the camera's object and logs in to it; the login needs the client set up.</summary>
        public DahuaCameraObject(object info)
        {
            Info = info;
            Record("Login");
            IsConnected = DahuaNetClient.Instance.IsInit;
            lock (instances) instances.Add(this);
        }

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler MotionStart;
        public event EventHandler MotionStop;
        public event EventHandler<DhuaRecordStatusEventArgs> RecordStatusChanged;

        /// <summary>The camera's record (DahuaCameraInfo).</summary>
        public dynamic Info { get; set; }

        public bool IsConnected { get; private set; }

        public bool MotionDetection { get; private set; }

        public bool Recording { get; private set; }

        private bool liveView;

        /// <summary>The commands the program sent, oldest first.</summary>
        public string[] Commands
        {
            get { lock (sync) return commands.ToArray(); }
        }

        public void StartMotionDetection()
        {
            Record("StartMotionDetection");
            MotionDetection = true;
        }

        public void StopMotionDetection()
        {
            Record("StopMotionDetection");
            MotionDetection = false;
        }

        public bool IsLiveViewStarted()
        {
            return liveView;
        }

        public void StopLiveView()
        {
            Record("StopLiveView");
            liveView = false;
        }

        /// <summary>
        /// Stops the recording; the status event is raised only when asked for (the program
        /// passes false where it stores the stop itself).
        /// </summary>
        public void StopRecording(bool raiseStatusEvent)
        {
            Record("StopRecording");
            bool was = Recording;
            Recording = false;
            if (was && raiseStatusEvent)
                RecordStatusChanged?.Invoke(this, new DhuaRecordStatusEventArgs((object)Info));
        }

        /// <summary>The camera's clock.</summary>
        public DateTime GetDateTime()
        {
            return DateTime.Now + clockOffset;
        }

        public void SetDateTime(DateTime time)
        {
            Record("SetDateTime " + time.ToString("yyyy-MM-dd HH:mm:ss"));
            clockOffset = time - DateTime.Now;
        }

        public void Dispose()
        {
            Record("Logout");
            lock (instances) instances.Remove(this);
            IsConnected = false;
        }

        private void Record(string command)
        {
            lock (sync) commands.Add(command);
        }

        // ---- Device side: what the camera reports, called by a test or a simulator ----

        /// <summary>Device side: every object made and not yet disposed, oldest first.</summary>
        public static DahuaCameraObject[] Instances
        {
            get { lock (instances) return instances.ToArray(); }
        }

        /// <summary>Device side: the camera drops the connection.</summary>
        public void SimulateDisconnected()
        {
            IsConnected = false;
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Device side: the camera is reachable again (with the client set up).</summary>
        public void SimulateConnected()
        {
            IsConnected = DahuaNetClient.Instance.IsInit;
            if (IsConnected)
                Connected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Device side: the camera sees motion begin or end. It is reported only while motion
        /// detection is on, with the camera's record as the sender.
        /// </summary>
        public void SimulateMotion(bool motion)
        {
            if (!MotionDetection)
                return;
            if (motion)
                MotionStart?.Invoke((object)Info, EventArgs.Empty);
            else
                MotionStop?.Invoke((object)Info, EventArgs.Empty);
        }

        /// <summary>Device side: the camera starts or stops recording on its own (e.g. its own schedule).</summary>
        public void SimulateRecording(bool recording)
        {
            Recording = recording;
            RecordStatusChanged?.Invoke(this, new DhuaRecordStatusEventArgs((object)Info));
        }
    }

    /// <summary>
    /// A camera's recording started or stopped; the camera (the sender) tells which.
    /// </summary>
    public class DhuaRecordStatusEventArgs : EventArgs
    {
        public DhuaRecordStatusEventArgs(object camera)
        {
            Camera = camera;
        }

        /// <summary>The camera's record (DahuaCameraInfo).</summary>
        public dynamic Camera { get; private set; }
    }
}

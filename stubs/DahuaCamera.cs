// Stand-in for the Dahua camera library (namespace Brarenix.Musketeer.Shared.DahuaCamera): the
// library's client environment (DahuaNetClient), which must be set up before a camera can log in,
// and a camera object per Dahua channel (motion detection, live view, recording, clock). There is
// no camera here: the object records every command the program sends (Commands), reports
// recording through its status event, takes as a snapshot the picture the device side gives it,
// and raises the other events when the device side (the methods marked so below) tells it to. As the program's handlers expect, motion is reported with
// the camera's record as the sender and recording with the camera object as the sender. The camera
// record is the program's entity type (DahuaCameraInfo), which this project cannot name: it is
// held as dynamic and handed back as it came.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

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

        /// <summary>Whether a snapshot asked for with SnapshotNow has not arrived yet.</summary>
        public bool SnapshotProcessing { get; private set; }

        /// <summary>The picture of the last snapshot asked for, null when the camera gave none.</summary>
        public byte[] SnapshotArray { get; private set; }

        /// <summary>
        /// Asks the camera logged in as <paramref name="loginId"/> for the picture of a channel,
        /// stored in the file named; false when the client is not set up or no connected camera
        /// has that login. The picture then shows in SnapshotArray.
        /// </summary>
        public bool SnapshotNow(uint channel, IntPtr loginId, string filePath)
        {
            DahuaCameraObject camera = null;
            if (IsInit && loginId != IntPtr.Zero)
                camera = Array.Find(DahuaCameraObject.Instances, c => c.LoginID == loginId && c.IsConnected);
            if (camera == null)
                return false;
            SnapshotProcessing = true;
            SnapshotArray = null;
            SnapshotArray = camera.TakeSnapshot(channel, filePath);
            SnapshotProcessing = false;
            return true;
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
        private byte[] picture;
        private Timer recordTimer;
        private static int lastLogin;

        /// <summary>Makes the camera's object and logs in to it; the login needs the client set up.</summary>
        public DahuaCameraObject(object info)
        {
            Info = info;
            Record("Login");
            IsConnected = DahuaNetClient.Instance.IsInit;
            if (IsConnected)
                LoginID = new IntPtr(Interlocked.Increment(ref lastLogin));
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

        /// <summary>The handle of the camera's login (zero when it did not log in).</summary>
        public IntPtr LoginID { get; private set; }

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
        /// Records into the file named for the length given; false when the camera cannot be
        /// reached or records already. The program stores the start itself, so no status event is
        /// raised for it; the stop at the end of the length is reported through the status event.
        /// </summary>
        public bool StartRecording(TimeSpan length, string filePath)
        {
            Record("StartRecording " + length + " " + filePath);
            lock (sync)
            {
                if (!IsConnected || Recording)
                    return false;
                Recording = true;
                recordTimer?.Dispose();
                recordTimer = length > TimeSpan.Zero ? new Timer(_ => EndRecording(), null, length, Timeout.InfiniteTimeSpan) : null;
            }
            return true;
        }

        private void EndRecording()
        {
            lock (sync)
            {
                if (!Recording)
                    return;
                Recording = false;
            }
            RecordStatusChanged?.Invoke(this, new DhuaRecordStatusEventArgs((object)Info));
        }

        internal byte[] TakeSnapshot(uint channel, string filePath)
        {
            Record("SnapshotNow " + channel + " " + filePath);
            byte[] snap;
            lock (sync) snap = picture;
            if (snap == null)
                return null;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllBytes(filePath, snap);
            return (byte[])snap.Clone();
        }

        /// <summary>
        /// Stops the recording; the status event is raised only when asked for (the program
        /// passes false where it stores the stop itself).
        /// </summary>
        public void StopRecording(bool raiseStatusEvent)
        {
            Record("StopRecording");
            bool was;
            lock (sync)
            {
                was = Recording;
                Recording = false;
                recordTimer?.Dispose();
                recordTimer = null;
            }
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
            LoginID = IntPtr.Zero;
            lock (sync)
            {
                recordTimer?.Dispose();
                recordTimer = null;
            }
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

        /// <summary>Device side: the picture the camera sees now (null: none).</summary>
        public void SimulatePicture(byte[] image)
        {
            lock (sync) picture = image;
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

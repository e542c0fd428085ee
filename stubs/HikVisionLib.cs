// Stand-in for the HikVision camera library (namespace Brarenix.Musketeer.Shared.HikVisionLib): a
// camera object per HikVision channel (motion detection, live view, recording, clock) and the
// settings that name the files recordings and snapshots go to. There is no camera here: the object
// logs in when made, records every command the program sends (Commands), reports recording through
// its status event, takes as a snapshot the picture the device side gives it, and raises the other
// events when the device side (the methods marked so below) tells it to. The camera record it
// carries is the program's entity type (HikVisionCameraInfo), which this project cannot name: it is
// held as dynamic and handed back as it came.
using System;
using System.Collections.Generic;
using System.IO;

namespace Brarenix.Musketeer.Shared.HikVisionLib
{
    /// <summary>
    /// One HikVision camera (a channel of a recorder).
    /// </summary>
    public class HikVisionCameraObject : IDisposable
    {
        private static readonly List<HikVisionCameraObject> instances = new List<HikVisionCameraObject>();
        private readonly object sync = new object();
        private readonly List<string> commands = new List<string>();
        private TimeSpan clockOffset;
        private byte[] picture;

        /// <summary>Makes the camera's object and logs in to it.</summary>
        public HikVisionCameraObject(object info)
        {
            Info = info;
            Record("Login");
            IsConnected = true;
            lock (instances) instances.Add(this);
        }

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler MotionStart;
        public event EventHandler MotionStop;
        public event EventHandler<HikVisionRecordStatusEventArgs> RecordStatusChanged;

        /// <summary>The camera's record (HikVisionCameraInfo).</summary>
        public dynamic Info { get; private set; }

        public bool IsConnected { get; private set; }

        public bool MotionDetection { get; private set; }

        public bool LiveViewStarted { get; private set; }

        public bool Recording { get; private set; }

        /// <summary>The commands the program sent, oldest first.</summary>
        public string[] Commands
        {
            get { lock (sync) return commands.ToArray(); }
        }

        public void StartMotionDetect()
        {
            Record("StartMotionDetect");
            MotionDetection = true;
        }

        public void StopMotionDetect()
        {
            Record("StopMotionDetect");
            MotionDetection = false;
        }

        /// <summary>Opens the camera's stream of this kind into the given window.</summary>
        public void StartLiveView(eLiveViewType type, object window)
        {
            Record("StartLiveView " + type);
            LiveViewStarted = true;
        }

        /// <summary>
        /// Opens the camera's stream with no window (what a snapshot needs); false when the camera
        /// cannot be reached.
        /// </summary>
        public bool StartBackgroundLiveView()
        {
            Record("StartBackgroundLiveView");
            LiveViewStarted = IsConnected;
            return LiveViewStarted;
        }

        /// <summary>
        /// Stores the picture of the running live view in the file named and returns it; null when
        /// no live view runs or the camera gives no picture.
        /// </summary>
        public byte[] SnapshotNow(string filePath)
        {
            Record("SnapshotNow " + filePath);
            byte[] snap;
            lock (sync) snap = picture;
            if (!IsConnected || !LiveViewStarted || snap == null)
                return null;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllBytes(filePath, snap);
            return (byte[])snap.Clone();
        }

        public void StopLiveView()
        {
            Record("StopLiveView");
            LiveViewStarted = false;
        }

        /// <summary>Records the live stream into this file.</summary>
        public void StartRecord(string filePath)
        {
            Record("StartRecord " + filePath);
            Recording = true;
            RecordStatusChanged?.Invoke(this, new HikVisionRecordStatusEventArgs());
        }

        public void StopRecord()
        {
            Record("StopRecord");
            bool was = Recording;
            Recording = false;
            if (was)
                RecordStatusChanged?.Invoke(this, new HikVisionRecordStatusEventArgs());
        }

        public void SetDateTime(DateTime time)
        {
            Record("SetDateTime " + time.ToString("yyyy-MM-dd HH:mm:ss"));
            clockOffset = time - DateTime.Now;
        }

        /// <summary>The camera's clock.</summary>
        public DateTime GetDateTime()
        {
            return DateTime.Now + clockOffset;
        }

        public void Dispose()
        {
            Record("Logout");
            lock (instances) instances.Remove(this);
            IsConnected = false;
            Recording = false;
            LiveViewStarted = false;
        }

        private void Record(string command)
        {
            lock (sync) commands.Add(command);
        }

        // ---- Device side: what the camera reports, called by a test or a simulator ----

        /// <summary>Device side: every object made and not yet disposed, oldest first.</summary>
        public static HikVisionCameraObject[] Instances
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

        /// <summary>Device side: the camera is reachable again.</summary>
        public void SimulateConnected()
        {
            IsConnected = true;
            Connected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Device side: the camera sees motion begin or end. It is reported only while motion
        /// detection is on.
        /// </summary>
        public void SimulateMotion(bool motion)
        {
            if (!MotionDetection)
                return;
            if (motion)
                MotionStart?.Invoke(this, EventArgs.Empty);
            else
                MotionStop?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The stream a live view opens.
    /// </summary>
    public enum eLiveViewType
    {
        Secondary
    }

    /// <summary>
    /// A camera's recording started or stopped; the camera (the sender) tells which.
    /// </summary>
    public class HikVisionRecordStatusEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Where the video files of the cameras go.
    /// </summary>
    public class VideoEnvironmentSettings
    {
        private static readonly VideoEnvironmentSettings instance = new VideoEnvironmentSettings();

        public static VideoEnvironmentSettings Instance
        {
            get { return instance; }
        }

        /// <summary>The folder of the recordings.</summary>
        public string RecordFolder { get; set; } = Path.Combine(Path.GetTempPath(), "VideoRecords");

        /// <summary>The folder of the snapshots.</summary>
        public string SnapshotFolder { get; set; } = Path.Combine(Path.GetTempPath(), "VideoSnapshots");

        /// <summary>
        /// A new file for a snapshot of this camera (a camera record of the program): the camera's
        /// kind and id and the time, in SnapshotFolder.
        /// </summary>
        public string GetSnapShotFilePath(object camera)
        {
            dynamic info = camera;
            return Path.Combine(SnapshotFolder, string.Format("{0}_{1}_{2:yyyyMMdd_HHmmss_fff}.jpg", camera.GetType().Name, (int)info.ID, DateTime.Now));
        }

        /// <summary>
        /// A new file for a recording of this camera (a camera record of the program): the
        /// camera's id and the time, in RecordFolder.
        /// </summary>
        public string GetRecordFilePath(object camera)
        {
            dynamic info = camera;
            return Path.Combine(RecordFolder, string.Format("{0}_{1:yyyyMMdd_HHmmss}.mp4", (int)info.ID, DateTime.Now));
        }
    }
}

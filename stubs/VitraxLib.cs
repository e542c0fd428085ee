// Stand-in for the ViTrax video-server library (namespace Brarenix.Musketeer.Shared.VitraxLib): a
// server object that holds the cameras of one ViTrax server and reports connection, motion and
// recording. There is no video server here: the object records every command the program sends
// (Commands), reports the recordings it starts and stops through its status event, takes as a
// snapshot the picture the device side gives a camera, and raises its other events when the device
// side (the methods marked so below) tells it to.
// The server and camera records it carries are the program's entity types (ViTraxServerInfo,
// CameraViTraxInfo), which this project cannot name: they are held as dynamic and handed back as
// they came.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Brarenix.Musketeer.Shared.VitraxLib
{
    /// <summary>
    /// One ViTrax video server and its cameras.
    /// </summary>
    public class VitraxServerObject : IDisposable
    {
        private static readonly List<VitraxServerObject> instances = new List<VitraxServerObject>();
        private readonly object sync = new object();
        private readonly List<string> commands = new List<string>();
        private List<VitraxCameraObject> cameras;

        private VitraxServerObject(object info, IEnumerable<object> cameraInfos)
        {
            Info = info;
            SetCameras(cameraInfos);
            lock (instances) instances.Add(this);
        }

        /// <summary>
        /// Makes the object of a server from its record and the records of its cameras.
        /// </summary>
        public static VitraxServerObject CreateVitraxServer(object info, IEnumerable<object> cameraInfos)
        {
            return info == null ? null : new VitraxServerObject(info, cameraInfos);
        }

        public event EventHandler ServerConnected;
        public event EventHandler ServerDisconnected;
        public event EventHandler ConnectionFailed;
        public event EventHandler<MotionStatusEventArgs> MotionStatus;
        public event EventHandler<RecordStatusEventArgs> RecordStatus;

        /// <summary>The server's record (ViTraxServerInfo).</summary>
        public dynamic Info { get; set; }

        /// <summary>Whether the object works as the central server's link (set before Connect).</summary>
        public bool ServerMode { get; set; }

        public bool Connected { get; private set; }

        /// <summary>The video server's clock.</summary>
        public DateTime ServerTime
        {
            get { return DateTime.Now; }
        }

        /// <summary>The camera of this ident (CameraViTraxInfo.tCameraIdent), or null.</summary>
        public VitraxCameraObject this[string cameraIdent]
        {
            get { lock (sync) return cameras.FirstOrDefault(c => (string)c.Info.tCameraIdent == cameraIdent); }
        }

        /// <summary>The camera of this record id, or null.</summary>
        public VitraxCameraObject this[int cameraId]
        {
            get { lock (sync) return cameras.FirstOrDefault(c => (int)c.Info.ID == cameraId); }
        }

        /// <summary>The commands the program sent, oldest first.</summary>
        public string[] Commands
        {
            get { lock (sync) return commands.ToArray(); }
        }

        public void Connect()
        {
            Record("Connect");
            Connected = true;
            ServerConnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Replaces the cameras with these records (CameraViTraxInfo).</summary>
        public void UpdateCameraInfos(IEnumerable<object> cameraInfos)
        {
            Record("UpdateCameraInfos");
            SetCameras(cameraInfos);
        }

        public void Dispose()
        {
            Record("Dispose");
            lock (instances) instances.Remove(this);
            Connected = false;
        }

        internal void Record(string command)
        {
            lock (sync) commands.Add(command);
        }

        /// <summary>Reports a camera's recording as started or stopped by this server.</summary>
        internal void ReportRecordStatus(object cameraInfo, bool recording)
        {
            RecordStatus?.Invoke(this, new RecordStatusEventArgs(cameraInfo, recording, string.Empty, DateTime.Now));
        }

        private void SetCameras(IEnumerable<object> cameraInfos)
        {
            var list = (cameraInfos ?? Enumerable.Empty<object>()).Select(c => new VitraxCameraObject(this, c)).ToList();
            lock (sync) cameras = list;
        }

        // ---- Device side: what the video server reports, called by a test or a simulator ----

        /// <summary>Device side: every object made and not yet disposed, oldest first.</summary>
        public static VitraxServerObject[] Instances
        {
            get { lock (instances) return instances.ToArray(); }
        }

        /// <summary>Device side: the server drops the connection.</summary>
        public void SimulateDisconnected()
        {
            Connected = false;
            ServerDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Device side: an attempt to reach the server fails.</summary>
        public void SimulateConnectionFailed()
        {
            Connected = false;
            ConnectionFailed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Device side: a camera reports that motion began or ended.</summary>
        public void SimulateMotion(string cameraIdent, bool motion)
        {
            VitraxCameraObject camera = this[cameraIdent];
            if (camera == null)
                throw new ArgumentException("No camera " + cameraIdent, nameof(cameraIdent));
            MotionStatus?.Invoke(this, new MotionStatusEventArgs((object)camera.Info, motion));
        }

        /// <summary>Device side: a camera's recording started or stopped on the computer named.</summary>
        public void SimulateRecordStatus(string cameraIdent, bool recording, string compName)
        {
            VitraxCameraObject camera = this[cameraIdent];
            if (camera == null)
                throw new ArgumentException("No camera " + cameraIdent, nameof(cameraIdent));
            RecordStatus?.Invoke(this, new RecordStatusEventArgs((object)camera.Info, recording, compName, DateTime.Now));
        }
    }

    /// <summary>
    /// One camera of a ViTrax server.
    /// </summary>
    public class VitraxCameraObject
    {
        private readonly VitraxServerObject server;

        internal VitraxCameraObject(VitraxServerObject server, object info)
        {
            this.server = server;
            Info = info;
        }

        /// <summary>The camera's record (CameraViTraxInfo).</summary>
        public dynamic Info { get; private set; }

        /// <summary>The recording state last reported for this camera.</summary>
        public bool LastRecordStatus { get; set; }

        /// <summary>Sets the camera's clock to the server's.</summary>
        public void UpdateCameraTime()
        {
            server.Record("UpdateCameraTime " + (string)Info.tCameraIdent);
        }

        /// <summary>
        /// Whether the camera records only at full rate, so a panel may start its recording but not
        /// turn a running one into a time-lapse one (a setting of the camera on its server).
        /// </summary>
        public bool RecordingWithoutTimelapse { get; set; }

        /// <summary>Whether the camera is recording now.</summary>
        public bool Recording
        {
            get { lock (sync) return recording; }
        }

        /// <summary>
        /// Records for the length the time of day of <paramref name="length"/> gives (a date of the
        /// program with a time, e.g. 1900-01-01 00:00:30 for 30 seconds; none: until stopped). The
        /// server reports the start, and the stop when the length has passed.
        /// </summary>
        public void StartRecord(DateTime length)
        {
            server.Record("StartRecord " + (string)Info.tCameraIdent + " " + length.TimeOfDay);
            if (!server.Connected)
                return;
            SetRecordingState(true, length.TimeOfDay);
        }

        /// <summary>
        /// Starts or stops the recording a panel's output drives; false when the server cannot be
        /// reached. The server reports a change.
        /// </summary>
        public bool SetRecording(bool record, int panelId)
        {
            server.Record("SetRecording " + (string)Info.tCameraIdent + " " + (record ? "on" : "off") + " " + panelId);
            if (!server.Connected)
                return false;
            SetRecordingState(record, TimeSpan.Zero);
            return true;
        }

        /// <summary>
        /// Stores the camera's present picture in the file named and returns it; null when the server
        /// cannot be reached or the camera gives no picture.
        /// </summary>
        public byte[] SnapshotNow(string filePath)
        {
            server.Record("SnapshotNow " + (string)Info.tCameraIdent + " " + filePath);
            byte[] snap;
            lock (sync) snap = picture;
            if (!server.Connected || snap == null)
                return null;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllBytes(filePath, snap);
            return (byte[])snap.Clone();
        }

        private readonly object sync = new object();
        private bool recording;
        private byte[] picture;
        private Timer recordTimer;

        private void SetRecordingState(bool record, TimeSpan length)
        {
            bool changed;
            lock (sync)
            {
                changed = recording != record;
                recording = record;
                recordTimer?.Dispose();
                recordTimer = null;
                if (record && length > TimeSpan.Zero)
                    recordTimer = new Timer(_ => SetRecordingState(false, TimeSpan.Zero), null, length, Timeout.InfiniteTimeSpan);
            }
            if (changed)
                server.ReportRecordStatus((object)Info, record);
        }

        // ---- Device side ----

        /// <summary>Device side: the picture the camera sees now (null: none).</summary>
        public void SimulatePicture(byte[] image)
        {
            lock (sync) picture = image;
        }
    }

    /// <summary>
    /// A camera began or stopped seeing motion.
    /// </summary>
    [Serializable]
    public class MotionStatusEventArgs : EventArgs
    {
        public MotionStatusEventArgs(object camera, bool motion)
        {
            Camera = camera;
            Motion = motion;
        }

        /// <summary>The camera's record (CameraViTraxInfo).</summary>
        public dynamic Camera { get; private set; }

        public bool Motion { get; private set; }
    }

    /// <summary>
    /// A camera's recording started or stopped.
    /// </summary>
    [Serializable]
    public class RecordStatusEventArgs : EventArgs
    {
        public RecordStatusEventArgs(object camera, bool recording, string compName, DateTime real)
        {
            Camera = camera;
            Recording = recording;
            CompName = compName;
            Real = real;
        }

        /// <summary>The camera's record (CameraViTraxInfo).</summary>
        public dynamic Camera { get; private set; }

        public bool Recording { get; private set; }

        /// <summary>The computer that recorded, empty for the server itself.</summary>
        public string CompName { get; private set; }

        /// <summary>When the change happened.</summary>
        public DateTime Real { get; private set; }
    }
}

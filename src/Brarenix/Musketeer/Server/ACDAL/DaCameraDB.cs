using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.BrarenixSystemEventArgs;

namespace Brarenix.Musketeer.Server.ACDAL
{
	/// <summary>
	/// The cameras of the Dahua video recorders, kept by entity type.
	/// </summary>
	public class DaCameraDB : BaseDB<DaCameraDB>
	{
		/// <summary>
		/// A command for one camera (DahuaCommandEventArgs); the engine queues it and runs it.
		/// </summary>
		public event System.EventHandler DahuaCommand;

		/// <summary>
		/// A recording of a camera started or stopped: the event stored for it (EntityEventArgs).
		/// </summary>
		public event System.EventHandler<EntityEventArgs> DahuaRecording;

		/// <summary>
		/// Deletes the stored events of a camera.
		/// </summary>
		public void DeleteCameraEvents(int id)
		{
			EventDB.Instance.DeleteCameraEvents(id, (byte)eEventLocation.Dahua);
		}

		/// <summary>
		/// Hands a client's command to the engine (DahuaCommand).
		/// </summary>
		public void SendDahuaCommand(DahuaCommandEventArgs args)
		{
			DahuaCommand?.Invoke(this, args);
		}

		public DahuaCameraInfo GetDahuaCameraById(int id)
		{
			return SelectById<DahuaCameraInfo>(EntityTypeTable(typeof(DahuaCameraInfo)), id);
		}

		/// <summary>
		/// Stores the event of a recording started or stopped and tells the engine of it.
		/// </summary>
		public EventPanelInfo InsertEventDahuaRecording(EventPanelInfo info)
		{
			info = EventDB.Instance.InsertEvent(info);
			DahuaRecording?.Invoke(this, new EntityEventArgs(info));
			return info;
		}
	}
}

// Stand-in for the product's licensing library (IntelliLock), behind the server's wrapper
// Brarenix.Musketeer.Server.Licensing.Intellilock. The library is not part of the project and no
// licence key or licence file exists for it (GUIDE decision 3): this stand-in reports that no
// licence is installed. There is no key, nothing that passes a check, and every limit is zero, so
// the server's own unlicensed behaviour applies wherever it asks.
using System;

namespace Brarenix.Musketeer.Server.Licensing
{
	/// <summary>
	/// What the installed licence allows. With no licence every feature is off and every limit 0.
	/// </summary>
	[Serializable]
	public class IntellilockInfo
	{
		/// <summary>
		/// Time and attendance.
		/// </summary>
		public bool bAxTime;

		public bool bInterlink;

		public bool bDahua;

		public bool bHikvision;

		/// <summary>
		/// Attendance export to DAT files.
		/// </summary>
		public bool bAttendanceDAT;

		/// <summary>
		/// The readers the licence allows.
		/// </summary>
		public int ReaderLimit;

		public int iDahuaChannels;

		public int iDahuaDVRs;

		public int iHikvisionDVRs;

		public int iHikvisionChannels;

		/// <summary>
		/// The licence's index and order number.
		/// </summary>
		public string tIndex = string.Empty;

		public string tOrderNumber = string.Empty;
	}

	/// <summary>
	/// The server's access to its licence. No licence is installed: each question is answered as
	/// for a server without one.
	/// </summary>
	public static class Intellilock
	{
		/// <summary>
		/// Loads the licence file; there is none to load.
		/// </summary>
		public static void Init()
		{
		}

		/// <summary>
		/// Whether a licence file is installed: never.
		/// </summary>
		public static bool Is_License_File_Exist()
		{
			return false;
		}

		/// <summary>
		/// Whether the licence changed since it was last read: there is none, so never.
		/// </summary>
		public static bool Check_If_License_Changed()
		{
			return false;
		}

		/// <summary>
		/// What the licence allows: nothing.
		/// </summary>
		public static IntellilockInfo Get_License_Detailed()
		{
			return new IntellilockInfo();
		}

		/// <summary>
		/// The readers the licence allows: none.
		/// </summary>
		public static int ReaderLimit()
		{
			return 0;
		}

		/// <summary>
		/// How many readers of a controller model (the server's eACType) may still be added: none.
		/// </summary>
		public static int ReadersCanBeAdded(Enum acType, bool boardOnly)
		{
			return 0;
		}

		/// <summary>
		/// How many HikVision cameras may still be added to those there are: none.
		/// </summary>
		public static int HikVisionCamerasCanBeAdded(int cameras)
		{
			return 0;
		}

		/// <summary>
		/// How many HikVision recorders may still be added to those there are: none.
		/// </summary>
		public static int HikVisionServersCanBeAdded(int servers, int cameras)
		{
			return 0;
		}

		public static int DahuaCamerasCanBeAdded(int cameras)
		{
			return 0;
		}

		public static int DahuaServersCanBeAdded(int servers, int cameras)
		{
			return 0;
		}
	}
}

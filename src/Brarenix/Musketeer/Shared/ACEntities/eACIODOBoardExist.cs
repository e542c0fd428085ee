using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The extension boards a panel reports. The AC-215 names and the AC-825 names share 0, no board.
	/// </summary>
	[Serializable]
	public enum eACIODOBoardExist : byte
	{
		eACIODOBoardExist_no = 0,
		eACIODOBoardExist_IOBoard,
		eACIODOBoardExist_IODOBoard,
		eACIODOBoardExist_IO2Board,
		NoExtensionBoards = eACIODOBoardExist_no,
		OneSeriesEIO = 4,
		TwoSeriesEIO,
		OneSeriesEIO_1SeriesEIO,
		OneSeriesEIO_1SeriesEIO_TypeB,
		TwoSeriesEIO_TypeB
	}
}

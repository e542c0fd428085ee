using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// Controller model. The AC-825 family carries its model number in the name (AC_8250_25 is 25); the other models are numbered here in the order the code names them.
	/// </summary>
	[Serializable]
	public enum eACType : byte
	{
		/// <summary>
		/// No controller model: the model of an HLX alarm panel.
		/// </summary>
		eNone = 0,
		eApc2Readers = 1,
		eApc2ReadersKeypad_IO2,
		eApc2ReadersKeypad_IODO,
		eApc2ReadersKeypad_No_IO_DO,
		eApc2Relays,
		eApc4Readers_IO,
		eApc4Readers_IODO,
		eApc4Readers_No_IO_DO,
		eApc4ReadersKeypad_IO,
		eApc4ReadersKeypad_IODO,
		eApc4ReadersKeypad_No_IO_DO,
		eAPC2MR,
		eAPC8R_IO,
		eAPC8R_IODO,
		eAPC8R_No_IODO,
		eAPC8RIOIP,
		eAPC8RLPR_IO2,
		eAPC8RLPR_IODO,
		eAPC8RLPR_No_IODO,
		Apache,
		Cheyenne,
		AC_8250_25 = 25,
		AC_8255_26 = 26,
		AC_8260_27 = 27,
		AC_8265_28 = 28,
		Ext_AC825_D = 29,
		Ext_AC825_R,
		Ext_AC825_S,
		Ext_AC825_P,
		AC_Unknown_255 = 255
	}
}

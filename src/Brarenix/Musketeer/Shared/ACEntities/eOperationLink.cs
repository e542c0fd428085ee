using System;

namespace Brarenix.Musketeer.Shared.ACEntities
{
	/// <summary>
	/// The operation a link starts on its destination.
	/// </summary>
	[Serializable]
	public enum eOperationLink : byte
	{
		APB = 1,
		CtrlPTZ,
		LNK_OPER_LINK_GLOBAL_ALARM,
		LNK_OPER_LINK_GLOBAL_FIRE_ALARM,
		eOperation_GlobalOutputHigh,
		eOperation_GlobalOutputLow,
		eOperation_GlobalOutputToggle,
		eOperation_CopySatus,
		eOperation_NegationStatus,
		eOPeration_GlobalOutputHigh = eOperation_GlobalOutputHigh
	}
}

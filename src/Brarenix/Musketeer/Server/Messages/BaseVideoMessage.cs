/*
 * Wraps a video-server event, with its sender and arguments, as a queued message. Motion and
 * recording events get Priority 10 and server connection events get Priority 100. Any other
 * VideoOperation keeps the base class's priority.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages;

namespace Brarenix.Musketeer.Server.Messages
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal sealed class BaseVideoMessage : BaseMessage
	{	
		private readonly object objSender;
		private readonly EventArgs eeaArgs;
		private readonly VideoOperation oprOperation;

		public object Sender
		{ get {	return objSender ; }}

		public EventArgs Args
		{ get {	return eeaArgs ; }}

		public VideoOperation Operation
		{ get {	return oprOperation ; }}


		public BaseVideoMessage(object sender, EventArgs args, VideoOperation opr)
		{
			objSender = sender;
			eeaArgs = args;
			oprOperation = opr;

			// Switches on the constructor argument, which is the same value just stored as the
			// operation.
			switch(opr)
			{
			case VideoOperation.VitraxMotionStatus:
			case VideoOperation.VitraxRecordStatus:
			case VideoOperation.HikVisionMotionStart:
			case VideoOperation.HikVisionMotionStop:
			case VideoOperation.HikVisionRecordStatusChanged:
			case VideoOperation.DahuaMotionStart:
			case VideoOperation.DahuaMotionStop:
			case VideoOperation.DahuaRecordStatusChanged:
				Priority = 10;
				break;
			
			case VideoOperation.VitraxServerConnected:
			case VideoOperation.VitraxServerDisconnected:
			case VideoOperation.VitraxConnectionFailed:
			case VideoOperation.HikVisionServerConnected:
			case VideoOperation.HikVisionServerDisconnected:
			case VideoOperation.DahuaServerConnected:
			case VideoOperation.DahuaServerDisconnected:
				Priority = 100;
				break;
			}
		}
		
		public override string ToString()
		{
			return GetType().Name + " " + Operation.ToString();
		}
	}
}

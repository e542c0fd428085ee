/*
 * Wraps a network or panel event, with its sender and event arguments, as a queued message whose
 * Priority is set from its NetworkOperation in tiers from 10 up to 500. PanelsUpdated,
 * DownloadStatusChanged and EventNumChanged are also marked IsUnique. Equals compares only the
 * operation, so two messages with the same NetworkOperation count as equal whatever their sender
 * or arguments.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brarenix.Musketeer.Server.Messages;

namespace Brarenix.Musketeer.Server.Messages
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal sealed class BaseNetworkMessage : BaseMessage
	{	
		private readonly object objSender;
		private readonly EventArgs eeaArgs;
		private readonly NetworkOperation oprOperation;
	    
		internal object Sender
		{ get {	return objSender ; }}
		
		internal EventArgs Args
		{ get {	return eeaArgs ; }}
		
		internal NetworkOperation Operation
		{ get {	return oprOperation ; }}
		
		internal BaseNetworkMessage(object sender, EventArgs args, NetworkOperation opr)
		{
			objSender = sender;
			eeaArgs = args;
			oprOperation = opr;
			
			// Operations absent from the switch keep the Priority and IsUnique values the base
			// class gave them.
			switch(oprOperation)
			{
			case NetworkOperation.PanelFailCanceled:
			case NetworkOperation.PanelFailed:
			case NetworkOperation.NetworkFailed:
			case NetworkOperation.ManualOperationState:
			case NetworkOperation.FirmwareProgrammAC825ExtensionsState:
				Priority = 10;
				break;
			
			case NetworkOperation.PanelStatusChanged:
			case NetworkOperation.NetworkStatusChanged:
				Priority = 50;
				break;
			
			// Same priority as the status changes above, but IsUnique is also set.
			case NetworkOperation.PanelsUpdated:
				IsUnique = true;
				Priority = 50;
				break;
			
			case NetworkOperation.DownloadStatusChanged:
				IsUnique = true;
				Priority = 60;
				break;
			
			case NetworkOperation.TimeOutNow:
			case NetworkOperation.TransportState:
			case NetworkOperation.ModemCommandEvent:
			case NetworkOperation.FirmwareProgrammingStatus:
				Priority = 100;
				break;
			
			case NetworkOperation.AnswerEvents:
				Priority = 120;
				break;
				
			case NetworkOperation.EventNumChanged:
				IsUnique = true;
				Priority = 120;
				break;
				
			case NetworkOperation.AnswerFirmVer:
			case NetworkOperation.AnswerUsersStatus:
			case NetworkOperation.AnswerTime:
			case NetworkOperation.AnswerFirmware:
			case NetworkOperation.PanelPassword:
			case NetworkOperation.FullUploadStatus:
				Priority = 200;
				break;
			
			case NetworkOperation.PanelDetected:
			case NetworkOperation.AnswerAck80:
			case NetworkOperation.LinkedMessageFinished:
				Priority = 500;
				break;
			}
		}
		
		public override string ToString()
		{
			return GetType().Name + " " + Operation.ToString();
		}
		
		public override bool Equals(object obj)
		{
			// Null or any object that is not a BaseNetworkMessage fails the cast and yields false;
			// Sender and Args are never compared.
			var bnm = obj as BaseNetworkMessage;
			
			if(bnm == null || bnm.Operation != Operation)
				return false;
			
			return true;
		}
	}
}

/*
 * A timed-operation message with a schedule mode and a duration. Both are readonly fields,
 * assigned only during construction and read through getter methods.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Server.Messages.Protocol825.Helpers;
using Brarenix.Musketeer.Shared.ACEntities;
using LinkedMessages;

namespace TimedOperation
{
	internal sealed class TimedOperationMessage : BaseAc825ProtocolMessage
	{
		public Schedules.ScheduleMode GetScheduleMode()
		{
			return this.scheduleMode;
		}

		public TimeSpan GetDuration()
		{
			return this.duration;
		}

		private readonly Schedules.ScheduleMode scheduleMode;

		private readonly TimeSpan duration;
	}
}

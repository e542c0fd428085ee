/*
 * Keeps two stopwatches whose calls run only when the level exceeds 1. Below that level, the flags
 * still change but no timing happens. BeginSession starts the long watch, sets the long flag true
 * and arms it. CheckShortLimit sets the short flag once the short watch passes 5 seconds. If its
 * argument is positive and the class is armed, it also clears the long flag and disarms.
 * CheckLongLimit sets the long flag true and re-arms after 20 seconds. Callers must poll the check
 * methods, because nothing here runs on its own.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace UsageLimits;

internal class UsageTimer
{
	private Stopwatch shortWatch;

	private Stopwatch longWatch;

	/// <summary>
	/// While true, one short-limit hit may clear the long flag; BeginSession or CheckLongLimit
	/// re-arms it.
	/// </summary>
	private bool longLimitArmed;

	private int level;

	private object levelLock;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool longLimitReached;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool shortLimitReached;

	[SpecialName]
	public int GetLevel()
	{
		return level;
	}

	[SpecialName]
	public void SetLevel(int b)
	{
		lock (levelLock)
		{
			level = b;
			if (shortWatch == null)
			{
				shortWatch = new Stopwatch();
			}
			if (longWatch == null)
			{
				longWatch = new Stopwatch();
			}
		}
	}

	[SpecialName]
	public bool GetLongLimitReached()
	{
		return longLimitReached;
	}

	[SpecialName]
	private void SetLongLimitReached(bool b)
	{
		longLimitReached = b;
	}

	[SpecialName]
	public bool GetShortLimitReached()
	{
		return shortLimitReached;
	}

	[SpecialName]
	public void SetShortLimitReached(bool b)
	{
		shortLimitReached = b;
	}

	public UsageTimer(int b)
	{
		longLimitArmed = true;
		levelLock = new object();
		SetLevel(b);
		if (GetLevel() > 1)
		{
			shortWatch = new Stopwatch();
			longWatch = new Stopwatch();
		}
	}

	public void BeginSession()
	{
		if (GetLevel() > 1)
		{
			longWatch.Start();
		}
		SetLongLimitReached(b: true);
		longLimitArmed = true;
	}

	public void ResetShortWatch()
	{
		if (GetLevel() > 1)
		{
			shortWatch.Reset();
		}
	}

	public void StartShortWatch()
	{
		if (GetLevel() > 1)
		{
			shortWatch.Start();
		}
	}

	public void CheckShortLimit(int b)
	{
		if (GetLevel() > 1 && shortWatch.Elapsed.TotalSeconds > 5)
		{
			SetShortLimitReached(b: true);
			if (b > 0 && longLimitArmed)
			{
				SetLongLimitReached(b: false);
				longLimitArmed = false;
			}
		}
	}

	public void CheckLongLimit()
	{
		if (GetLevel() > 1 && longWatch.Elapsed.TotalSeconds > 20)
		{
			// Reset also stops the watch, so it stays at zero until BeginSession starts it again.
			longWatch.Reset();
			SetLongLimitReached(b: true);
			longLimitArmed = true;
		}
	}

	public void ResetLongWatch()
	{
		if (GetLevel() > 1)
		{
			longWatch.Reset();
		}
	}
}

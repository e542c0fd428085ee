/*
 * Carries the server's new UI and formatting cultures, which CommServer.FireLanguageChanged queues
 * for every registered client.
 */
using System;
using System.Globalization;

namespace Brarenix.Musketeer.Shared.BrarenixSystemEventArgs
{
	/// <summary>
	/// The server's language changed.
	/// </summary>
	[Serializable]
	public class LanguageChangedEventArgs : EventArgs
	{
		public LanguageChangedEventArgs(CultureInfo uiCulture, CultureInfo culture)
		{
			CurrentUICulture = uiCulture;
			CurrentCulture = culture;
		}

		public CultureInfo CurrentUICulture { get; private set; }

		public CultureInfo CurrentCulture { get; private set; }
	}
}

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
			UICulture = uiCulture;
			Culture = culture;
		}

		public CultureInfo UICulture { get; private set; }

		public CultureInfo Culture { get; private set; }
	}
}

using System;
using Dordebex.PhotoStacker.PhotoStackerLib.Settings;
using Garbera.Licensing;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
	/// <summary>
	/// Raised by a widget when its settings change.
	/// </summary>
	internal delegate void DataChangedEvent(object sender, EventArgs e);

	/// <summary>
	/// Raised by a widget when its StatusMessage changes.
	/// </summary>
	internal delegate void StatusChangedEvent(object sender, EventArgs e);

	/// <summary>
	/// A settings widget of the main window: it shows one settings group and adapts to the licence.
	/// </summary>
	internal interface IWidget
	{
		void ConfigureForLicense(LicenseType license);
		void LoadSettings(SettingsBase settings);
		SettingsBase GetSettings();
	}
}

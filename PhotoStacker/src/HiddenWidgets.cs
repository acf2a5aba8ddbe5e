namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
	/// <summary>
	/// Screensaver settings; the main window makes it hidden.
	/// </summary>
	internal class ScreenSaverWidget : SettingsWidget
	{
	}

	/// <summary>
	/// Picture decoration settings; the main window makes it hidden.
	/// </summary>
	internal class DecorationWidget : SettingsWidget
	{
	}

	/// <summary>
	/// Printing settings; the main window makes it hidden.
	/// </summary>
	internal class PrintWidget : SettingsWidget
	{
	}
}

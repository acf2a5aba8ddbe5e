/*
 * Maps a settings widget to user-facing text by testing its runtime type in an if/else chain.
 * Three lookups follow this pattern: a license warning, a hover help message, and a help link
 * built from a shared base page plus a per-widget anchor. Within each chain the first matching
 * `is` test wins. Any widget type not listed, and a null widget since `is` is false for null,
 * falls back to an empty string, "No help available", or the bare base page.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace Dordebex.PhotoStacker.PhotoStackerGUI {
	/// <summary>
	/// Provides help messages for the user when they hover their mouse
	/// over a specific control in the PhotoStacker WidgetPanel.
	/// </summary>
	public class HelpProvider {
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Provides licensing warning messages.
		/// </summary>
		internal static string GetLicenseMessage(SettingsWidget widget) {
			// Only six widget types carry a license warning; every other type, and null, gets an
			// empty string.
			if (widget is DecorationWidget) {
				return "Your license does not allow picture decorations.";
			}
			else if (widget is NoZoneWidget) {
				return "Your license does not allow NoZones.";
			}
			else if (widget is PictureSourceWidget) {
				return "Your license only allows My Computer sources.";
			}
			else if (widget is PrintWidget) {
				return "Your license does not allow high-resolution printing.";
			}
			else if (widget is ScreenSaverWidget) {
				return "Your license does not allow you to create a PhotoStacker screensaver.";
			}
			else if (widget is TimerWidget) {
				return "Your license does not allow the wallpaper auto-changer to run.";
			}

			return "";
		}


		/// <summary>
		/// Gets the help bubble message for a specific widget.
		/// </summary>
		internal static string GetHelpMessage(SettingsWidget widget) {
			// UserSettingsWidget has help text here but no license warning above; any unlisted
			// type or null gets the fallback message below.
			if (widget is ArrangementWidget) {
				return "Choose how you would like your photos arranged - in a random scattered pattern, or a tiled grid layout.";
			}
			else if (widget is BackgroundWidget) {
				return "Select a style for the wallpaper underneath your pictures.\nChoose a solid color, favorite picture, or tiled image.";
			}
			else if (widget is DecorationWidget) {
				return "Choose a picture frame or other effect to apply to your photos.\nYour originals will not be modified.";
			}
			else if (widget is NoZoneWidget) {
				return "Click on a region to block PhotoStacker from putting pictures there.\nBlocked regions are shown in red.";
			}
			else if (widget is PictureSourceWidget) {
				return "Select where the pictures will come from for your wallpaper.";
			}
			else if (widget is PrintWidget) {
				return "Configure your generated desktop picture for high-resolution printing.";
			}
			else if (widget is ScreenSaverWidget) {
				return "Set up PhotoStacker to create a random wallpaper image in real-time as a screensaver.";
			}
			else if (widget is TimerWidget) {
				return "Start the PhotoStacker Auto-Changer, which will create a new wallpaper image at your specified time interval.";
			}
			else if (widget is UserSettingsWidget) {
				return "These are general settings for the PhotoStacker program.";
			}

			return "No help available";
		}


		/// <summary>
		/// Launches the web browser to display information about a specific widget.
		/// </summary>
		internal static void LaunchWidgetHelp(SettingsWidget widget) {
			// The link comes from the private lookup below, so every widget help request goes
			// through one base page.
			string url = GetWidgetHelpLink(widget);

			// Any exception from Process.Start is caught and logged with the link, so the caller
			// never sees a launch failure.
			try {
				Process.Start(url);
			}
			catch (Exception ex) {
				log.Error("Problem launching " + url, ex);
			}
		}


		/// <summary>
		/// Each widget has its own help link. This method will get that link.
		/// </summary>
		private static string GetWidgetHelpLink(SettingsWidget widget) {
			// Each result is this base page with a fragment anchor appended; for example, a
			// TimerWidget yields the base followed by "timer".
			string baseURL = "http://www.wallpaper-help.example/help/widgets.htm#";

			if (widget is ArrangementWidget) {
				return baseURL + "arrangement";
			}
			else if (widget is BackgroundWidget) {
				return baseURL + "background";
			}
			else if (widget is DecorationWidget) {
				return baseURL + "decoration";
			}
			else if (widget is NoZoneWidget) {
				return baseURL + "nozone";
			}
			else if (widget is PictureSourceWidget) {
				return baseURL + "picturesource";
			}
			else if (widget is PrintWidget) {
				return baseURL + "print";
			}
			else if (widget is ScreenSaverWidget) {
				return baseURL + "screensaver";
			}
			else if (widget is TimerWidget) {
				return baseURL + "timer";
			}
			else if (widget is UserSettingsWidget) {
				return baseURL + "usersettings";
			}

			// An unmatched type or null gets the base page with an empty anchor, which still opens
			// the general page.
			return baseURL;
		}
	}
}

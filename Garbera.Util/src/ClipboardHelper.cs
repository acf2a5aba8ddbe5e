/*
 * Returns clipboard text if any is present; otherwise, when the clipboard holds a file drop list,
 * it returns the full contents of the first dropped file. It returns an empty string when neither
 * is present.
 */
using System;
using System.Windows.Forms;

namespace Garbera.Util
{
	public class ClipboardHelper
	{
		public static string GetClipBoardText()
		{
			IDataObject iData = Clipboard.GetDataObject();
			string strText = "";

			if (iData.GetDataPresent(DataFormats.Text))
			{
				strText = (string)iData.GetData(DataFormats.Text);
			}
			else if (iData.GetDataPresent(DataFormats.FileDrop))
			{
				string[] fileNames = (string[])iData.GetData(DataFormats.FileDrop, false);
				if (fileNames != null && fileNames.Length >= 0)
				{
					System.IO.StreamReader reader = null;
					try
					{
						// try to access the first one
						reader = System.IO.File.OpenText(fileNames[0]);
						strText = reader.ReadToEnd();
					}
					catch (Exception)
					{

					}
					finally
					{
						if (reader != null)
						{
							reader.Close();
						}
					}
				}
			}
			return strText;
		}
	}
}

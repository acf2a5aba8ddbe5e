using System.Collections.Generic;
using System.Text;

namespace Garbera.Util.Files
{
	/// <summary>
	/// simple file -> datatable parse class
	/// based on RFC: http://www.ietf.org/rfc/rfc4180.txt
	/// </summary>
	public class FileRecord
	{
		/// <summary>
		/// Fields are stored in the order they appear in the line, and the reader has already
		/// removed the quote characters.
		/// </summary>
		private List<string> m_Fields;

		internal FileRecord()
		{
			m_Fields = new List<string>();
		}

		public List<string> Fields
		{
			get { return m_Fields; }
			// The setter replaces the list, so an earlier reference to Fields no longer sees later
			// changes.
			set { m_Fields = value; }
		}


		/// <summary>
		/// for debugging only!
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder(m_Fields.Count * 16);
			for (int i = 0; i < m_Fields.Count; i++)
			{
				builder.Append("Field " + i + ": " + m_Fields[i] + "   ");
			}

			return builder.ToString();
		}
	}


}

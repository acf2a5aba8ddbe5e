using System;
using System.Collections.Generic;

namespace Garbera.Util.Files
{
	/// <summary>
	/// simple file -> datatable parse class
	/// based on RFC: http://www.ietf.org/rfc/rfc4180.txt
	/// </summary>
	public class TextFile
	{
		private bool m_HasHeader;
		private FileRecord m_HeaderRecord;
		private List<FileRecord> m_Records;

		/// <summary>
		/// Just a default constructor
		/// </summary>
		internal TextFile()
		{
			m_Records = new List<FileRecord>();
		}

		/// <summary>
		/// This only records the flag, because the reader has already split off the header.
		/// </summary>
		public bool HasHeader
		{
			get { return m_HasHeader; }
			set { m_HasHeader = value; }
		}

		public FileRecord HeaderRecord
		{
			get { return m_HeaderRecord; }
			set { m_HeaderRecord = value; }
		}

		public List<FileRecord> Records
		{
			get { return m_Records; }
			set { m_Records = value; }
		}

		/// <summary>
		/// Returns the field for the specified record. If the field is not populated, then
		/// an empty string is returned
		/// </summary>
		/// <param name="recordIndex">Should be 0 for the first record, as no header would exist then</param>
		/// <param name="fieldIndex"></param>
		/// <returns></returns>
		public string GetField(int recordIndex, int fieldIndex)
		{
			// Record indices exclude the header, which is kept in HeaderRecord.
			if (recordIndex < 0 || recordIndex > m_Records.Count - 1 || fieldIndex < 0)
			{
				throw new ArgumentOutOfRangeException("Must specify index >=0, and record index < count");
			}

			FileRecord rec = m_Records[recordIndex];

			// A missing or null field reads as an empty string, so short records do not throw.
			if (fieldIndex > rec.Fields.Count - 1 || rec.Fields[fieldIndex] == null)
			{
				return "";
			}
			else
			{
				return rec.Fields[fieldIndex];
			}
		}
	}
}

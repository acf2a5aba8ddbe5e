using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Garbera.Util.Files
{
	/// <summary>
	/// simple file -> datatable parse class
	/// based on RFC: http://www.ietf.org/rfc/rfc4180.txt
	/// </summary>
	public class TextFileReader
	{
		/// <summary>
		/// A delimiter set by one call persists for later calls on the same instance only.
		/// </summary>
		private char m_Delimiter = ',';
		private static char m_QuoteChar = '"';

		public TextFile LoadFile(string filename, bool hasHeader, char delimiter)
		{
			m_Delimiter = delimiter;

			return LoadFile(filename, hasHeader);
		}

		public TextFile LoadFile(string filename, bool hasHeader)
		{
			if (!File.Exists(filename))
			{
				throw new ArgumentException("File must exist.");
			}

			StreamReader reader = null;
			TextFile file = null;
			try
			{
				reader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read));
				file = LoadFile(reader, hasHeader);
			}
			catch (Exception)
			{
				// Any read or parse failure is reported as this IOException.
				throw new IOException("Unknown error parsing file.");
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}

			return file;
		}

		public TextFile LoadFile(StreamReader reader, bool hasHeader)
		{
			if (reader == null)
			{
				throw new NullReferenceException("StreamReader cannot be null.");
			}

			List<FileRecord> records = new List<FileRecord>();
			FileRecord rec = new FileRecord();

			List<char> chars = new List<char>();

			bool inQuote = false;
			char character;
			while (!reader.EndOfStream)
			{
				character = (char)reader.Read();

				// Quote characters toggle quoting and are not stored, but a doubled quote inside
				// quotes stands for one quote. While quoting is on, delimiters and newlines are
				// kept as field text.
				if (character.Equals(m_QuoteChar))
				{
					if (inQuote && reader.Peek() == m_QuoteChar)
					{
						chars.Add((char)reader.Read());
					}
					else if (inQuote)
					{
						inQuote = false;
					}
					else
					{
						inQuote = true;
					}
				}
				else if (inQuote)
				{
					// add the character no matter what
					chars.Add(character);
				}
				else if (character.Equals(m_Delimiter))
				{
					rec.Fields.Add(CharsToString(chars));
					chars.Clear();
				}
				else if (character.Equals('\r') && reader.Peek() == '\n')
				{
					// the carriage return of a CRLF line end is no field text
				}
				else if (character.Equals('\n'))
				{
					rec.Fields.Add(CharsToString(chars));
					chars.Clear();

					// start a new record
					records.Add(rec);
					rec = new FileRecord();
				}
				else
				{
					chars.Add(character);
				}
			}

			// flush the last record, if it has any fields or pending characters
			if (rec.Fields.Count != 0 || chars.Count != 0)
			{
				// A file without a trailing newline still yields its last record, and a trailing
				// newline adds no empty record.
				rec.Fields.Add(CharsToString(chars));
				records.Add(rec);
			}

			TextFile file = new TextFile();

			file.HasHeader = hasHeader;
			if (file.HasHeader)
			{
				// The first parsed record becomes the header. With no records this throws, which
				// the file overload reports as IOException.
				file.HeaderRecord = records[0];
				records.RemoveAt(0);
			}

			file.Records = records;

			return file;
		}

		private string CharsToString(List<char> chars)
		{
			StringBuilder builder = new StringBuilder(chars.Count);
			foreach (char ch in chars)
			{
				builder.Append(ch);
			}

			return builder.ToString();
		}
	}
}

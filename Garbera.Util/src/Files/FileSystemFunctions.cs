using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using log4net;
using System.Reflection;

namespace Garbera.Util.Files
{
	/// <summary>
	/// Contains helper functions for dealing with the file system
	/// </summary>
	public static class FileSystemFunctions
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static void WriteTextFile(string filename, string text)
		{
			// The folder must already exist, because this method never creates it. A bare file
			// name is in the current folder.
			if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(filename))))
			{
				throw new DirectoryNotFoundException("Folder does not exist for file");
			}

			StreamWriter writer = null;
			try
			{
				// FileMode.Create truncates an existing file. Write errors are logged and
				// rethrown, so callers know that the file was not written.
				writer = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write));
				writer.Write(text);
			}
			catch (Exception e)
			{
				log.Error("Problem writing file: " + filename, e);
				throw;
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
		}
        
        /// <summary>
        /// Writes a list of strings to a text file.  Each string will be on its own line.
        /// </summary>
        /// <param name="filename">The file to write to.</param>
        /// <param name="lines">The list of strings to write.</param>
        public static void WriteFileLines(string filename, List<string> lines)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in lines)
            {
                // AppendLine adds Environment.NewLine after every line, so the file ends with a
                // line break.
                sb.AppendLine(line);
            }
            WriteTextFile(filename, sb.ToString());
        }

        /// <summary>
        /// Reads in all of the lines of a text file and returns them as a List
        /// </summary>
        /// <param name="filename">The text file to read.</param>
        /// <returns>a List of the lines of the file.</returns>
        public static List<string> LoadFileLines(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("Specified file does not exist: " + filename);
            }

            StreamReader reader = null;
            List<string> lines = new List<string>();
            try
            {
                reader = new StreamReader(new FileStream(filename, FileMode.Open, FileAccess.Read));
                // Read errors are logged and rethrown, so no partial list passes for the file.
                while (reader.Peek() > -1)
                {
                    string line = reader.ReadLine();
                    lines.Add(line);
                }
            }
            catch (Exception e)
            {
                log.Error("Problem reading file", e);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return lines;
        }

		/// <summary>
		/// Deletes a file whose name contains the filtered search 
		/// string
		/// </summary>
		/// <param name="filepath"></param>
		/// <param name="containsFilter"></param>
		public static void DeleteFilteredFiles(string filepath, string containsFilter)
		{
			if (!Directory.Exists(filepath))
			{
				return;
			}

			// Only top-level files are considered, and the filter is a case-sensitive substring of
			// the file name. A failed delete is logged, and the remaining files are still
			// processed.
			string[] files = Directory.GetFiles(filepath);
			if (CommonFunctions.IsCollectionEmpty(files))
			{
				return;
			}

			for (int i = 0; i < files.Length; i++)
			{
				try
				{
					if (Path.GetFileName(files[i]).Contains(containsFilter))
					{
						File.Delete(files[i]);
					}
				}
				catch (Exception e)
				{
					log.Error("Problem deleting file: " + files[i], e);
				}
			}
		}

		public static void CopyDirectory(string source, string destination)
		{
			// Deleting first makes the destination mirror the source, so the sync below runs
			// without pruning. The copy runs synchronously on the calling thread.
			if (Directory.Exists(destination))
			{
				Directory.Delete(destination, true);
			}
			DirectorySynchronizer dsync = new DirectorySynchronizer();
			dsync.SynchronizeDirectories(source, destination, SearchOption.AllDirectories, false, null, null, null);
		}

		/// <summary>
		/// Characters that are illegal in filenames/paths are replaced by something else
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="replacement"></param>
		/// <returns></returns>
		public static string ReplaceIllegalFilenameCharacters(string filename, string replacement)
		{
			// This regex alternation matches \ / : * ? " < > |. For example, "a:b?.txt" with "_"
			// gives "a_b_.txt".
			string illegal = "\\\\|/|:|\\*|\\?|\"|<|>|\\|";
			// special case - check for character being replaced with already replaced with
			// illegal character
			if (replacement.Length > 0 && illegal.Contains(replacement))
			{
				// A replacement is rejected only when it occurs inside the pattern text, such as
				// "/" or "|". "_" passes, and so does "", which strips the characters.
				throw new ArgumentException("Replacement character cannot be illegal");
			}

			return Regex.Replace(filename, illegal, replacement);
		}

		#region Paging Stuffs
		/// <summary>
		/// Uses file system searching to try to find a file somewhere in the subdirectory
		/// tree of the given root directory. Uses the filename's extension for pre-filtering
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="rootDirectory"></param>
		/// <returns></returns>
		public static string GuessFilePath(string filename, string rootDirectory, bool includeSubdirectories)
		{
			log.Debug("Guessing filepath for " + filename + ", starting in " + rootDirectory + ", recursive? " + includeSubdirectories);

			SearchOption searchOption = SearchOption.TopDirectoryOnly;
			if (includeSubdirectories)
			{
				searchOption = SearchOption.AllDirectories;
			}

			string fileExtension = Path.GetExtension(filename);

			// On Windows the extension pattern is case-insensitive, while the name check below is
			// exact and case-sensitive.
			string[] files = Directory.GetFiles(rootDirectory, "*" + fileExtension, searchOption);

			// Sorting makes the chosen match deterministic when the name occurs in several
			// subfolders.
			Array.Sort(files);

			string newPath = null;
			foreach (string path in files)
			{
				if (Path.GetFileName(path).Equals(filename))
				{
					newPath = path;
					break;
				}
			}

			log.Debug("Guessing path: " + newPath);

			// The result is null when no file with exactly that name is found.
			return newPath;
		}
		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using System.Reflection;
using Garbera.Util.Threading;

namespace Garbera.Util.Files
{
	/// <summary>
	/// Synchronizes two directories, adding subfolders, as needed,
	/// and also sending a synch status whenever a folder is checked.
	/// </summary>
	public class DirectorySynchronizer : CancelableTask
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public void SynchronizeDirectories(string sourcePath, string destPath)
		{
			this.SynchronizeDirectories(sourcePath, destPath, SearchOption.TopDirectoryOnly);
		}

		public void SynchronizeDirectories(string sourcePath, string destPath, SearchOption searchOption)
		{
			this.SynchronizeDirectories(sourcePath, destPath, searchOption, true);
		}

		public void SynchronizeDirectories(string sourcePath, string destPath, SearchOption searchOption, bool pruneDestination)
		{
			this.SynchronizeDirectories(sourcePath, destPath, searchOption, pruneDestination, null, null, null);
		}

		public void SynchronizeDirectories(string sourcePath, string destPath, bool pruneDestination)
		{
			this.SynchronizeDirectories(sourcePath, destPath, SearchOption.TopDirectoryOnly, pruneDestination);
		}

		public void SynchronizeDirectories(string sourcePath, string destPath, SearchOption searchOption, bool pruneDestination, List<string> filteredDirectories, List<string> filteredFiles, string fileIncludeFilter)
		{

			// This clears any earlier StopTask, so a reused instance can run again.
			this.Quit = false;

			if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(destPath))
			{
				throw new ArgumentException("Source or destination paths cannot be null/empty");
			}

			if (!Directory.Exists(sourcePath))
			{
				throw new DirectoryNotFoundException("Source path does not exist");
			}

			// if this path contains a filtered folder, skip it
			if (PathContainsFilters(sourcePath, filteredDirectories))
			{
				// A filtered source returns before the destination folder is created or anything
				// is synced.
				return;
			}

			if (!Directory.Exists(destPath))
			{
				// create the destination directory, first
				Directory.CreateDirectory(destPath);
			}

			log.Debug("Syncing directory trees, recursion: " + searchOption.ToString() + " prune: " + pruneDestination);
			log.Debug("Source: " + sourcePath);
			log.Debug("Destination: " + destPath);

			// get the directories in a flat list
			DirectoryInfo sourceDirectoryInfo = new DirectoryInfo(sourcePath);
			DirectoryInfo destDirectoryInfo = new DirectoryInfo(destPath);

			// first, sync the files in the top directory
			SyncFiles(destPath, "", sourceDirectoryInfo, destDirectoryInfo, pruneDestination, filteredFiles, fileIncludeFilter);
			// Top-level files are always synced first, and subfolders are handled only with
			// AllDirectories.
			if (searchOption == SearchOption.TopDirectoryOnly)
			{
				// all done
				return;
			}

			// get a dictionary of the paths where the keys are just partial paths from
			// the root directory itself. If we don't do this, then the source and destination
			// directories will never match, as they begin at different spots on the disk.
			DirectoryInfo[] sourceDirectories = sourceDirectoryInfo.GetDirectories("*", SearchOption.AllDirectories);

			DirectoryInfo[] destDirectories = destDirectoryInfo.GetDirectories("*", SearchOption.AllDirectories);

			Dictionary<string, DirectoryInfo> sourceDictionary = new Dictionary<string, DirectoryInfo>(sourceDirectories.Length);
			Dictionary<string, DirectoryInfo> destDictionary = new Dictionary<string, DirectoryInfo>(destDirectories.Length);

			// fill the dictionaries
			// Keys are what follows each root's own full name, so a relative root or one with a
			// trailing separator gives the same keys.
			int sourceRootLength = sourceDirectoryInfo.FullName.TrimEnd(Path.DirectorySeparatorChar).Length;
			int destRootLength = destDirectoryInfo.FullName.TrimEnd(Path.DirectorySeparatorChar).Length;
			foreach (DirectoryInfo sourceDir in sourceDirectories)
			{
				// Keys keep the leading separator, so destPath + key rebuilds the matching path.
				// For example, source C:\a with C:\a\b\c gives \b\c, and destination D:\x yields
				// D:\x\b\c.
				sourceDictionary.Add(sourceDir.FullName.Substring(sourceRootLength), sourceDir);
			}

			foreach (DirectoryInfo destDir in destDirectories)
			{
				destDictionary.Add(destDir.FullName.Substring(destRootLength), destDir);
			}

			// Pruning runs before creation, so folders added below are never considered for
			// deletion. It ignores filteredDirectories, so a destination-only folder is removed
			// even when it matches a filter.
			if (pruneDestination)
			{
				// iterate over the directories in the DEST dictionary in order to remove directories that
				// have been deleted at the source
				foreach (string dirKey in destDictionary.Keys)
				{
					if (!sourceDictionary.ContainsKey(dirKey))
					{
						log.Debug("Dir didn't exist at source, deleting from dest: " + dirKey);
						try
						{
							// The delete is recursive. A child listed after its already deleted
							// parent throws, which is only written to the console and does not
							// stop the sync.
							destDictionary[dirKey].Delete(true);
						}
						catch (System.Exception e)
						{
							Console.WriteLine(e.ToString());
						}
					}
				}
			}

			// now iterate over the source dictionary to sync files in each directory, and create
			// directories, as needed
			foreach (string sourceDirKey in sourceDictionary.Keys)
			{
				// Cancellation is checked once per folder here, and SyncFiles checks again per
				// file.
				if (Quit)
				{
					return;
				}

				this.SetStatusMessage("Syncing folder: " + sourceDirKey);

				string destPathKey = destPath + sourceDirKey;

				// Folder filters are matched against the destination path, not the source path.
				if (PathContainsFilters(destPathKey, filteredDirectories))
				{
					continue;
				}

				if (!destDictionary.ContainsKey(sourceDirKey))
				{
					// doesn't exist at the destination - create it
					Directory.CreateDirectory(destPathKey);
					// The new folder is added to the dictionary so the lookup below finds it.
					destDictionary.Add(sourceDirKey, new DirectoryInfo(destPathKey));
					log.Debug("Dir didn't exist at dest, creating: " + destPathKey);
				}
				else
				{
					log.Debug("Dir already exists at dest: " + sourceDirKey);
				}

				// now iterate over the files in this directory
				DirectoryInfo sourceDirInfo = sourceDictionary[sourceDirKey];
				DirectoryInfo destDirInfo = destDictionary[sourceDirKey];
				SyncFiles(destPath, sourceDirKey, sourceDirInfo, destDirInfo, pruneDestination, filteredFiles, fileIncludeFilter);
			}
		}

		/// <summary>
		/// This is a case-insensitive substring match on the whole path, so filter "bin" also
		/// matches C:\cabin\file.txt. A null filter list matches nothing, and an empty path throws.
		/// </summary>
		private static bool PathContainsFilters(string path, List<string> filters)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException("path is null or empty");
			}

			if (filters == null)
			{
				// nothing to filter
				return false;
			}

			string lowerPath = path.ToLower();
			foreach (string filter in filters)
			{
				log.Debug("Checking filter [" + filter + "] against path [" + path + "]");
				if (lowerPath.Contains(filter.ToLower()))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This function approaches the problem in a little bit differently than 
		/// DirectoryInfo.CopyTo() - this function ADDS and, unless pruning is requested,
		/// does not DELETE anything from the destination.
		/// 
		/// Syncs the files in two directories.
		/// </summary>
		/// <param name="dirName"></param>
		/// <param name="sourceDirInfo"></param>
		/// <param name="destDirInfo"></param>
		/// <param name="pruneDestination">
		/// If true, removes deleted files from the destination. Otherwise, the files that
		/// have been deleted from the source will remain in the destination folder.
		/// </param>
		private void SyncFiles(string destRootPath, string dirName, DirectoryInfo sourceDirInfo, DirectoryInfo destDirInfo, bool pruneDestination, List<string> filteredFiles, string fileIncludeFilter)
		{
			if (Quit)
			{
				return;
			}

			// Only the direct files of each folder are read here, because subfolders are synced by
			// the caller.
			FileInfo[] sourceFiles = sourceDirInfo.GetFiles();
			FileInfo[] destFiles = destDirInfo.GetFiles();

			Dictionary<string, FileInfo> sourceDictionary = new Dictionary<string, FileInfo>(sourceFiles.Length);
			Dictionary<string, FileInfo> destDictionary = new Dictionary<string, FileInfo>(destFiles.Length);

			// fill the dictionaries
			foreach (FileInfo sourceFile in sourceFiles)
			{
				// Files are paired by name only. Size and content are never compared.
				sourceDictionary.Add(sourceFile.Name, sourceFile);
			}

			foreach (FileInfo destFile in destFiles)
			{
				destDictionary.Add(destFile.Name, destFile);
			}

			// File pruning ignores filteredFiles and fileIncludeFilter, so any destination file
			// missing from the source is deleted. A failed delete is logged and skipped.
			if (pruneDestination)
			{
				// iterate over the files in the destination and see which ones are missing from
				// the source
				foreach (string destKey in destDictionary.Keys)
				{
					if (!sourceDictionary.ContainsKey(destKey))
					{
						// doesn't exist at source - delete
						log.Debug("File didn't exist at source, deleting from dest: " + destKey);
						try
						{
							destDictionary[destKey].Delete();
						}
						catch (Exception e)
						{
							log.Debug("Problem deleting key", e);
						}
					}
				}
			}

			// now iterate over the source records and add those that are in the source but not in the
			// destination
			foreach (string sourceKey in sourceDictionary.Keys)
			{
				if (Quit)
				{
					return;
				}

				// dirName is empty for the top folder and starts with a separator for subfolders,
				// as built by the caller.
				string destPathKey = Path.Combine(destRootPath + dirName, sourceKey);

				// This is matched against the full destination path, so a file filter can also hit
				// folder names.
				if (PathContainsFilters(destPathKey, filteredFiles))
				{
					continue;
				}

				if (!destDictionary.ContainsKey(sourceKey))
				{
					// doesn't exist in the dest folder
					FileInfo sourceFile = sourceDictionary[sourceKey];					

					// The include filter is a case-sensitive substring of the full destination
					// path and applies only to files not yet at the destination.
					if (string.IsNullOrEmpty(fileIncludeFilter))
					{
						sourceFile.CopyTo(destPathKey, true);
						Console.WriteLine("File didn't exist at dest, copying: " + destPathKey);
					}
					else if (destPathKey.Contains(fileIncludeFilter))
					{
						sourceFile.CopyTo(destPathKey, true);
						Console.WriteLine("File didn't exist at dest and matches filter, copying: " + destPathKey);
					}
					else
					{
						Console.WriteLine("File didn't contain file filter: " + destPathKey + " | " + "Filter: " + fileIncludeFilter);
					}

				}
				else
				{
					Console.WriteLine("File already exists at dest: " + sourceKey);

					// file exists in destination - compare "last modified" times and replace if the source is newer
					FileInfo sourceFile = sourceDictionary[sourceKey];
					FileInfo destFile = destDictionary[sourceKey];

					// Existing files are replaced only when the source is strictly newer, even if
					// they fail the include filter. Equal times keep the destination copy.
					if (sourceFile.LastWriteTime > destFile.LastWriteTime)
					{
						sourceFile.CopyTo(destPathKey, true);
						Console.WriteLine("Source file is newer, copying: " + destPathKey);
					}
					else
					{
						Console.WriteLine("Dest file is newer, keeping: " + sourceKey);
					}
				}
			}
		}
	}
}

/*
 * A console demo runs Garbera library calls on fixed input and prints each result. It covers set
 * union, intersection and complement, and parsing a semicolon-separated file with a header and
 * quoted fields. It also synchronizes a folder into one holding extra entries, reads back text put
 * on the clipboard, and compares version strings. It checks nothing itself, so the printed lines
 * are the outcome. Its files live in a photostacker-example folder under the temp path, which is
 * deleted first so each run starts empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Garbera.Updater;
using Garbera.Util;
using Garbera.Util.Files;

namespace LibraryExample
{
    /// <summary>
    /// Runs, on input that it makes, the library calls that no program of this project reaches,
    /// and prints what they return.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms clipboard access needs a single-threaded apartment and throws on other
        /// threads.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Set<string> a = new Set<string>(new[] { "red", "green", "blue" });
            // b shares "blue" with a and adds "yellow", so each operation meets an element in both
            // sets and one in only one.
            string[] b = { "blue", "yellow" };
            Console.WriteLine("Union: " + string.Join(", ", a.Union(b)));
            Console.WriteLine("Intersection: " + string.Join(", ", a.Intersect(b)));
            Console.WriteLine("Complement: " + string.Join(", ", a.Complement(b)));

            string folder = Path.Combine(Path.GetTempPath(), "photostacker-example");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            string data = Path.Combine(folder, "albums.txt");
            // After the header comes a record whose quoted fields hold the separator and a line
            // break, then a plain record.
            File.WriteAllText(data, "artist;album\n\"Band; The\";\"First\nSecond\"\nSolo;Quiet");
            TextFile text = new TextFileReader().LoadFile(data, true, ';');
            Console.WriteLine("Header: " + string.Join(" | ", text.HeaderRecord.Fields));
            foreach (FileRecord record in text.Records)
            {
                // Line breaks inside fields are printed as \n, so each record stays on one console
                // line.
                Console.WriteLine("Record: " + string.Join(" | ", record.Fields).Replace("\n", "\\n"));
            }

            string source = Path.Combine(folder, "source");
            string dest = Path.Combine(folder, "dest");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            // The destination gets a folder and a file that the source lacks, so the listing shows
            // what happens to such extras.
            Directory.CreateDirectory(Path.Combine(dest, "old"));
            File.WriteAllText(Path.Combine(dest, "stale.txt"), "stale");
            new DirectorySynchronizer().SynchronizeDirectories(source, dest, SearchOption.AllDirectories, true);
            List<string> synced = new List<string>();
            foreach (string entry in Directory.GetFileSystemEntries(dest, "*", SearchOption.AllDirectories))
            {
                // Drops the destination path and its separator, so dest/sub/b.txt prints as
                // sub/b.txt; the list is sorted for a fixed order.
                synced.Add(entry.Substring(dest.Length + 1));
            }
            synced.Sort();
            Console.WriteLine("Synchronized: " + string.Join(", ", synced));

            Clipboard.SetText("text from the clipboard");
            Console.WriteLine("Clipboard: " + ClipboardHelper.GetClipBoardText());

            // The pairs test numeric against textual order of parts ("10" sorts before "2" as
            // text), a trailing letter, and equal versions.
            foreach (string[] pair in new[] { new[] { "1.2.0", "1.10.0" }, new[] { "2.0.1b", "2.0.1" }, new[] { "3.0.0", "3.0.0" } })
            {
                VersionInfo left = new VersionInfo();
                left.Version = pair[0];
                VersionInfo right = new VersionInfo();
                right.Version = pair[1];
                Console.WriteLine("Compare " + pair[0] + " to " + pair[1] + ": " + left.CompareTo(right));
            }
        }
    }
}

/*
 * Unit tests for the shared utility library: a restartable background worker, a set type, a
 * delimited text reader, a directory synchronizer, file and line helpers, keyword splitting, image
 * scaling, and version parsing and update checks. Each test builds its input in memory or in a
 * folder from TestSupport.NewFolder, calls the code under test and checks the results with xUnit
 * assertions. The update tests also serve a version file over a local HttpListener. They answer
 * the update dialog from an Application.Idle handler, because CheckForUpdate shows that dialog
 * modally and returns only after it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Dordebex.Util;
using Dordebex.Util.Imaging;
using Garbera.Licensing;
using Garbera.Updater;
using Garbera.Util;
using Garbera.Util.Files;
using Garbera.Util.Threading;
using Xunit;

namespace PhotoStacker.Tests
{
    public class ThreadWorkerTests
    {
        /// <summary>
        /// Counts its runs, reports each one through StatusChanged and signals Started once DoWork
        /// is under way. With Loop set it spins until stopThread is set, and it raises
        /// WorkCompleted only when it was not stopped, so a stopped run leaves the completion count
        /// unchanged.
        /// </summary>
        class CountingWorker : ThreadWorker
        {
            public int Runs;
            public bool Loop;
            /// <summary>
            /// A ManualResetEvent stays signalled after its first Set; nothing here resets it
            /// between runs.
            /// </summary>
            public ManualResetEvent Started = new ManualResetEvent(false);

            protected override void DoWork()
            {
                Runs++;
                RaiseStatusChanged("run " + Runs);
                Started.Set();
                // Polls every 5 ms so that a looping run stays alive until StopAndJoin sets
                // stopThread.
                while (Loop && !stopThread)
                {
                    Thread.Sleep(5);
                }
                // A run ended by a stop skips RaiseWorkCompleted; this is why completed is still 2
                // after the third, stopped run.
                if (!stopThread)
                {
                    RaiseWorkCompleted();
                }
            }
        }

        [Fact]
        public void StartRunsAgainAndStopEndsALoopingRun()
        {
            CountingWorker worker = new CountingWorker();
            int completed = 0, stopped = 0;
            string status = null;
            bool runningInHandler = true;
            // runningInHandler captures IsRunning from inside the WorkCompleted handler; the later
            // assert needs it to be false, so the worker already reports itself idle while its
            // completion handlers run.
            worker.WorkCompleted += (s, e) => { completed++; runningInHandler = worker.IsRunning; };
            worker.WorkStopped += (s, e) => stopped++;
            worker.StatusChanged += (s, e) => status = e.Status;

            // The same worker is started twice in a row, once at default priority and once at
            // BelowNormal, and each start runs DoWork again: Runs reaches 2, completed reaches 2,
            // and status ends as "run 2".
            worker.Start();
            TestSupport.WaitUntil(() => !worker.IsRunning, 5);
            worker.Start(ThreadPriority.BelowNormal);
            TestSupport.WaitUntil(() => !worker.IsRunning, 5);
            Assert.Equal(2, worker.Runs);
            Assert.Equal(2, completed);
            Assert.False(runningInHandler);
            Assert.Equal("run 2", status);

            // The third run loops until stopped: StopAndJoin returns with IsRunning false,
            // WorkStopped fires once and completed stays at 2.
            worker.Loop = true;
            worker.Start();
            Assert.True(worker.Started.WaitOne(5000));
            Assert.True(worker.IsRunning);
            worker.StopAndJoin();
            Assert.False(worker.IsRunning);
            Assert.Equal(1, stopped);
            Assert.Equal(2, completed);
        }
    }

    public class UtilTests
    {
        [Fact]
        public void SetOperations()
        {
            // The duplicate 3 is dropped, so Count is 3. Against {3, 4}, Union gives {1, 2, 3, 4},
            // Intersect gives {3}, and Complement keeps the members of a that are missing from b,
            // which is {1, 2}.
            Set<int> a = new Set<int>(new[] { 1, 2, 3, 3 });
            int[] b = { 3, 4 };
            Assert.Equal(3, a.Count);
            Assert.Equal(new[] { 1, 2, 3, 4 }, Sorted(a.Union(b)));
            Assert.Equal(new[] { 3 }, Sorted(a.Intersect(b)));
            Assert.Equal(new[] { 1, 2 }, Sorted(a.Complement(b)));
        }

        /// <summary>
        /// Copies and sorts the results, so the asserts do not depend on the order in which the set
        /// enumerates its members.
        /// </summary>
        private static List<int> Sorted(IEnumerable<int> items)
        {
            List<int> list = new List<int>(items);
            list.Sort();
            return list;
        }

        [Fact]
        public void TextFileReaderQuotesHeaderAndLastRecord()
        {
            string file = Path.Combine(TestSupport.NewFolder("text"), "data.txt");
            // Holds a header line, then a record whose quoted fields contain the delimiter and a
            // line break, then a last record with no trailing newline. With the header flag true,
            // the first line goes to HeaderRecord and is kept out of Records, which leaves 2
            // records.
            File.WriteAllText(file, "name|note\n\"a|b\"|\"two\nlines\"\nlast|x");
            TextFile text = new TextFileReader().LoadFile(file, true, '|');

            Assert.Equal(new[] { "name", "note" }, text.HeaderRecord.Fields);
            Assert.Equal(2, text.Records.Count);
            Assert.Equal(new[] { "a|b", "two\nlines" }, text.Records[0].Fields);
            Assert.Equal(new[] { "last", "x" }, text.Records[1].Fields);

            // An empty file is not read as zero records: LoadFile throws an IOException.
            File.WriteAllText(file, "");
            Assert.Throws<IOException>(() => new TextFileReader().LoadFile(file, true, '|'));

            // CRLF line ends and a doubled quote; a later reader keeps its own delimiter.
            File.WriteAllText(file, "a|\"say \"\"hi\"\"\"\r\nb|c\r\n");
            // The header flag is false here, so the first line is Records[0]. Inside quotes, a
            // doubled quote becomes a single quote, and the CRLF line ends are not kept in the
            // fields.
            TextFile crlf = new TextFileReader().LoadFile(file, false, '|');
            Assert.Equal(new[] { "a", "say \"hi\"" }, crlf.Records[0].Fields);
            Assert.Equal(new[] { "b", "c" }, crlf.Records[1].Fields);
            // This overload takes no delimiter, and "x,y" splits on the comma.
            File.WriteAllText(file, "x,y");
            Assert.Equal(new[] { "x", "y" }, new TextFileReader().LoadFile(file, false).Records[0].Fields);
        }

        [Fact]
        public void DirectorySynchronizerCopiesPrunesAndFilters()
        {
            // The source has top.txt, sub/inner.txt and skipme/x.txt; the destination starts with
            // stale.txt and an empty folder named gone, which the source lacks.
            string root = TestSupport.NewFolder("sync");
            string source = Path.Combine(root, "source");
            string dest = Path.Combine(root, "dest");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            Directory.CreateDirectory(Path.Combine(source, "skipme"));
            File.WriteAllText(Path.Combine(source, "top.txt"), "top");
            File.WriteAllText(Path.Combine(source, "sub", "inner.txt"), "inner");
            File.WriteAllText(Path.Combine(source, "skipme", "x.txt"), "x");
            Directory.CreateDirectory(Path.Combine(dest, "gone"));
            File.WriteAllText(Path.Combine(dest, "stale.txt"), "old");

            // Runs recursively with the true flag and an exclusion list naming skipme. The asserts
            // show the results: files are copied into matching subfolders, destination entries
            // missing from the source are deleted, and the excluded folder is not created.
            new DirectorySynchronizer().SynchronizeDirectories(source, dest, SearchOption.AllDirectories, true,
                new List<string> { "skipme" }, null, null);

            Assert.Equal("inner", File.ReadAllText(Path.Combine(dest, "sub", "inner.txt")));
            Assert.True(File.Exists(Path.Combine(dest, "top.txt")));
            Assert.False(File.Exists(Path.Combine(dest, "stale.txt")));
            Assert.False(Directory.Exists(Path.Combine(dest, "gone")));
            Assert.False(Directory.Exists(Path.Combine(dest, "skipme")));

            // A source named with a trailing separator gives the same tree.
            string again = Path.Combine(root, "again");
            // A source path ending in a separator must still map sub/inner.txt to the same
            // relative place; the three-argument overload also creates the new destination folder.
            new DirectorySynchronizer().SynchronizeDirectories(source + Path.DirectorySeparatorChar, again, SearchOption.AllDirectories);
            Assert.Equal("inner", File.ReadAllText(Path.Combine(again, "sub", "inner.txt")));
        }

        [Fact]
        public void FileSystemFunctionsIllegalCharactersAndLineFiles()
        {
            // Each of ':', '/' and '?' becomes "_". A replacement that is itself illegal, such as
            // "|", throws ArgumentException, and an empty replacement simply removes the
            // characters.
            Assert.Equal("a_b_c_.txt", FileSystemFunctions.ReplaceIllegalFilenameCharacters("a:b/c?.txt", "_"));
            Assert.Throws<ArgumentException>(() => FileSystemFunctions.ReplaceIllegalFilenameCharacters("a", "|"));
            Assert.Equal("abc.txt", FileSystemFunctions.ReplaceIllegalFilenameCharacters("a:b/c.txt", ""));

            string file = Path.Combine(TestSupport.NewFolder("lines"), "lines.txt");
            // WriteFileLines and LoadFileLines round-trip the list in order; loading a path that
            // does not exist throws FileNotFoundException.
            FileSystemFunctions.WriteFileLines(file, new List<string> { "one", "two" });
            Assert.Equal(new[] { "one", "two" }, FileSystemFunctions.LoadFileLines(file));
            Assert.Throws<FileNotFoundException>(() => FileSystemFunctions.LoadFileLines(file + ".missing"));

            // A bare name is written to the current folder; a target that can't be written fails.
            string current = Directory.GetCurrentDirectory();
            // The current folder is changed only for the bare-name write and is restored in
            // finally, so the rest of the run keeps its working folder.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(file));
            try { FileSystemFunctions.WriteTextFile("bare.txt", "bare"); }
            finally { Directory.SetCurrentDirectory(current); }
            Assert.Equal("bare", File.ReadAllText(Path.Combine(Path.GetDirectoryName(file), "bare.txt")));
            // The target path is an existing folder, so writing it as a file throws
            // UnauthorizedAccessException.
            Assert.Throws<UnauthorizedAccessException>(() => FileSystemFunctions.WriteTextFile(Path.GetDirectoryName(file), "x"));
        }

        [Fact]
        public void KeywordParserSplitsOnCommasAndTrims()
        {
            // Entries are trimmed and the empty entry between ",," is dropped. The second call
            // passes its own separator list, so ";" splits instead of ",".
            Assert.Equal(new[] { "red shoes", "blue" }, KeywordParser.ParseKeywords(" red shoes ,, blue"));
            Assert.Equal(new[] { "a", "b" }, KeywordParser.ParseKeywords("a;b", new[] { ";" }));
        }

        [Fact]
        public void ImageToolsScalingProportionalAndFill()
        {
            // The longer side is scaled to 100 and the other side keeps the ratio: 400x300 gives
            // 100x75, 300x600 gives 50x100, and a 400x200 bitmap scales to 100x50.
            Assert.Equal(new Size(100, 75), ImageTools.GetProportionalSize(new Size(400, 300), 100));
            Assert.Equal(new Size(50, 100), ImageTools.GetProportionalSize(new Size(300, 600), 100));
            using (Bitmap big = new Bitmap(400, 200))
            using (Bitmap scaled = ImageTools.GetScaledImage(big, 100))
            {
                Assert.Equal(new Size(100, 50), scaled.Size);
            }
            // The picture is scaled to cover the target and is centred, so one offset goes
            // negative: a 100x200 image in a 100x100 target sits at y = (100 - 200) / 2 = -50, and
            // a 200x100 image sits at x = -50.
            Assert.Equal(new Rectangle(0, -50, 100, 200), ImageTools.GetFillRectangle(new Size(100, 200), new Size(100, 100)));
            Assert.Equal(new Rectangle(-50, 0, 200, 100), ImageTools.GetFillRectangle(new Size(200, 100), new Size(100, 100)));
        }
    }

    public class UpdaterTests
    {
        /// <summary>
        /// Builds a VersionInfo with only its Version string set.
        /// </summary>
        private static VersionInfo Version(string v)
        {
            VersionInfo info = new VersionInfo();
            info.Version = v;
            return info;
        }

        [Fact]
        public void VersionParsingAndComparisonWithBetas()
        {
            // "1.12.3b" parses into 1, 12 and 3, and the trailing b marks a beta. A beta sorts
            // below the release with the same numbers but above an older release. Parts compare as
            // numbers, so 2.0.0 beats 1.99.99. An empty string gives a MajorVersion of -1.
            VersionInfo beta = Version("1.12.3b");
            Assert.Equal(1, beta.MajorVersion);
            Assert.Equal(12, beta.MinorVersion);
            Assert.Equal(3, beta.Increment);
            Assert.True(beta.IsBeta);
            Assert.True(beta.CompareTo(Version("1.12.3")) < 0);
            Assert.True(Version("1.12.4b").CompareTo(Version("1.12.3")) > 0);
            Assert.True(Version("2.0.0").CompareTo(Version("1.99.99")) > 0);
            Assert.Equal(0, Version("1.2.3").CompareTo(Version("1.2.3")));
            Assert.Equal(-1, Version("").MajorVersion);
        }

        [Fact]
        public void VersionInfoLoadsFromFileAndHttp()
        {
            string file = Path.Combine(TestSupport.NewFolder("version"), "remote.xml");
            VersionInfo remote = Version("2.1.0");
            remote.ProductName = "PhotoStacker";
            // Serialize reports success with true and the file reads back. Deserialize of a path
            // that does not exist returns null rather than throwing.
            Assert.True(remote.Serialize(file));
            Assert.Equal("2.1.0", VersionInfo.Deserialize(file).Version);
            Assert.Null(VersionInfo.Deserialize(file + ".missing"));

            System.Net.HttpListener listener = new System.Net.HttpListener();
            // Random.Next leaves out its upper bound, so the port falls in 20000 to 39999.
            int port = new Random().Next(20000, 40000);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                // A single BeginGetContext answers exactly one request. It returns the serialized
                // file whatever path was asked for, so the Deserialize call on the http address
                // below gets that file back.
                listener.BeginGetContext(ar =>
                {
                    System.Net.HttpListenerContext context = listener.EndGetContext(ar);
                    byte[] body = File.ReadAllBytes(file);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }, null);
                Assert.Equal("PhotoStacker", VersionInfo.Deserialize("http://127.0.0.1:" + port + "/Update.xml").ProductName);
            }
            finally
            {
                // Closing the listener in finally frees the port even when the assert fails.
                listener.Close();
            }
        }

        [Fact]
        public void CheckForUpdateAsksOnlyWhenDueAndNewer()
        {
            // local holds the check state (LastCheck and SkipVersion); remote holds the version on
            // offer, 1.1.0.
            string folder = TestSupport.NewFolder("update");
            string local = Path.Combine(folder, "Update.xml");
            string remote = Path.Combine(folder, "remote.xml");
            VersionInfo remoteInfo = Version("1.1.0");
            remoteInfo.ProductName = "PhotoStacker";
            remoteInfo.Description = "Faster collages";
            remoteInfo.Serialize(remote);

            // Not newer: nothing is shown, the check date is written.
            AutoUpdate.CheckForUpdate(local, remote, "1.1.0", 7);
            Assert.Equal(DateTime.Today, AutoUpdate.Load(local).LastCheck);

            // Newer, but the days have not passed: no dialog (a dialog would block here).
            AutoUpdate.CheckForUpdate(local, remote, "1.0.0", 7);

            // Due and newer: the dialog shows; Ignore skips this version.
            AutoUpdate state = AutoUpdate.Load(local);
            // Moving LastCheck 8 days back passes the 7-day interval, so the next check with an
            // older running version is due and shows the dialog.
            state.LastCheck = DateTime.Today.AddDays(-8);
            state.Save(local);
            string shownText = null;
            EventHandler answer = null;
            // Runs while the modal dialog's message loop idles. It takes itself off
            // Application.Idle first so that it answers only once, gathers the dialog's control
            // texts, and sets DialogResult to Ignore, which closes the dialog and lets
            // CheckForUpdate return.
            answer = (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is UpdateMessageForm)
                    {
                        Application.Idle -= answer;
                        foreach (Control c in form.Controls) shownText += c.Text + "\n";
                        form.DialogResult = DialogResult.Ignore;
                        return;
                    }
                }
            };
            Application.Idle += answer;
            // Blocks until the handler answers. The Ignore answer is stored as SkipVersion =
            // 1.1.0.
            AutoUpdate.CheckForUpdate(local, remote, "1.0.0", 7);
            Assert.Contains("1.1.0", shownText);
            Assert.Contains("Faster collages", shownText);
            Assert.Equal("1.1.0", AutoUpdate.Load(local).SkipVersion);

            // The skipped version is not offered again.
            state = AutoUpdate.Load(local);
            state.LastCheck = DateTime.Today.AddDays(-8);
            state.Save(local);
            // The check is due again but 1.1.0 is skipped, so no dialog opens (one would block
            // here with no handler); LastCheck is still moved to today.
            AutoUpdate.CheckForUpdate(local, remote, "1.0.0", 7);
            Assert.Equal(DateTime.Today, AutoUpdate.Load(local).LastCheck);

            // The product's own check asks over https (not due here, so nothing is fetched).
            StringWriter console = new StringWriter();
            // Console output is redirected to capture the request address this overload logs, and
            // it is restored in finally whether or not the call throws.
            TextWriter stdout = Console.Out;
            Console.SetOut(console);
            try { AutoUpdate.CheckForUpdate(local, "Photo Stacker", 0, "user", "1.0.0", 7, AutoUpdate.SOURCE_TEST); }
            finally { Console.SetOut(stdout); }
            Assert.Contains("URL: https://updates.example/Update.aspx?photo_stacker&", console.ToString());
        }
    }
}

using System;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>The mover's rules, each through evlalix.exe as a process.</summary>
public class RuleTests
{
    /// <summary>
    /// Extension "*" lets every file through; extra keys are appended as given.
    /// </summary>
    private static string Indir(string path, string keys = "")
    {
        return "Path=" + path + "\nNrOfExtensions=1\nExtension1=*\n" + keys + "\n";
    }

    /// <summary>
    /// Each outdir built here takes exactly one indir, given by its number.
    /// </summary>
    private static string Outdir(string path, string incomming, string keys = "")
    {
        return "Path=" + path + "\nNrOfIncomming=1\nIncommingDir1=" + incomming + "\n" + keys + "\n";
    }

    [Fact]
    public void WaitDaysHoldsBackYoungFilesAsDaysOrAsDaysHoursMinutes()
    {
        using (ProgramRun run = new ProgramRun())
        {
            string in1 = run.Folder("in1"), in2 = run.Folder("in2"), out1 = run.Folder("out1"), out2 = run.Folder("out2");
            // WaitDays=1 means one day; "0,0,1" is days, hours, minutes, that is one minute.
            run.Ini(2, 2, "[indir1]\n" + Indir(in1, "WaitDays=1") + "[indir2]\n" + Indir(in2, "WaitDays=0,0,1")
                + "[outdir1]\n" + Outdir(out1, "1") + "[outdir2]\n" + Outdir(out2, "2"));
            string young1 = run.Drop(in1, "young.txt", "y"), young2 = run.Drop(in2, "young.txt", "y");
            // These files are 2 days and 2 minutes old, past their limits, while the new drops are
            // younger.
            File.SetLastWriteTime(run.Drop(in1, "old.txt", "o"), DateTime.Now.AddDays(-2));
            File.SetLastWriteTime(run.Drop(in2, "old.txt", "o"), DateTime.Now.AddMinutes(-2));
            run.Start();

            Assert.True(ProgramRun.WaitFor(() => File.Exists(Path.Combine(out1, "old.txt")) && File.Exists(Path.Combine(out2, "old.txt"))), run.Log);
            // The extra second gives a later cycle the chance to move the young files, so their
            // presence means they were held back.
            Thread.Sleep(1000);
            Assert.True(File.Exists(young1));
            Assert.True(File.Exists(young2));
        }
    }

    [Fact]
    public void OverwriteReplacesOrKeepsNumberedCopies()
    {
        using (ProgramRun run = new ProgramRun())
        {
            string indir = run.Folder("in"), replace = run.Folder("replace"), numbered = run.Folder("numbered");
            // Overwrite=1 replaces the existing file. Overwrite=2 keeps it and writes the new one
            // as a(0).txt.
            run.Ini(1, 2, "[indir1]\n" + Indir(indir) + "[outdir1]\n" + Outdir(replace, "1", "Overwrite=1")
                + "[outdir2]\n" + Outdir(numbered, "1", "Overwrite=2"));
            foreach (string outdir in new[] { replace, numbered })
            {
                run.Drop(outdir, "a.txt", "old");
            }
            string source = run.Drop(indir, "a.txt", "new");
            run.Start();

            Assert.True(ProgramRun.WaitFor(() => !File.Exists(source)), run.Log);
            Assert.Equal("new", File.ReadAllText(Path.Combine(replace, "a.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(numbered, "a.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(numbered, "a(0).txt")));

            // The same file again (size and time) is identical to the last numbered copy.
            File.Copy(Path.Combine(numbered, "a(0).txt"), source);
            Assert.True(ProgramRun.WaitFor(() => !File.Exists(source)), run.Log);
            // No a(1).txt is made, yet the source is still removed.
            Assert.False(File.Exists(Path.Combine(numbered, "a(1).txt")));
        }
    }

    [Fact]
    public void GenerateDateDirPutsTheFileInADateFolderOrLogsABadValue()
    {
        using (ProgramRun run = new ProgramRun())
        {
            string indir = run.Folder("in"), sections = "[indir1]\n" + Indir(indir);
            // Modes for a file dated 2020-03-15: 1 gives "March 2020" from the file time, 2 gives
            // 20200315, 3 and 4 use the same formats on the current time, and 5 and 6 apply
            // GenerateDateDirCustom, giving "2020-03" for the file time and the current month. "x"
            // is rejected, logged, and the file lands directly in the outdir.
            string[] modes = { "1", "2", "3", "4", "5", "6", "x" };
            for (int i = 0; i < modes.Length; i++)
            {
                sections += "[outdir" + (i + 1) + "]\n" + Outdir(run.Folder("out" + modes[i]), "1", "GenerateDateDir=" + modes[i] + "\nGenerateDateDirCustom=yyyy-MM");
            }
            run.Ini(1, modes.Length, sections);
            DateTime fileTime = new DateTime(2020, 3, 15, 12, 0, 0);
            string source = run.Drop(indir, "a.txt", "a");
            File.SetLastWriteTime(source, fileTime);
            run.Start();

            Assert.True(ProgramRun.WaitFor(() => !File.Exists(source)), run.Log);
            DateTime now = DateTime.Now;
            Assert.True(File.Exists(Path.Combine(run.Dir, "out1", string.Format("{0:MMMM yyyy}", fileTime), "a.txt")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "out2", "20200315", "a.txt")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "out3", string.Format("{0:MMMM yyyy}", now), "a.txt")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "out4", now.ToString("yyyyMMdd"), "a.txt")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "out5", "2020-03", "a.txt")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "out6", now.ToString("yyyy-MM"), "a.txt")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "outx", "a.txt")));
            Assert.Contains("GenerateDateDir=bad value, skipping", run.Log);
        }
    }

    [Fact]
    public void SyncCopiesNewerFilesAndKeepsTheSources()
    {
        using (ProgramRun run = new ProgramRun())
        {
            string indir = run.Folder("in"), outdir = run.Folder("out");
            // With Sync=1 files are copied, not moved. The older b.txt in the outdir is replaced
            // because Overwrite=1.
            run.Ini(1, 1, "[indir1]\n" + Indir(indir, "Sync=1") + "[outdir1]\n" + Outdir(outdir, "1", "Overwrite=1"));
            File.SetLastWriteTime(run.Drop(outdir, "b.txt", "old"), DateTime.Now.AddHours(-1));
            string a = run.Drop(indir, "a.txt", "a"), b = run.Drop(indir, "b.txt", "new");
            run.Start();

            Assert.True(ProgramRun.WaitFor(() => File.Exists(Path.Combine(outdir, "a.txt")) && File.ReadAllText(Path.Combine(outdir, "b.txt")) == "new"), run.Log);
            Assert.True(File.Exists(a));
            Assert.True(File.Exists(b));
            Assert.Contains("Copy " + a, run.Log);
        }
    }

    [Fact]
    public void IncludeSubfoldersMirrorsTheTreeAndRemovesEmptiedSubfolders()
    {
        using (ProgramRun run = new ProgramRun())
        {
            string indir = run.Folder("in"), outdir = run.Folder("out");
            // Only *.txt is taken. "sub" empties and is removed, "keep" still holds held.dat so it
            // stays, and the indir itself is never removed.
            run.Ini(1, 1, "[indir1]\n" + Indir(indir, "IncludeSubfolders=1\nNrOfWildCards=1\nWildCard1=*.txt") + "[outdir1]\n" + Outdir(outdir, "1"));
            run.Drop(indir, "top.txt", "t");
            run.Drop(indir, "sub/b.txt", "b");
            string moved = run.Drop(indir, "keep/c.txt", "c"), held = run.Drop(indir, "keep/deep/held.dat", "h");
            run.Start();

            Assert.True(ProgramRun.WaitFor(() => !Directory.Exists(Path.Combine(indir, "sub")) && !File.Exists(moved)), run.Log);
            Assert.Equal("t", File.ReadAllText(Path.Combine(outdir, "top.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(outdir, "sub", "b.txt")));
            Assert.Equal("c", File.ReadAllText(Path.Combine(outdir, "keep", "c.txt")));
            Assert.True(File.Exists(held));
            Assert.True(Directory.Exists(indir));
        }
    }

    [Fact]
    public void SourcesStayWhenAnOutdirDidNotTakeThem()
    {
        using (ProgramRun run = new ProgramRun())
        {
            string sections = "";
            // Indexed by i - 1: out2 builds date folders and out4 forbids overwriting. Indir3
            // alone includes subfolders.
            string[] outdirKeys = { "", "GenerateDateDir=2", "", "Overwrite=0", "" };
            for (int i = 1; i <= 5; i++)
            {
                sections += "[indir" + i + "]\n" + Indir(run.Folder("in" + i), i == 3 ? "IncludeSubfolders=1" : "")
                    + "[outdir" + i + "]\n" + Outdir(run.Folder("out" + i), i.ToString(), outdirKeys[i - 1]);
            }
            // Outdir6 is a missing folder that also takes indir5.
            run.Ini(5, 6, sections + "[outdir6]\n" + Outdir(run.Dir + "/missing", "5"));
            // Read-only counts as locked, moved plainly and into a date folder.
            string locked = run.Drop(Path.Combine(run.Dir, "in1"), "a.txt", "a"), lockedDated = run.Drop(Path.Combine(run.Dir, "in2"), "a.txt", "a");
            File.SetAttributes(locked, FileAttributes.ReadOnly);
            File.SetAttributes(lockedDated, FileAttributes.ReadOnly);
            // Overwrite not allowed, in a subfolder and plainly.
            string existingSub = run.Drop(Path.Combine(run.Dir, "out3"), "sub/b.txt", "old"), existing = run.Drop(Path.Combine(run.Dir, "out4"), "c.txt", "old");
            string refusedSub = run.Drop(Path.Combine(run.Dir, "in3"), "sub/b.txt", "new"), refused = run.Drop(Path.Combine(run.Dir, "in4"), "c.txt", "new");
            // Taken by one of two outdirs; the other is missing.
            string halfTaken = run.Drop(Path.Combine(run.Dir, "in5"), "d.txt", "d");
            run.Start();

            Assert.True(ProgramRun.WaitFor(() => File.Exists(Path.Combine(run.Dir, "out5", "d.txt")) && run.Count("doesnt exist, skipping..") >= 2), run.Log);
            foreach (string source in new[] { locked, lockedDated, refusedSub, refused, halfTaken })
            {
                Assert.True(File.Exists(source), source + "\n" + run.Log);
            }
            Assert.Empty(Directory.GetFiles(Path.Combine(run.Dir, "out1")));
            // The locked source produced no file, not even a date folder holding one.
            Assert.Empty(Directory.GetFiles(Path.Combine(run.Dir, "out2"), "*", SearchOption.AllDirectories));
            Assert.Equal("old", File.ReadAllText(existingSub));
            Assert.Equal("old", File.ReadAllText(existing));
            Assert.Contains("Overwrite not allowed, skipping " + refusedSub, run.Log);
            // For a plain file the message carries only the file name, after "Failed to move"; in
            // a subfolder it carries the full source path.
            Assert.Contains("Failed to move Overwrite not allowed, skipping c.txt from", run.Log);
        }
    }

    [Fact]
    public void HaltOnErrorEndsTheProcessOrSkipsAnIndirThatCantBeListed()
    {
        // With "0", the unlistable indir1 is skipped, indir2 is still moved and the process keeps
        // running. With "1", the process exits with code 255 before indir2's file moves.
        foreach (string halt in new[] { "0", "1" })
        {
            using (ProgramRun run = new ProgramRun())
            {
                string indir = run.Folder("in"), outdir = run.Folder("out");
                run.Ini(2, 1, "[indir1]\n" + Indir(run.Dir + "/missing") + "[indir2]\n" + Indir(indir)
                    + "[outdir1]\nPath=" + outdir + "\nNrOfIncomming=2\nIncommingDir1=1\nIncommingDir2=2\n", "LoggLevel=2\nHaltOnError=" + halt);
                string source = run.Drop(indir, "a.txt", "a");
                run.Start();

                if (halt == "0")
                {
                    Assert.True(ProgramRun.WaitFor(() => !File.Exists(source)), run.Log);
                    Assert.False(run.Exited(0));
                }
                else
                {
                    Assert.True(run.Exited(30000), run.Log);
                    Assert.Equal(255, run.ExitCode);
                    Assert.Contains("can't be found..", run.Log);
                    Assert.True(File.Exists(source));
                }
            }
        }
    }

    [Fact]
    public void LoggLevelZeroWritesNoLogAndGeneralIsReadAgainEachCycle()
    {
        using (ProgramRun run = new ProgramRun())
        {
            string in1 = run.Folder("in1"), in2 = run.Folder("in2"), outdir = run.Folder("out");
            string sections = "[indir1]\n" + Indir(in1) + "[indir2]\n" + Indir(in2)
                + "[outdir1]\nPath=" + outdir + "\nNrOfIncomming=2\nIncommingDir1=1\nIncommingDir2=2\n";
            // Only one indir is counted, so in2 is not scanned and its file stays.
            run.Ini(1, 1, sections, "LoggLevel=0\nHaltOnError=0");
            string source = run.Drop(in2, "a.txt", "a");
            run.Start();
            // "Logged in as" still shows up at LoggLevel=0, but no "Moving" line does.
            Assert.True(ProgramRun.WaitFor(() => run.Log.Contains("Logged in as")), run.Log);
            Thread.Sleep(1000);
            Assert.True(File.Exists(source));

            // Raising the indir count while the program runs takes effect on the next cycle.
            run.Ini(2, 1, sections, "LoggLevel=0\nHaltOnError=0");
            Assert.True(ProgramRun.WaitFor(() => !File.Exists(source)), run.Log);
            Assert.True(File.Exists(Path.Combine(outdir, "a.txt")));
            Assert.DoesNotContain("Moving", run.Log);
        }
    }
}

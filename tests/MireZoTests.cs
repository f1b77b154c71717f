using System.IO;
using Xunit;

/// <summary>The mireZo library's service and worker, under mono-service through the test host.</summary>
public class MireZoTests
{
    /// <summary>
    /// The test host process loads mireZo.dll and runs it as a service.
    /// </summary>
    private static ProgramRun MireZoRun()
    {
        return new ProgramRun("mireZoHost.exe", "mireZo.dll");
    }

    [Fact]
    public void SourcesStayWhenAnOutdirDidNotTakeThemOrFilesAreHeldBelowThem()
    {
        using (ProgramRun run = MireZoRun())
        {
            string in1 = run.Folder("in1"), in2 = run.Folder("in2"), out1 = run.Folder("out1"), out2 = run.Folder("out2");
            run.Ini(2, 3, "[indir1]\nPath=" + in1 + "\nNrOfExtensions=1\nExtension1=txt\nIncludeSubfolders=1\n"
                + "[indir2]\nPath=" + in2 + "\nNrOfExtensions=1\nExtension1=*\n"
                + "[outdir1]\nPath=" + out1 + "\nNrOfIncomming=1\nIncommingDir1=1\n"
                + "[outdir2]\nPath=" + out2 + "\nNrOfIncomming=1\nIncommingDir1=2\n"
                + "[outdir3]\nPath=" + run.Dir + "/missing\nNrOfIncomming=1\nIncommingDir1=2\n");
            // held.dat does not match txt, so it and the folders above it stay. sub/a.txt is
            // recreated under out1/sub.
            string moved = run.Drop(in1, "sub/a.txt", "a"), held = run.Drop(in1, "sub/deep/held.dat", "h");
            // The outdir has no Overwrite key, so the existing b.txt keeps "old" and the source
            // stays.
            string existing = run.Drop(out1, "b.txt", "old"), refused = run.Drop(in1, "b.txt", "new");
            // out2 takes c.txt, but its other outdir is missing, so the source stays.
            string halfTaken = run.Drop(in2, "c.txt", "c");
            run.StartService("mireZoHost.exe");

            Assert.True(ProgramRun.WaitFor(() => !File.Exists(moved) && File.Exists(Path.Combine(out2, "c.txt")) && run.Count("doesnt exist, skipping..") >= 2), run.Log);
            Assert.Equal("a", File.ReadAllText(Path.Combine(out1, "sub", "a.txt")));
            Assert.True(File.Exists(held), run.Log);
            Assert.True(File.Exists(refused), run.Log);
            Assert.Equal("old", File.ReadAllText(existing));
            Assert.True(File.Exists(halfTaken), run.Log);
        }
    }

    [Fact]
    public void StopAfterAPauseInTheMiddleOfAScanEndsTheServiceOnceTheScanIsDone()
    {
        // Stop while the paused scan still runs, and once it has ended.
        foreach (bool scanDone in new[] { false, true })
        {
            using (ProgramRun run = MireZoRun())
            {
                string indir = run.Folder("in"), outdir = run.Folder("out");
                run.Ini(1, 1, "[indir1]\nPath=" + indir + "\nNrOfExtensions=1\nExtension1=*\n[outdir1]\nPath=" + outdir + "\nNrOfIncomming=1\nIncommingDir1=1\n");
                run.StartService("mireZoHost.exe");
                Assert.True(ProgramRun.WaitFor(() => run.Log.Contains("evlalix started in service mode")), run.Log);
                for (int i = 0; i < 40; i++)
                {
                    run.Drop(indir, "f" + i + ".txt", "f");
                }
                Assert.True(ProgramRun.WaitFor(() => Directory.GetFiles(outdir).Length > 0), run.Log);
                run.Signal("USR1");
                // "Uptime" is logged when the pause begins. In the scanDone pass, the test also
                // waits until the indir is empty.
                Assert.True(ProgramRun.WaitFor(() => run.Log.Contains("Uptime") && (!scanDone || Directory.GetFiles(indir).Length == 0)), run.Log);
                run.Signal("TERM");

                Assert.True(run.Exited(20000), run.Log);
                Assert.Contains("Service stopped.", run.Log);
                // In both passes all 40 files arrive, so stopping waits for the scan that is
                // running.
                Assert.Equal(40, Directory.GetFiles(outdir).Length);
                Assert.Empty(Directory.GetFiles(indir));
            }
        }
    }
}

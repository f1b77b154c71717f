using System.IO;
using System.Threading;
using Xunit;

public class JobTests
{
    [Fact]
    public void WindowMovesListedFilesToEveryOutdirThatNamesTheIndir()
    {
        using (ProgramRun run = new ProgramRun())
        {
            string in1 = run.Folder("in1"), in2 = run.Folder("in2"), out1 = run.Folder("out1"), out2 = run.Folder("out2");
            // Outdir3 is a missing folder fed by indir2. Its "doesnt exist" log line shows that
            // the cycle reached it.
            run.Ini(2, 3, "[indir1]\nPath=" + in1 + "\nNrOfExtensions=1\nExtension1=txt\n[indir2]\nPath=" + in2 + "\nNrOfExtensions=1\nExtension1=*\n"
                + "[outdir1]\nPath=" + out1 + "\nNrOfIncomming=1\nIncommingDir1=1\n"
                + "[outdir2]\nPath=" + out2 + "\nConstantPrefix=P_\nNrOfIncomming=1\nIncommingDir1=1\n"
                + "[outdir3]\nPath=" + run.Dir + "/missing\nNrOfIncomming=1\nIncommingDir1=2\n");
            // b.dat does not match Extension1=txt, so it stays. c.txt stays because indir2's only
            // outdir is missing.
            string moved = run.Drop(in1, "a.txt", "a"), unlisted = run.Drop(in1, "b.dat", "b"), kept = run.Drop(in2, "c.txt", "c");
            run.Start();

            Assert.True(ProgramRun.WaitFor(() => !File.Exists(moved) && run.Log.Contains("doesnt exist, skipping..")), run.Log);
            Assert.Equal("a", File.ReadAllText(Path.Combine(out1, "a.txt")));
            // ConstantPrefix is put in front of the file name in outdir2 only.
            Assert.Equal("a", File.ReadAllText(Path.Combine(out2, "P_a.txt")));
            Assert.True(File.Exists(unlisted));
            Assert.True(File.Exists(kept));
            Assert.Contains("evlalix running as application", run.Log);
            Assert.Contains("Moving  from " + moved, run.Log);
        }
    }

    [Fact]
    public void ServiceUnderMonoServiceStartsPausesContinuesAndStops()
    {
        using (ProgramRun run = new ProgramRun())
        {
            string indir = run.Folder("in"), outdir = run.Folder("out");
            run.Ini(1, 1, "[indir1]\nPath=" + indir + "\nNrOfExtensions=1\nExtension1=*\n[outdir1]\nPath=" + outdir + "\nNrOfIncomming=1\nIncommingDir1=1\n");
            run.StartService("evlalix.exe");
            Assert.True(ProgramRun.WaitFor(() => run.Log.Contains("evlalix started in service mode")), run.Log);

            run.Drop(indir, "a.txt", "a");
            Assert.True(ProgramRun.WaitFor(() => File.Exists(Path.Combine(outdir, "a.txt"))), run.Log);

            // USR1 pauses the service, USR2 continues it and TERM stops it. The pause also logs
            // the uptime and the count of files processed.
            run.Signal("USR1");
            Assert.True(ProgramRun.WaitFor(() => run.Log.Contains("Uptime: 00 days.")), run.Log);
            Assert.Contains("Service paused..", run.Log);
            Assert.Contains("Files processed: 1", run.Log);
            string paused = run.Drop(indir, "b.txt", "b");
            // The file dropped while paused must still be there 1.5 s later.
            Thread.Sleep(1500);
            Assert.True(File.Exists(paused));

            run.Signal("USR2");
            Assert.True(ProgramRun.WaitFor(() => File.Exists(Path.Combine(outdir, "b.txt")) && !File.Exists(paused)), run.Log);

            // Paused in the middle of a scan (40 ms a file): the scan ends, then the pause holds.
            for (int i = 0; i < 40; i++)
            {
                run.Drop(indir, "f" + i + ".txt", "f");
            }
            // More than 2 files means the scan of the 40 has begun, since a.txt and b.txt are
            // already there.
            Assert.True(ProgramRun.WaitFor(() => Directory.GetFiles(outdir).Length > 2), run.Log);
            run.Signal("USR1");
            // 42 is a, b and the 40 files, all moved by the scan that began before the pause.
            Assert.True(ProgramRun.WaitFor(() => Directory.GetFiles(outdir).Length == 42 && Directory.GetFiles(indir).Length == 0), run.Log);

            run.Signal("TERM");
            Assert.True(run.Exited(20000), run.Log);
            Assert.Contains("Service stopped.", run.Log);
            // Once the service has stopped, nothing is moved any more.
            string late = run.Drop(indir, "c.txt", "c");
            Thread.Sleep(1500);
            Assert.True(File.Exists(late));
        }
    }
}

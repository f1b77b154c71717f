using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// evlalix.exe (or the mireZo test host) with libkernel32.so in a folder of the test's own, started
/// with mono as its users start it (MONO_IOMAP=all), so StartupPath, evlalix.ini and logg\ are the
/// program's own.
/// </summary>
public class ProgramRun : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "evlalix-" + Path.GetRandomFileName());
    private Process process;
    private string pid;

    public ProgramRun() : this("evlalix.exe")
    {
    }

    public ProgramRun(params string[] files)
    {
        string bin = Path.GetDirectoryName(typeof(evlalix.evlalix).Assembly.Location);
        Directory.CreateDirectory(Dir);
        foreach (string name in files.Concat(new[] { "libkernel32.so" }))
        {
            File.Copy(Path.Combine(bin, name), Path.Combine(Dir, name));
        }
    }

    public string Folder(string name)
    {
        return Directory.CreateDirectory(Path.Combine(Dir, name)).FullName;
    }

    public string Drop(string folder, string name, string text)
    {
        string file = Path.Combine(folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
        return file;
    }

    /// <summary>[general] with a short scan, followed by the indir and outdir sections.</summary>
    public void Ini(int nrOfInDirs, int nrOfOutDirs, string sections, string general = "LoggLevel=2\nHaltOnError=0")
    {
        File.WriteAllText(Path.Combine(Dir, "evlalix.ini"), "[general]\nname=test\nScanIntervall=300\nNrOfInDirs=" + nrOfInDirs
            + "\nNrOfOutDirs=" + nrOfOutDirs + "\nServiceName=evlalixtest\nServiceDescription=test\n" + general + "\n" + sections);
    }

    /// <summary>The window (no argument) under the test's display, or a command line of its own.</summary>
    public void Start(string arguments = "evlalix.exe")
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", arguments);
        info.WorkingDirectory = Dir;
        info.UseShellExecute = false;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        process = Process.Start(info);
    }

    /// <summary>The program under a copy of mono-service beside it, as the README starts the service.</summary>
    public void StartService(string program)
    {
        string lockFile = Path.Combine(Dir, "service.lock");
        File.Copy(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "mono-service.exe"), Path.Combine(Dir, "mono-service.exe"));
        Start("./mono-service.exe -l:" + lockFile + " " + program + " /s");
        if (!WaitFor(() => File.Exists(lockFile) && File.ReadAllText(lockFile).Trim() != ""))
        {
            throw new TimeoutException(Log);
        }
        pid = File.ReadAllText(lockFile).Trim();
    }

    /// <summary>USR1 pauses the service, USR2 continues it, TERM stops it.</summary>
    public void Signal(string name)
    {
        Process.Start("kill", "-" + name + " " + pid).WaitForExit();
    }

    public int Count(string text)
    {
        return Log.Split(new[] { text }, StringSplitOptions.None).Length - 1;
    }

    public string Log
    {
        get
        {
            string logg = Path.Combine(Dir, "logg");
            string text = "";
            if (Directory.Exists(logg))
            {
                foreach (string file in Directory.GetFiles(logg))
                {
                    using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        text += reader.ReadToEnd();
                    }
                }
            }
            return text;
        }
    }

    public bool Exited(int milliseconds)
    {
        return process.WaitForExit(milliseconds);
    }

    public int ExitCode
    {
        get { return process.ExitCode; }
    }

    public static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
    {
        for (int waited = 0; !condition(); waited += 100)
        {
            if (waited >= milliseconds)
            {
                return false;
            }
            Thread.Sleep(100);
        }
        return true;
    }

    public void Dispose()
    {
        if (process != null && !process.HasExited)
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}

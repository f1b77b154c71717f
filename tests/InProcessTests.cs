using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Xunit;
using evlalix;

/// <summary>The INI classes through libkernel32.so, the installer, and CommonClass's rules.</summary>
public class InProcessTests
{
    /// <summary>
    /// Each call makes a new, uniquely named folder under the temp path, so tests never share
    /// files.
    /// </summary>
    private static string TempDir()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evlalix-" + Path.GetRandomFileName())).FullName;
    }

    [Fact]
    public void IniFileWritesReadsAndRemovesThroughTheKernel32Replacement()
    {
        INI.IniFile ini = new INI.IniFile(TempDir() + "\\evlalix.ini");
        INI.CFG.ScanIntervall = 1234;
        INI.CFG.LoggLvl = 1;
        INI.CFG.ServiceName = "svc";
        INI.WriteGeneral(ini);
        ini.IniWriteValue("indir1", "Path", "x");
        // These are cleared before ReadGeneral so the asserts can only pass if the values came
        // back from the file.
        INI.CFG.ScanIntervall = 0;
        INI.CFG.LoggLvl = 0;
        INI.CFG.ServiceName = "";
        INI.ReadGeneral(ini);
        Assert.Equal(1234, INI.CFG.ScanIntervall);
        Assert.Equal(1, INI.CFG.LoggLvl);
        Assert.Equal("svc", INI.CFG.ServiceName);

        // A missing key and a removed key both read back as an empty string.
        Assert.Equal("", ini.IniReadValue("general", "missing"));
        ini.RemoveValue("general", "ServiceName");
        Assert.Equal("", ini.IniReadValue("general", "ServiceName"));
        Assert.Equal("1234", ini.IniReadValue("general", "ScanIntervall"));
        // RemoveSection drops only [general]; the [indir1] key written beside it must survive.
        ini.RemoveSection("general");
        Assert.Equal("", ini.IniReadValue("general", "ScanIntervall"));
        Assert.Equal("x", ini.IniReadValue("indir1", "Path"));
    }

    [Fact]
    public void ProjectInstallerTakesTheIniBesideTheProgramAndAddsSlashS()
    {
        // The installer takes evlalix.ini from the folder of the assembly that defines INI. The
        // file is written before the installer is built because the asserts that follow already
        // see its values.
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(INI).Assembly.Location), "evlalix.ini"),
            "[general]\nScanIntervall=1000\nNrOfInDirs=0\nNrOfOutDirs=0\nLoggLevel=0\nHaltOnError=0\nServiceName=evlalixinstalled\nServiceDescription=installed here\n");
        ProjectInstaller installer = new ProjectInstaller();
        ServiceInstaller service = installer.Installers.OfType<ServiceInstaller>().Single();
        Assert.Equal("evlalixinstalled", service.ServiceName);
        Assert.Equal("installed here", service.Description);
        Assert.Equal(ServiceStartMode.Automatic, service.StartType);
        Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);

        installer.Context = new InstallContext();
        installer.Context.Parameters["assemblypath"] = "/programs/evlalix.exe";
        // OnBeforeInstall is non-public, so it is called through reflection.
        // "/programs/evlalix.exe" comes back as `/programs/evlalix.exe" /s`.
        typeof(ProjectInstaller).GetMethod("OnBeforeInstall", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { new Hashtable() });
        Assert.Equal("/programs/evlalix.exe\" /s", installer.Context.Parameters["assemblypath"]);
    }

    [Fact]
    public void IsFileOldAndIsDirOldWeighDaysThenHoursThenMinutes()
    {
        string dir = TempDir(), file = Path.Combine(dir, "a.txt"), young = Path.Combine(dir, "young.txt");
        File.WriteAllText(file, "a");
        File.WriteAllText(young, "y");
        DateTime now = DateTime.Now;
        // The age is 1 day 5 h 30 min. The thresholds (1,0,0), (1,3,0) and (1,5,20) are reached,
        // while (2,0,0), (1,6,0) and (1,5,40) are not.
        File.SetLastWriteTime(file, now - new TimeSpan(1, 5, 30, 0));
        Assert.True(CommonClass.IsFileOld(file, 1, 0, 0));
        Assert.False(CommonClass.IsFileOld(file, 2, 0, 0));
        Assert.True(CommonClass.IsFileOld(file, 1, 3, 0));
        Assert.False(CommonClass.IsFileOld(file, 1, 6, 0));
        Assert.True(CommonClass.IsFileOld(file, 1, 5, 20));
        Assert.False(CommonClass.IsFileOld(file, 1, 5, 40));

        // At 2 h 45 min, (0,2,30) is reached and (0,3,0) is not. At 5 min, (0,0,3) is reached and
        // (0,0,10) is not.
        File.SetLastWriteTime(file, now - new TimeSpan(2, 45, 0));
        Assert.True(CommonClass.IsFileOld(file, 0, 2, 30));
        Assert.False(CommonClass.IsFileOld(file, 0, 3, 0));
        File.SetLastWriteTime(file, now - new TimeSpan(0, 5, 0));
        Assert.True(CommonClass.IsFileOld(file, 0, 0, 3));
        Assert.False(CommonClass.IsFileOld(file, 0, 0, 10));

        // One old file is enough to make the folder old. An empty list is never old, even with
        // zero thresholds.
        Assert.True(CommonClass.IsDirOld(new[] { young, file }, 0, 0, 3));
        Assert.False(CommonClass.IsDirOld(new[] { young }, 0, 0, 3));
        Assert.False(CommonClass.IsDirOld(new string[0], 0, 0, 0));
    }

    [Fact]
    public void GetNextFilenameFileCompAndIsFileLocked()
    {
        string dir = TempDir(), file = Path.Combine(dir, "a.txt"), copy = Path.Combine(dir, "a(0).txt");
        // A name that does not exist comes back unchanged. A missing file counts as locked.
        Assert.Equal(file, CommonClass.GetNextFilename(file));
        Assert.True(CommonClass.isFileLocked(file));
        File.WriteAllText(file, "a");
        File.Copy(file, copy);
        // With a.txt and a(0).txt both present, the next free name is a(1).txt.
        Assert.Equal(Path.Combine(dir, "a(1).txt"), CommonClass.GetNextFilename(file));

        // The copy has the same size and time, so it compares equal. Changing only the write time
        // makes it differ.
        Assert.True(CommonClass.FileComp(file, copy));
        File.SetLastWriteTime(copy, DateTime.Now.AddHours(-1));
        Assert.False(CommonClass.FileComp(file, copy));

        Assert.False(CommonClass.isFileLocked(file));
        File.SetAttributes(copy, FileAttributes.ReadOnly);
        // Both a read-only file and a handle opened with FileShare.None count as locked.
        Assert.True(CommonClass.isFileLocked(copy));
        using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            Assert.True(CommonClass.isFileLocked(file));
        }
    }

    [Fact]
    public void NeedToSyncComparesEveryOutdirThatNamesTheIndir()
    {
        string indir = TempDir(), outdir = TempDir();
        INI.IniFile ini = new INI.IniFile(TempDir() + "\\evlalix.ini");
        ini.IniWriteValue("indir1", "Path", indir);
        ini.IniWriteValue("outdir1", "Path", outdir);
        ini.IniWriteValue("outdir1", "NrOfIncomming", "1");
        ini.IniWriteValue("outdir1", "IncommingDir1", "1");
        // With AntalUt = 1, only outdir1 is checked.
        INI.CFG.AntalUt = 1;
        File.WriteAllText(Path.Combine(indir, "a.txt"), "a");
        File.Copy(Path.Combine(indir, "a.txt"), Path.Combine(outdir, "a.txt"));
        Assert.True(CommonClass.isDirectoriesEqual(indir, outdir));
        Assert.False(CommonClass.NeedToSync("1", ini));

        File.SetLastWriteTime(Path.Combine(indir, "a.txt"), DateTime.Now.AddHours(1));
        Assert.False(CommonClass.isDirectoriesEqual(indir, outdir));
        Assert.True(CommonClass.NeedToSync("1", ini));
        // No outdir names indir 2, so there is nothing to sync for it.
        Assert.False(CommonClass.NeedToSync("2", ini));
    }
}

/*
 * Polls the input folders listed in evlalix.ini and copies files into every output folder whose
 * IncommingDir entries name that input, then deletes the copied sources unless the input is in
 * sync mode. Start runs Execute on a worker thread; Execute rereads the general settings and calls
 * Scan each cycle, Scan lists each input once per wildcard and hands the listing to FoundFile, and
 * FoundFile filters by extension and age, picks the target paths and calls CopyFileEX. Settings,
 * counters and the run flag live in the static INI.CFG. Pause, Continue and Stop run on another
 * thread and reach the worker only through the paused and oktoquit fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Security.Principal;
using System.Threading;
using CommonMethods;

namespace evlalix
{
    /// <summary>
    /// One instance owns one worker thread. Start has to run before Stop, because Stop waits for
    /// the worker to reach its sleep between scans and never returns while oktoquit stays false.
    /// </summary>
    public class evlalix
    {
        /// <summary>
        /// Null until Start assigns it. Stop aborts and joins whatever thread it holds at that
        /// moment.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Written only by the worker thread in Execute and polled by Stop on the caller's thread.
        /// It starts false, so a Stop issued before the first scan completes keeps waiting.
        /// </summary>
        private bool oktoquit=false;
        /// <summary>
        /// Set by Pause and cleared by Continue. The worker reads it only after its sleep between
        /// scans, so a pause issued during a scan lets that scan and the following sleep finish
        /// first.
        /// </summary>
        private bool paused=false;

        /// <summary>
        /// Copies a single file through FileUtilities.CopyFile and never removes the source,
        /// because FoundFile deletes sources in one pass after all copies. The lock test and the
        /// existence test run as separate steps before the copy and describe the files only at the
        /// moment of the call. With overwrite true the existence test is skipped and an existing
        /// destination path is handed to CopyFile as it is.
        /// </summary>
        private static void CopyFileEX(string source, string destination, bool overwrite)
        {
            // A locked source, or an existing destination when overwrite is false, throws, so the
            // caller logs the failure and keeps the source for the next scan.
            if (!CommonClass.isFileLocked(source) && (overwrite || !File.Exists(destination)))
            {
                FileUtilities.CopyFile(new FileInfo(source), new FileInfo(destination));
            }
            else
            {
                // Every caller uses a bare catch, so this message is never read. Only the caller's
                // own log line, if any, records the failure.
                throw new IOException("Can't copy " + source + " to " + destination);
            }
        }
        
        /// <summary>
        /// Handles one listing from Scan through nested loops over input sections, output sections,
        /// IncommingDir entries, files and extensions. A file is copied only when it passes the
        /// extension and age tests for a matching output, and each outcome goes into movedfiles or
        /// keptfiles. Deletion waits until all the loops have finished. antalfiler bounds the file
        /// loop and must not exceed filer.Length. theindir is the 1-based input number, and
        /// includesub and sync are raw ini strings in which only "1" turns a mode on.
        /// </summary>
        private void FoundFile(INI.IniFile ini, int antalfiler, string dir, string[] filer, int theindir, string includesub, string sync)
        {
            // Records sources whose copy block finished with removestatus 1. The 100 spare slots
            // and the resize below keep movedfilescount inside the array when one file is recorded
            // once per output folder that took it.
            string[] movedfiles = new string[antalfiler+100];
            // Number of filled slots in movedfiles. The delete pass reads only the indexes below
            // it, so the null slots past it are never touched.
            int movedfilescount = 0;
            // Source paths that an output folder did not take; they are not deleted.
            List<string> keptfiles = new List<string>();
            // Pause in milliseconds after each handled file. It is recomputed from the listing
            // size each time a matching IncommingDir entry is found.
            int scansleeptime = 40;
            // thedir and theindir2 hold the caller's folder and input number, so each input
            // iteration can restore them after an earlier iteration replaced dir and theindir.
            string thedir = dir;
            int theindir2 = theindir;
            for (int indir_index=0; indir_index<INI.CFG.AntalIn; indir_index++)
            {
                // When the scanned folder equals this input's Path, that input's own number and
                // Path are used. Otherwise the caller's values come back. For example, if inputs 1
                // and 3 share the Path C:\in and Scan passes theindir 1, the third iteration sets
                // theindir to 3.
                if (thedir == ini.IniReadValue("indir"+(indir_index + 1).ToString(), "Path"))
                {
                    theindir = (indir_index + 1);
                    dir = ini.IniReadValue("indir"+(indir_index + 1).ToString(), "Path");
                }
                else
                {
                    theindir = theindir2;
                    dir = thedir;
                }
                // Every output section is tested against the current input, so one call can copy
                // the same file into several outputs.
                for (int outdir_index=0; outdir_index<INI.CFG.AntalUt; outdir_index++)
                {
                    string outdirpath = ini.IniReadValue("outdir"+(outdir_index + 1).ToString(), "Path");
                    // Output paths must end in a backslash because file names are appended
                    // directly. An empty Path throws here, since outdirpath[-1] is out of range.
                    if (outdirpath[outdirpath.Length-1].ToString() != @"\")
                    {
                        outdirpath = outdirpath + @"\";
                    }
                    // An empty NrOfIncomming counts as 0, so that output takes no input. Any other
                    // value Convert.ToInt32 can't parse throws out of FoundFile into Scan's catch.
                    string incommingcount = ini.IniReadValue("outdir"+(outdir_index + 1).ToString(), "NrOfIncomming");
                    if (incommingcount == "")
                    {
                        incommingcount = "0";
                    }
                    int NrOfIncomming = Convert.ToInt32(incommingcount);
                    for (int incomming_index=0; incomming_index<NrOfIncomming; incomming_index++)
                    {
                        // Each IncommingDirN holds an input number. Only entries equal to the
                        // loop's input number go further; for example, IncommingDir1=2 matches
                        // when indir_index is 1. An unparsable entry throws out of FoundFile just
                        // as NrOfIncomming does.
                        int incomming_indir = Convert.ToInt32(ini.IniReadValue("outdir"+(outdir_index+1).ToString(), "IncommingDir"+(incomming_index + 1).ToString()));
                        if (incomming_indir == (indir_index+1))
                        {
                            // The same entry is read again and compared with theindir instead of
                            // the loop number. Both tests pass only when the scanned folder is
                            // this input's Path, or when the caller's input number equals the
                            // loop's.
                            string KeyName = "IncommingDir"+(incomming_index + 1).ToString();
                            // The foreach visits every element, so antfiler ends equal to
                            // filer.Length. It only gates the block on a non-empty listing, while
                            // antalFoundFiler, taken from the parameter, bounds the file loop.
                            int antfiler = 0;
                            foreach (string me in filer)
                            {
                                antfiler = antfiler + 1;
                            }
                            int antalFoundFiler = antalfiler;
                            if (antfiler > 0)
                            {
                                if (theindir == Convert.ToInt32(ini.IniReadValue("outdir"+(outdir_index + 1).ToString(), KeyName)))
                                {
                                    // A listing over 50 files drops the per-file pause to 0. With
                                    // 50 or fewer files, each file that reaches an existing output
                                    // folder is followed by a 40 ms sleep.
                                    if (antalFoundFiler > 50)
                                    {
                                        scansleeptime = 0;
                                    }
                                    else
                                    {
                                        scansleeptime = 40;
                                    }
                                    // foreach visits null slots too, so antmovedfiles equals
                                    // movedfiles.Length and the array grows by the whole listing
                                    // on every matching output. For example, 10 files start with
                                    // 110 slots, and the first resize asks for 120.
                                    int antmovedfiles = 0;
                                    foreach (string me2 in movedfiles)
                                    {
                                        antmovedfiles = antmovedfiles + 1;
                                    }
                                    movedfiles = (string[])CommonClass.ResizeArray(movedfiles, antmovedfiles+antalFoundFiler);
                                    for (int fileindex=0; fileindex<antalFoundFiler; fileindex++)
                                    {
                                        // Holds the combined extension and age verdict for this
                                        // file and this output. It starts false, so with no
                                        // configured extensions the file is skipped.
                                        bool moveOn = false;
                                        string Filename = "";
                                        // If GetFileName rejects the path, Filename stays empty
                                        // and processing goes on. Root targets are then built from
                                        // the output path and the prefix alone.
                                        try
                                        {
                                            Filename = Path.GetFileName(filer[fileindex]);
                                        }
                                        catch
                                        {};
                                        int antalextensions = 0;
                                        // If NrOfExtensions fails to parse, the error is logged,
                                        // the thread waits 5 s and Forever is cleared, so
                                        // Execute's loop ends at its next check. antalextensions
                                        // stays 0 and this file is not copied.
                                        try
                                        {
                                            antalextensions = Convert.ToInt32(ini.IniReadValue("indir"+(indir_index + 1).ToString(), "NrOfExtensions"));
                                        }
                                        catch
                                        {
                                            Logg("Error in evlalix.ini, aborting..");
                                            Thread.Sleep(5000);
                                            INI.CFG.Forever = false;
                                        };
                                        // Extensions are tried in order. A match sets moveOn, and
                                        // only the age test can clear it, so a later extension
                                        // that does not match leaves the earlier verdict standing.
                                        // The comparison is upper-cased, so Extension "txt"
                                        // matches report.TXT.
                                        for (int extindex=0; extindex<antalextensions; extindex++)
                                        {
                                            string Extension = ini.IniReadValue("indir"+(indir_index + 1).ToString(), "Extension" + (extindex + 1).ToString());
                                            if (("."+Extension).ToUpper() == Path.GetExtension(filer[fileindex]).ToUpper())
                                            {
                                                moveOn = true;
                                            }
                                            else if (Extension == "*")
                                            {
                                                moveOn = true;
                                            }
                                            else if ((Extension == "") && (Extension.ToUpper() == Path.GetExtension(filer[fileindex]).ToUpper()))
                                            {
                                                moveOn = true;
                                            };
                                            if (moveOn)
                                            {
                                                // WaitDays is read again for every file and every
                                                // matching extension, so a change to the ini takes
                                                // effect within the same scan.
                                                string timesarr = ini.IniReadValue("indir"+(indir_index + 1).ToString(), "WaitDays");
                                                int daystowait = 0;
                                                int hourstowait = 0;
                                                int minutestowait = 0;
                                                // WaitDays is either a single number of days or
                                                // "days,hours,minutes". For example, "1,5,30"
                                                // waits 1 d 5 h 30 min. Fewer than three comma parts
                                                // throws IndexOutOfRange, which is not caught here.
                                                if (timesarr.Contains(','))
                                                {
                                                    string[] stringSeparators = new string[] { "," };
                                                    string[] timearr = timesarr.Split(stringSeparators, StringSplitOptions.None);
                                                    // If IsNumber rejects a part, that unit keeps its
                                                    // initial 0 and the other parts still apply.
                                                    if (CommonClass.IsNumber(timearr[0]))
                                                    {
                                                        daystowait = Convert.ToInt32(timearr[0]);
                                                    }
                                                    else if (timearr[0] == null)
                                                    {
                                                        daystowait = 0;
                                                    };
                                                    if (CommonClass.IsNumber(timearr[1]))
                                                    {
                                                        hourstowait = Convert.ToInt32(timearr[1]);
                                                    }
                                                    else if (timearr[1] == null)
                                                    {
                                                        hourstowait = 0;
                                                    };
                                                    if (CommonClass.IsNumber(timearr[2]))
                                                    {
                                                        minutestowait = Convert.ToInt32(timearr[2]);
                                                    }
                                                    else if (timearr[2] == null)
                                                    {
                                                        minutestowait = 0;
                                                    };
                                                }
                                                else if (timesarr != "")
                                                {
                                                    // A lone value is taken as days. A non-numeric lone
                                                    // value throws here, outside any try in FoundFile,
                                                    // and ends up in Scan's catch. An empty value leaves
                                                    // all three units at zero.
                                                    daystowait = Convert.ToInt32(timesarr);
                                                };
                                                // All three units at zero means no age test at all.
                                                // Otherwise IsFileOld receives days, hours and
                                                // minutes, and its answer replaces moveOn.
                                                if ((daystowait == 0) && (hourstowait == 0) && (minutestowait == 0))
                                                {
                                                    moveOn = true;
                                                }
                                                else if (CommonClass.IsFileOld(filer[fileindex], daystowait, hourstowait, minutestowait))
                                                {
                                                    moveOn = true;
                                                }
                                                else
                                                {
                                                    moveOn = false;
                                                };

                                            };
                                        };
                                        if (moveOn)
                                        {
                                            // The verb written at the start of the log lines
                                            // below. Branches that decline to copy replace it with
                                            // the skip text.
                                            string movetype = "Moving ";
                                            bool TargetExists = false;
                                            // ConstantPrefix goes in front of the file name in
                                            // every target at the output root; for example, prefix
                                            // IN_ turns a.txt into IN_a.txt. Mirrored subfolder
                                            // targets are built by path replacement and never get
                                            // it.
                                            string ConstantPrefix = ini.IniReadValue("outdir"+(outdir_index + 1).ToString(), "ConstantPrefix");
                                            // Only the plain root target is checked here, never a
                                            // date folder or a mirrored path.
                                            if (File.Exists(outdirpath + ConstantPrefix + Filename))
                                            {
                                                TargetExists = true;
                                            }
                                            else
                                            {
                                                TargetExists = false;
                                            }
                                            // In sync mode the log verb becomes "Copy ", and the
                                            // delete pass after the loops is skipped, so the
                                            // sources stay.
                                            if (sync == "1")
                                            {
                                                movetype = "Copy ";
                                            };
                                            string Overwrite = ini.IniReadValue("outdir"+(outdir_index + 1).ToString(), "Overwrite");
                                            // This condition is true for every combination of
                                            // TargetExists, Overwrite and sync, so the else branch
                                            // below is never reached.
                                            if (((TargetExists == true) && (Overwrite == "1")) || ((TargetExists == true) && (Overwrite != "1")) || ((TargetExists == false) || ((sync == "1") && (TargetExists == false)) || ((sync != "1") && (Overwrite != "1")) ))

                                            {
                                                // The output folder itself is never created here.
                                                // Only date folders and mirrored subfolders beneath
                                                // an existing output are.
                                                if (Directory.Exists(outdirpath))
                                                {
                                                    // Value table: 1 and 3 give month name and year, 2
                                                    // and 4 give yyyyMMdd, and 5 and 6 use
                                                    // GenerateDateDirCustom as the format. Values 1, 2
                                                    // and 5 date the folder by the file's last write
                                                    // time; 3, 4 and 6 use the current time.
                                                    string GenerateDateDir = ini.IniReadValue("outdir"+(outdir_index + 1).ToString(), "GenerateDateDir");
                                                    bool ToCreateDir = false;
                                                    string DirName = "";
                                                    // An empty GenerateDateDir means no date folder, and
                                                    // files go straight into the output root.
                                                    if ((GenerateDateDir == "" && (GenerateDateDir != "1" && GenerateDateDir != "2" && GenerateDateDir != "3" && GenerateDateDir != "4")))
                                                    {
                                                        ToCreateDir = false;
                                                    }
                                                    else if (CommonClass.IsNumber(GenerateDateDir))
                                                    {
                                                        // Numeric values outside 1 to 6 reach the else below
                                                        // and also give no date folder.
                                                        if (GenerateDateDir == "1" || GenerateDateDir == "2" || GenerateDateDir == "3" || GenerateDateDir == "4" || GenerateDateDir == "5" || GenerateDateDir == "6")
                                                        {
                                                            ToCreateDir = true;
                                                            DateTime mydate = File.GetLastWriteTime(filer[fileindex]);
                                                            if (GenerateDateDir == "3" || GenerateDateDir == "4" || GenerateDateDir == "6")
                                                            {
                                                                mydate = DateTime.Now;
                                                            };
                                                            if (GenerateDateDir == "2" || GenerateDateDir == "4")
                                                            {
                                                                DirName = mydate.ToString("yyyyMMdd");
                                                            }
                                                            else if (GenerateDateDir == "1" || GenerateDateDir == "3")
                                                            {
                                                                // The MMMM specifier uses the current thread
                                                                // culture, so the folder name follows the machine's
                                                                // language settings.
                                                                DirName = string.Format("{0:MMMM yyyy}", mydate);
                                                            }
                                                            else if (GenerateDateDir == "5" || GenerateDateDir == "6")
                                                            {
                                                                // The custom text is placed inside the format item,
                                                                // so it follows .NET date format rules; for example,
                                                                // "yyyy-MM" gives a four-digit year, a dash and a
                                                                // two-digit month.
                                                                string CustomDateFormat = ini.IniReadValue("outdir" + (outdir_index+1).ToString(), "GenerateDateDirCustom");
                                                                DirName = string.Format("{0:" + CustomDateFormat + "}", mydate);                                      
                                                            }
                                                            // The folder is created on its first use and reused
                                                            // by later files that map to the same name. It is
                                                            // created before the copy runs, so it stays even
                                                            // when the copy fails.
                                                            if (!Directory.Exists(outdirpath + DirName + @"\"))
                                                            {
                                                                Logg("Folder "+outdirpath + DirName + " created!");
                                                                Directory.CreateDirectory(outdirpath + DirName + @"\");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ToCreateDir = false;
                                                        };
                                                    }
                                                    else if (!CommonClass.IsNumber(GenerateDateDir))
                                                    {
                                                        // Both branches write the same text, and so do the
                                                        // level pairs that follow in this file. Logg itself
                                                        // drops the text at level 0, so the line appears at
                                                        // every level Logg writes, up to 2.
                                                        if (INI.CFG.LoggLvl <= 1)
                                                        {
                                                            Logg("GenerateDateDir=bad value, skipping" );
                                                        }
                                                        else if (INI.CFG.LoggLvl == 2)
                                                        {
                                                            Logg("GenerateDateDir=bad value, skipping" );
                                                        };
                                                        ToCreateDir = false;
                                                    };
                                                    // 1 means the source may be deleted after the loops.
                                                    // Caught failures and declined copies in move mode
                                                    // set it to 0.
                                                    int removestatus = 1;
                                                    try
                                                    {
                                                        if (sync == "1")
                                                        {
                                                       
                                                            // In sync mode without subfolders, a file is copied
                                                            // only when it is newer than the root target.
                                                            // File.GetLastWriteTime returns a fixed earliest
                                                            // time for a missing file, so a missing target
                                                            // always counts as older. The comparison uses the
                                                            // root path even when the copy goes into a date
                                                            // folder.
                                                            if (includesub != "1" && File.GetLastWriteTime(filer[fileindex]) > File.GetLastWriteTime(outdirpath + ConstantPrefix + Filename))
                                                            {
                                                                // Controls the log line and Counter for this copy.
                                                                // Branches clear it when they copy nothing.
                                                                bool isnewer = true;
                                                                // Overwrite "1" replaces the target, in the date
                                                                // folder when one is used, otherwise at the root.
                                                                if (Overwrite == "1")
                                                                {
                                                                    if (ToCreateDir)
                                                                    {
                                                                      CopyFileEX(filer[fileindex], outdirpath + DirName + @"\" + ConstantPrefix + Filename, true);
                                                                    }
                                                                    else if (!ToCreateDir)
                                                                    {
                                                                        CopyFileEX(filer[fileindex], outdirpath + ConstantPrefix + Filename, true);
                                                                    };
                                                                }
                                                                else if (Overwrite == "2")
                                                                {
                                                                    string aPath = outdirpath + DirName + @"\" + ConstantPrefix + Filename;
                                                                    if (!File.Exists(aPath))
                                                                    {
                                                                        CopyFileEX(filer[fileindex], aPath, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        string aFilename = Path.GetFileNameWithoutExtension(aPath);
                                                                        // count, the number of files whose names start with
                                                                        // the base name, bounds the search for the first
                                                                        // free "name(n).ext" slot. num stays 0 when slot 0
                                                                        // is free or when no slot in range is free. For
                                                                        // example, with a.txt and a(0).txt present, count is
                                                                        // 2, slot 0 is taken and slot 1 is free, so num
                                                                        // becomes 1.
                                                                        int count = Directory.GetFiles(Path.GetDirectoryName(aPath), aFilename+"*").Length;
                                                                        int num = 0;
                                                                        for (int copyindex=0; copyindex<count; copyindex++)
                                                                        {
                                                                            if (!File.Exists(Path.GetDirectoryName(aPath) + @"\" + Path.GetFileNameWithoutExtension(aPath) + "(" + copyindex.ToString() + ")"+Path.GetExtension(aPath)))
                                                                            {
                                                                               num = copyindex;
                                                                               // Setting copyindex to count ends the loop at the
                                                                               // first free slot, so num holds the lowest free
                                                                               // index.
                                                                               copyindex = count;
                                                                            };
                                                                        };
                                                                        // With num 0 only the unnumbered target is compared;
                                                                        // for example, when just a.txt exists, count is 1
                                                                        // and a(0).txt is free.
                                                                        if (num == 0)
                                                                        {
                                                                            if (!CommonClass.FileComp(aPath, filer[fileindex]))
                                                                            {
                                                                                string nextFile = CommonClass.GetNextFilename(aPath);
                                                                                CopyFileEX(filer[fileindex], nextFile, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                isnewer = false;
                                                                            };
                                                                        }
                                                                        else
                                                                        {
                                                                            // With num above 0 the source is compared with the
                                                                            // newest numbered copy, num-1. In the a.txt and
                                                                            // a(0).txt case that is a(0).txt.
                                                                            if (!CommonClass.FileComp(filer[fileindex], Path.GetDirectoryName(aPath) + @"\" + Path.GetFileNameWithoutExtension(aPath) + "(" + (num-1).ToString() + ")"+Path.GetExtension(aPath)))
                                                                            {
                                                                                string nextFile = CommonClass.GetNextFilename(aPath);
                                                                                CopyFileEX(filer[fileindex], nextFile, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                isnewer = false;
                                                                            };
                                                                        };
                                                                    }
                                                                }
                                                                else if (ToCreateDir)
                                                                {
                                                                    if (!File.Exists(outdirpath + DirName + @"\" + ConstantPrefix + Filename))
                                                                    {
                                                                        CopyFileEX(filer[fileindex], outdirpath + DirName + @"\" + ConstantPrefix + Filename, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        movetype = "Overwrite not allowed, skipping ";
                                                                        isnewer = false;
                                                                    }
                                                                }
                                                                else if (!ToCreateDir)
                                                                {
                                                                    if (!File.Exists(outdirpath + ConstantPrefix + Filename))
                                                                    {
                                                                        CopyFileEX(filer[fileindex], outdirpath + ConstantPrefix + Filename, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        movetype = "Overwrite not allowed, skipping ";
                                                                        isnewer = false;
                                                                    };
                                                                };
                                                                // The log line names the root target, even when the
                                                                // copy went into a date folder.
                                                                if (isnewer)
                                                                {
                                                                    if (INI.CFG.LoggLvl <= 1)
                                                                    {
                                                                        Logg(movetype + filer[fileindex] + " to  " + outdirpath + ConstantPrefix + Filename );
                                                                    }
                                                                    else if (INI.CFG.LoggLvl == 2)
                                                                    {
                                                                        Logg(movetype + filer[fileindex] + " to " + outdirpath + ConstantPrefix + Filename );
                                                                    };
                                                                    INI.CFG.Counter++;
                                                                };
                                                            };
                                                            if (includesub == "1")
                                                            {
                                                                // Subfolder mirroring replaces the input root plus the
                                                                // folder separator with the output root. For example,
                                                                // C:\in\a\b.txt becomes outdirpath + "a\b.txt". The Path
                                                                // value must match the file path's spelling exactly,
                                                                // because Replace is case-sensitive.
                                                                string itr = filer[fileindex].Replace(ini.IniReadValue("indir"+(indir_index + 1).ToString(), "Path")+Path.DirectorySeparatorChar, outdirpath);
                                                                // With a date folder, the mirrored tree is rebuilt
                                                                // inside it; for example, C:\in\a\b.txt becomes
                                                                // outdirpath + DirName + "\a\b.txt".
                                                                if (ToCreateDir)
                                                                {
                                                                    itr = filer[fileindex].Replace(ini.IniReadValue("indir"+(indir_index + 1).ToString(), "Path")+Path.DirectorySeparatorChar, outdirpath + DirName + @"\");
                                                                };
                                                                // Missing folders on the mirrored path are created
                                                                // before the copy, and CreateDirectory creates the
                                                                // whole chain in one call.
                                                                if (!Directory.Exists(Path.GetDirectoryName(itr)))
                                                                {
                                                                    Directory.CreateDirectory(Path.GetDirectoryName(itr));
                                                                };
                                                                // Same newer-than rule as the root case, applied to
                                                                // the mirrored target. A missing target again counts
                                                                // as older.
                                                                if (File.GetLastWriteTime(filer[fileindex]) > File.GetLastWriteTime(itr))
                                                                {
                                                                    bool isnewer = true;
                                                                    // Both branches copy to itr, which already includes
                                                                    // the date folder when one is used.
                                                                    if (Overwrite == "1")
                                                                    {
                                                                        if (ToCreateDir)
                                                                        {
                                                                            CopyFileEX(filer[fileindex], itr, true);
                                                                        }
                                                                        else if (!ToCreateDir)
                                                                        {
                                                                            CopyFileEX(filer[fileindex], itr, true);
                                                                        }
                                                                    }
                                                                    else if (Overwrite == "2")
                                                                    {
                                                                        if (!File.Exists(itr))
                                                                        {
                                                                            CopyFileEX(filer[fileindex], itr, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            // Same version search as in the root case, but in
                                                                            // the mirrored folder and with the mirrored name.
                                                                            string aFilename = Path.GetFileNameWithoutExtension(itr);
                                                                            int count = Directory.GetFiles(Path.GetDirectoryName(itr), aFilename+"*").Length;
                                                                            int num = 0;
                                                                            for (int copyindex=0; copyindex<count; copyindex++)
                                                                            {
                                                                                if (!File.Exists(Path.GetDirectoryName(itr) + @"\" + Path.GetFileNameWithoutExtension(itr) + "(" + copyindex.ToString() + ")"+Path.GetExtension(itr)))
                                                                                {
                                                                                   num = copyindex;
                                                                                   copyindex = count;
                                                                                };
                                                                            };
                                                                            if (num == 0)
                                                                            {
                                                                                if (!CommonClass.FileComp(itr, filer[fileindex]))
                                                                                {
                                                                                    string nextFile = CommonClass.GetNextFilename(itr);
                                                                                    CopyFileEX(filer[fileindex], nextFile, true);
                                                                                };
                                                                            }
                                                                            else
                                                                            {
                                                                                if (!CommonClass.FileComp(Path.GetDirectoryName(itr) + @"\" + Path.GetFileNameWithoutExtension(itr) + "(" + (num-1).ToString() + ")"+Path.GetExtension(itr), filer[fileindex]))
                                                                                {
                                                                                    string nextFile = CommonClass.GetNextFilename(itr);
                                                                                    CopyFileEX(filer[fileindex], nextFile, true);
                                                                                }
                                                                                else
                                                                                {
                                                                                    isnewer = false;
                                                                                };
                                                                            };
                                                                        };
                                                                    }
                                                                    else if (!File.Exists(itr))
                                                                    {
                                                                        CopyFileEX(filer[fileindex], itr, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        movetype = "Overwrite not allowed, skipping ";
                                                                        isnewer = false;
                                                                    };
                                                                    // One log line and one Counter step per copied file.
                                                                    // Counter accumulates the total that Pause reports.
                                                                    if (isnewer)
                                                                    {
                                                                        if (INI.CFG.LoggLvl <= 1)
                                                                        {
                                                                            Logg(movetype + " from " + filer[fileindex] + " to " + itr );
                                                                        }
                                                                        else if (INI.CFG.LoggLvl == 2)
                                                                        {
                                                                            Logg(movetype + " from " + filer[fileindex] + " to " + itr );
                                                                        };
                                                                        INI.CFG.Counter++;
                                                                    }
                                                                };
                                                            };
                                                        };
                                                        // Move mode: files are copied here, and the delete
                                                        // pass after the loops removes those whose
                                                        // removestatus stayed 1.
                                                        if (sync != "1")
                                                        {
                                                            if (includesub == "1")
                                                            {
                                                                string itr = filer[fileindex].Replace(ini.IniReadValue("indir"+(indir_index + 1).ToString(), "Path")+Path.DirectorySeparatorChar, outdirpath);
                                                                if (ToCreateDir)
                                                                {
                                                                    itr = filer[fileindex].Replace(ini.IniReadValue("indir"+(indir_index + 1).ToString(), "Path")+Path.DirectorySeparatorChar, outdirpath + DirName + @"\");
                                                                };
                                                                if (!Directory.Exists(Path.GetDirectoryName(itr)))
                                                                {
                                                                    Directory.CreateDirectory(Path.GetDirectoryName(itr));
                                                                };
                                                                if (Overwrite == "1")
                                                                {
                                                                    CopyFileEX(filer[fileindex], itr, true);
                                                                }
                                                                else if (Overwrite == "2")
                                                                {
                                                                    if (!File.Exists(itr))
                                                                    {
                                                                        CopyFileEX(filer[fileindex], itr, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        // Here the search bound is the count of all files in
                                                                        // the target folder and below it, not only
                                                                        // same-named ones. It only limits how many slots are
                                                                        // tried; for example, 3 files there allow slots 0 to
                                                                        // 2.
                                                                        int count = Directory.GetFiles(Path.GetDirectoryName(itr), "*", SearchOption.AllDirectories).Length;
                                                                        int num = 0;
                                                                        for (int copyindex=0; copyindex<count; copyindex++)
                                                                        {
                                                                            if (!File.Exists(Path.GetDirectoryName(itr) + @"\" + Path.GetFileNameWithoutExtension(itr) + "(" + copyindex.ToString() + ")"+Path.GetExtension(itr)))
                                                                            {
                                                                                num = copyindex;
                                                                                copyindex = count;
                                                                            };
                                                                        };
                                                                        if (num == 0)
                                                                        {
                                                                            if (!CommonClass.FileComp(itr, filer[fileindex]))
                                                                            {
                                                                                string nextFile = CommonClass.GetNextFilename(itr);
                                                                                CopyFileEX(filer[fileindex], nextFile, true);
                                                                            };
                                                                        }
                                                                        else
                                                                        {
                                                                            if (!CommonClass.FileComp(Path.GetDirectoryName(itr) + @"\" + Path.GetFileNameWithoutExtension(itr) + "(" + (num-1).ToString() + ")"+Path.GetExtension(itr), filer[fileindex]))
                                                                            {
                                                                                string nextFile = CommonClass.GetNextFilename(itr);
                                                                                CopyFileEX(filer[fileindex], nextFile, true);
                                                                            };
                                                                        };
                                                                    };
                                                                }
                                                                else if (!File.Exists(itr))
                                                                {
                                                                    CopyFileEX(filer[fileindex], itr, true);
                                                                }
                                                                else
                                                                {
                                                                    // A declined copy sets removestatus to 0, which puts
                                                                    // the source in keptfiles, so it survives even when
                                                                    // another output took it.
                                                                    movetype = "Overwrite not allowed, skipping ";
                                                                    removestatus = 0;
                                                                };
                                                                // A copy skipped for overwrite is logged, but not
                                                                // counted, and its source stays.
                                                                if (removestatus == 1)
                                                                {
                                                                    INI.CFG.Counter++;
                                                                };
                                                                // The line is written for declined copies too, with
                                                                // the skip text in place of the verb.
                                                                if (INI.CFG.LoggLvl <= 1)
                                                                {
                                                                    Logg(movetype + filer[fileindex] + " from " + dir + " to " + itr );
                                                                }
                                                                else if (INI.CFG.LoggLvl == 2)
                                                                {
                                                                    Logg(movetype + filer[fileindex] + " from " + dir + " to " + itr );
                                                                };
                                                            }
                                                            else
                                                            {
                                                                if (ToCreateDir)
                                                                {
                                                                    // A failure in the date-folder copy is logged here
                                                                    // and does not reach the outer catch. removestatus
                                                                    // stays 0, so the source is kept.
                                                                    try
                                                                    {
                                                                        // A copy into a date folder always overwrites,
                                                                        // whatever Overwrite says.
                                                                        CopyFileEX(filer[fileindex], outdirpath + DirName + @"\" + ConstantPrefix + Filename, true);
                                                                        INI.CFG.Counter++;
                                                                        if (INI.CFG.LoggLvl <= 1)
                                                                        {
                                                                            Logg(movetype + " from " + filer[fileindex] + " to " + outdirpath + DirName + @"\" );
                                                                        }
                                                                        else if (INI.CFG.LoggLvl == 2)
                                                                        {
                                                                            Logg(movetype + " from " + filer[fileindex] + " to " + outdirpath + DirName + @"\" );
                                                                        };
                                                                        removestatus = 1;
                                                                    }
                                                                    catch
                                                                    {
                                                                        if (INI.CFG.LoggLvl <= 1)
                                                                        {
                                                                            Logg("Failed to move " + movetype + Filename + " from " + dir);
                                                                        }
                                                                        else if (INI.CFG.LoggLvl == 2)
                                                                        {
                                                                            Logg("Failed to move " + movetype + Filename + " from " + dir);
                                                                        };
                                                                        removestatus = 0;
                                                                    };
                                                                };
                                                                if (!ToCreateDir)
                                                                {
                                                                    // Overwrite "1" replaces the root target.
                                                                    if (Overwrite == "1")
                                                                    {
                                                                        CopyFileEX(filer[fileindex], outdirpath + ConstantPrefix + Filename, true);
                                                                    }
                                                                    else if (Overwrite == "2")
                                                                    {
                                                                        if (!File.Exists(outdirpath + ConstantPrefix + Filename))
                                                                        {
                                                                            CopyFileEX(filer[fileindex], outdirpath + ConstantPrefix + Filename, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            // The search bound counts every file under the
                                                                            // output folder, including subfolders and date
                                                                            // folders.
                                                                            int count = Directory.GetFiles(Path.GetDirectoryName(outdirpath + ConstantPrefix + Filename), "*", SearchOption.AllDirectories).Length;
                                                                            int num = 0;
                                                                            for (int copyindex=0; copyindex<count; copyindex++)
                                                                            {
                                                                                if (!File.Exists(Path.GetDirectoryName(outdirpath + ConstantPrefix + Filename) + @"\" + Path.GetFileNameWithoutExtension(outdirpath + ConstantPrefix + Filename) + "(" + copyindex.ToString() + ")"+Path.GetExtension(outdirpath + ConstantPrefix + Filename)))
                                                                                {
                                                                                    num = copyindex;
                                                                                    copyindex = count;
                                                                                };
                                                                            };
                                                                            // When FileComp returns true nothing is copied, yet
                                                                            // Counter still rises and the source is queued for
                                                                            // deletion, because removestatus stays 1.
                                                                            if (num == 0)
                                                                            {
                                                                                if (!CommonClass.FileComp(outdirpath + ConstantPrefix + Filename, filer[fileindex]))
                                                                                {
                                                                                    string nextFile = CommonClass.GetNextFilename(outdirpath + ConstantPrefix + Filename);
                                                                                    CopyFileEX(filer[fileindex], nextFile, true);
                                                                                };
                                                                            }
                                                                            else
                                                                            {
                                                                                if (!CommonClass.FileComp(Path.GetDirectoryName(outdirpath + ConstantPrefix + Filename) + @"\" + Path.GetFileNameWithoutExtension(outdirpath + ConstantPrefix + Filename) + "(" + (num-1).ToString() + ")"+Path.GetExtension(outdirpath + ConstantPrefix + Filename), filer[fileindex]))
                                                                                {
                                                                                    string nextFile = CommonClass.GetNextFilename(outdirpath + ConstantPrefix + Filename);
                                                                                    CopyFileEX(filer[fileindex], nextFile, true);
                                                                                };
                                                                            };
                                                                        };
                                                                    }
                                                                    else
                                                                    {
                                                                        if (File.Exists(outdirpath + ConstantPrefix + Filename))
                                                                        {
                                                                            movetype = "Overwrite not allowed, skipping ";
                                                                        };
                                                                        // Overwrite is neither 1 nor 2 here. An existing
                                                                        // file makes CopyFileEX throw, so the catch logs the
                                                                        // failure and the source stays.
                                                                        CopyFileEX(filer[fileindex], outdirpath + ConstantPrefix + Filename, false);
                                                                    };
                                                                    // Counter and the log line follow every branch above
                                                                    // that did not throw. A throw skips both and goes to
                                                                    // the outer catch.
                                                                    INI.CFG.Counter++;
                                                                    if (INI.CFG.LoggLvl <= 1)
                                                                    {
                                                                        Logg(movetype + " from " + filer[fileindex] + " to " + outdirpath + ConstantPrefix + Filename );
                                                                    }
                                                                    else if (INI.CFG.LoggLvl == 2)
                                                                    {
                                                                        Logg(movetype + " from " + filer[fileindex] + " to " + outdirpath + ConstantPrefix + Filename );
                                                                    };

                                                                };

                                                            };
                                                        };
                                                    }
                                                    catch
                                                    {
                                                        // Failures in subfolder mode are not logged.
                                                        // removestatus still drops to 0, so the source
                                                        // stays.
                                                        if (includesub != "1")
                                                        {
                                                            if (INI.CFG.LoggLvl <= 1)
                                                            {
                                                                Logg("Failed to move " + movetype + Filename + " from " + dir);
                                                            }
                                                            else if (INI.CFG.LoggLvl == 2)
                                                            {
                                                                Logg("Failed to move " + movetype + Filename + " from " + dir);
                                                            };

                                                        };
                                                        removestatus = 0;
                                                    };
                                                    // Only files whose copy block finished without a
                                                    // failure or a skip are queued for deletion. Otherwise
                                                    // the source stays in place for the next scan.
                                                    if (removestatus == 1)
                                                    {
                                                        // A file taken by several outputs is recorded once
                                                        // for each output that took it.
                                                        movedfiles[movedfilescount] = filer[fileindex];
                                                        movedfilescount = movedfilescount + 1;
                                                    }
                                                    else
                                                    {
                                                        keptfiles.Add(filer[fileindex]);
                                                    };
                                                    // Only files that reached an existing output folder
                                                    // pause here.
                                                    Thread.Sleep(scansleeptime);
                                                }
                                                else
                                                {
                                                    // A missing output folder keeps the source.
                                                    // keptfiles is consulted for the whole delete pass,
                                                    // so other outputs that took the file cannot cause
                                                    // its deletion.
                                                    Logg(outdirpath + " doesnt exist, skipping.." );
                                                    keptfiles.Add(filer[fileindex]);
                                                }
                                            }
                                            else
                                            {
                                                if (INI.CFG.LoggLvl <= 1)
                                                {
                                                    Logg("Overwrite not allowed to " + outdirpath + ", skipping file " + ConstantPrefix + Filename);
                                                }
                                                else if (INI.CFG.LoggLvl == 2)
                                                {
                                                    Logg("Overwrite not allowed to " + outdirpath + ", skipping file " + ConstantPrefix + Filename);
                                                };
                                                movedfiles[movedfilescount] = filer[fileindex];
                                                movedfilescount = movedfilescount + 1;
                                            };
                                            
                                        };
                                    };
                                };
                            };
                        };
                    };
                };
            }
            // Source files are deleted only after every input and output folder has been
            // processed. A file routed to several output folders is therefore copied to all of
            // them before it is removed, and kept if one of them did not take it. In sync mode
            // nothing is deleted.
            if (sync != "1")
            {
                for (int movedfilesindex=0; movedfilesindex<movedfilescount; movedfilesindex++)
                {
                    // File.Exists skips the second and later records of a file already deleted in
                    // this pass. keptfiles blocks any file that some output declined, even one
                    // recorded as a success elsewhere.
                    if (File.Exists(movedfiles[movedfilesindex]) && !keptfiles.Contains(movedfiles[movedfilesindex]))
                    {
                        File.Delete(movedfiles[movedfilesindex]);
                    };
                    // The folder test runs for every record, including files kept through
                    // keptfiles, because it is separate from the delete test above.
                    if (includesub == "1" && CommonClass.IsDirectoryEmpty(Path.GetDirectoryName(movedfiles[movedfilesindex])))
                    {
                        bool IsBlocked = false;
                        // Input roots are never removed: a folder whose path equals some input's
                        // Path exactly blocks the delete. For example, after C:\in\a\b.txt is
                        // deleted, C:\in\a can go if empty, but C:\in stays when Path is C:\in.
                        for (int indir_index=0; indir_index<INI.CFG.AntalIn; indir_index++)
                        {
                            if (ini.IniReadValue("indir"+(indir_index + 1).ToString(),"Path") == Path.GetDirectoryName(movedfiles[movedfilesindex]))
                            {
                                IsBlocked = true;
                            }
                        }
                        if (!IsBlocked)
                        {
                            // The delete is recursive. It runs only when IsDirectoryEmpty reported
                            // no files in the folder or below it.
                            Directory.Delete(Path.GetDirectoryName(movedfiles[movedfilesindex]),true);
                            // Logged after the delete succeeds. A failing Directory.Delete throws
                            // out of FoundFile instead.
                            Logg("Cleaning up "+Path.GetDirectoryName(movedfiles[movedfilesindex])+" from Indir");
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// For each input section, Scan reads the folder path and mode flags, lists the folder once
        /// per wildcard, applies the folder-wide WaitDays rule, then passes a fresh listing to
        /// FoundFile. Errors are handled per input: with HaltOnError 1 the whole process exits,
        /// otherwise the input is skipped for this cycle.
        /// </summary>
        private void Scan(INI.IniFile ini)
        {
            for (int i = 0; i < INI.CFG.AntalIn; i++)
            {
                // Marks this input as unusable for the cycle. Once set by a listing error, it
                // stays set for the rest of this input's wildcards.
                bool failed = false;
                string indirpath = "";
                try
                {
                    indirpath = ini.IniReadValue("indir"+(i+1).ToString(), "Path");
                }
                catch
                {
                    // With HaltOnError 1, a read error logs, waits 10 s, clears Forever and ends
                    // the process with exit code -1.
                    if (INI.CFG.HaltOnError == 1)
                    {
                        Logg("Aborting.." + ini.IniReadValue("indir" + (i + 1).ToString(), "Path") + " can't be found..");
                        Thread.Sleep(10000);
                        INI.CFG.Forever = false;
                        Environment.Exit(-1);
                    };
                    failed = true;
                };
                int antFiler = 0;
                string usub = "";
                string sync = "";
                try
                {
                    // A missing or unreadable folder makes GetFiles throw, so failed is set here
                    // without the halt branch. The count is used only to size filer.
                    usub = ini.IniReadValue("indir"+(i+1).ToString(), "IncludeSubfolders");
                    sync = ini.IniReadValue("indir"+(i+1).ToString(), "Sync");
                    if (usub == "1")
                    {
                        antFiler = Directory.GetFiles(indirpath, "*", SearchOption.AllDirectories).Length;
                    }
                    else
                    {
                        antFiler = Directory.GetFiles(indirpath).Length;
                    };
                }
                catch
                {
                    failed = true;
                };
                // Each listing below replaces this array, so its size matters only when a listing
                // fails.
                string[] filer = new string[antFiler+1000];

                string wildcardcount = ini.IniReadValue("indir"+(i+1).ToString(), "NrOfWildCards");
                int wcantal = 1;
                // An empty or "0" NrOfWildCards gives one pass with "*".
                if (wildcardcount == "" || (wildcardcount == "0"))
                {
                    wcantal = 1;
                }
                else
                {
                    wcantal = Convert.ToInt32(wildcardcount);
                };
                for (int wcindex=0; wcindex<wcantal; wcindex++)
                {
                    try
                    {
                        string wc = ini.IniReadValue("indir"+(i+1).ToString(), "WildCard" + (wcindex + 1).ToString());
                        // An empty WildCardN also means "*". When NrOfWildCards is "0", every pass
                        // uses "*".
                        if (wc == "" || (wildcardcount == "0"))
                        {
                            wc = "*";
                        };
                        // Subfolder mode lists recursively with the same pattern.
                        if (usub == "1")
                        {
                            filer = Directory.GetFiles(indirpath, wc, SearchOption.AllDirectories);
                        }
                        else
                        {
                            filer = Directory.GetFiles(indirpath, wc);
                        };
                    }
                    catch
                    {
                        if (INI.CFG.HaltOnError == 1)
                        {
                            Logg("Aborting.." + ini.IniReadValue("indir" + (i + 1).ToString(), "Path") + " can't be found..");
                            Thread.Sleep(10000);
                            INI.CFG.Forever = false;
                            Environment.Exit(-1);
                        };
                        failed = true;
                    };
                    if (!failed)
                    {
                        /* Är filen ålder inom gränsvärdet? */
                        int antalFiler = filer.Length;
                        bool movefile=false; //ej 0
                        // A non-empty listing is eligible by default. An empty one becomes
                        // eligible only if WaitDays is set and IsDirOld agrees.
                        if (antalFiler > 0)
                        {
                            movefile = true;
                        }
                        string timesarr = ini.IniReadValue("indir"+(i+1).ToString(), "WaitDays");
                        // An empty WaitDays means no folder-wide age rule, and movefile keeps the
                        // value set from the listing size.
                        if (timesarr == "")
                        {
                            failed = false;
                        }
                        else
                        {
                            try
                            {
                                int daystowait;
                                int hourstowait;
                                int minutestowait;
                                daystowait = 0;
                                hourstowait = 0;
                                minutestowait = 0;
                                if (timesarr.Contains(','))
                                {
                                    string[] stringSeparators = new string[] { "," };
                                    string[] timearr = timesarr.Split(stringSeparators, StringSplitOptions.None);
                                    if (CommonClass.IsNumber(timearr[0]))
                                    {
                                        daystowait = Convert.ToInt32(timearr[0]);
                                    }
                                    else if (timearr[0] == null)
                                    {
                                        daystowait = 0;
                                    };
                                    if (CommonClass.IsNumber(timearr[1]))
                                    {
                                        hourstowait = Convert.ToInt32(timearr[1]);
                                    }
                                    else if (timearr[1] == null)
                                    {
                                        hourstowait = 0;
                                    };
                                    if (CommonClass.IsNumber(timearr[2]))
                                    {
                                        minutestowait = Convert.ToInt32(timearr[2]);
                                    }
                                    else if (timearr[2] == null)
                                    {
                                        minutestowait = 0;
                                    };
                                }
                                else
                                {
                                    daystowait = Convert.ToInt32(timesarr);
                                };

                                // IsDirOld receives the whole listing and the three units.
                                // FoundFile later applies the per-file age test again.
                                if (CommonClass.IsDirOld(filer, daystowait, hourstowait, minutestowait))
                                {
                                    movefile = true;
                                }
                                else
                                {
                                    movefile = false;
                                };
                            }
                            catch
                            {
                                movefile = false;
                            };
                        };
                        if (movefile)
                        {
                            // The folder is listed again so that FoundFile also sees files that
                            // arrived after the first listing.
                            string[] filer2 = null;                   
                            string wc = ini.IniReadValue("indir"+(i+1).ToString(), "WildCard" + (wcindex + 1).ToString());
                            if (wc == "" || (wildcardcount == "0"))
                            {
                                wc = "*";
                            };
                            try
                            {
                                if (usub == "1")
                                {
                                    filer2 = Directory.GetFiles(indirpath, wc, SearchOption.AllDirectories);
                                }
                                else
                                {
                                    filer2 = Directory.GetFiles(indirpath, wc);
                                };
                                // In sync mode, NeedToSync decides from the input number and the
                                // ini whether this input is copied in this cycle.
                                if (sync == "1")
                                {
                                    if (CommonClass.NeedToSync((i + 1).ToString(), ini))
                                    {
                                        // FoundFile loops over the new listing, not the count of
                                        // the earlier one.
                                        FoundFile(ini, filer2.Length, indirpath, filer2, i+1, usub, sync);
                                    }
                                }
                                else
                                {
                                    FoundFile(ini, filer2.Length, indirpath, filer2, i+1, usub, sync);
                                };
                            }
                            catch
                            {
                                if (INI.CFG.LoggLvl == 2)
                                {
                                    if (usub != "1")
                                    {
                                        Logg("Discovered a problem while moving.." );
                                    };
                                };
                                // HaltOnError ends the process here only outside subfolder mode.
                                // In subfolder mode the error is neither logged nor fatal.
                                if (INI.CFG.HaltOnError == 1 && usub != "1")
                                {
                                    Logg("Discovered a problem while moving, aborting.." );
                                    INI.CFG.Forever = false;
                                    Environment.Exit(-1);
                                };
                            };
                        };
                    };
                };
            }
        }
        
        /// <summary>
        /// Appends one line, prefixed with the time, to logg\LOG&lt;yyyyMMdd&gt;.log under the
        /// startup folder, so each day gets a new file. The file is opened and closed for every
        /// message and written in code page 1252. Any error, such as a missing logg folder, is
        /// swallowed and the message is lost.
        /// </summary>
        public static void Logg(string loggtext)
        {
            // Lvl 0 inget, 1 bra, 2 allt
            try
            {
                // Level 0 turns logging off. Every other value, including 1 and 2, writes.
                if (INI.CFG.LoggLvl != 0)
                {
                    DateTime startt = default(DateTime);
                    startt = DateTime.Now;
                    DateTime slutt = System.DateTime.Now;
                    string TheTime = slutt.ToString("HH:mm:ss");
                    string TheDate = startt.ToString("yyyyMMdd");
                    // Opening in append mode creates the day's file on its first message.
                    System.IO.StreamWriter SW = new System.IO.StreamWriter(System.Windows.Forms.Application.StartupPath + "\\logg\\LOG" + TheDate + ".log", true, System.Text.Encoding.GetEncoding(1252));
                    SW.WriteLine(TheTime + ": " + loggtext);
                    SW.Close();
                };
            }
            catch
            {
            }
            
        }
        
        /// <summary>
        /// Body of the worker thread: prepares logging, records the start time, loads evlalix.ini,
        /// then scans until INI.CFG.Forever becomes false or Stop aborts the thread.
        /// </summary>
        public void Execute()
        {
            try
            {
                // Logg can write only after this folder exists, so it is created before the first
                // message.
                if (!Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\logg"))
                {
                    Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\logg");
                    Logg("Folder logg created!");
                };
                if (INI.CFG.Service == "1")
                {
                    Logg("evlalix started in service mode");
                }
                else
                {
                    Logg("evlalix running as application");
                }
                // Records the Windows account the process runs under; that account's rights apply
                // to every folder read and copy.
                string loggetIn = WindowsIdentity.GetCurrent().Name;
                Logg("Logged in as " + loggetIn);
                DateTime starttid = default(DateTime);
                starttid = DateTime.Now;
                // StartTime is the reference point for the uptime that Pause logs.
                INI.CFG.StartTime = starttid;
                // Forever is set before the loop. Scan and FoundFile clear it on configuration
                // errors.
                INI.CFG.Forever = true;
                INI.IniFile ini = null;
                try
                {
                    // evlalix.ini is loaded from the program's startup folder.
                    ini = new INI.IniFile(System.Windows.Forms.Application.StartupPath + "\\evlalix.ini");
                }
                catch
                {
                    // The message asks for Enter, but Environment.Exit ends the process
                    // immediately with -1.
                    Logg("evlalix.ini couldnt be found, press Enter to quit");
                    INI.CFG.Forever = false;
                    Environment.Exit(-1);
                };

                // General settings are read before the loop and then again every cycle, so edits
                // to evlalix.ini take effect on the next scan.
                INI.ReadGeneral(ini);
                // Forever is checked once per cycle, after the sleep and any pause, so clearing it
                // lets the current scan and sleep finish first.
                while (INI.CFG.Forever)
                {
                    INI.ReadGeneral(ini);
                    // Scan runs straight after ReadGeneral, so each cycle uses the settings read
                    // just before it.
                    Scan(ini);
                    // oktoquit is true only during the sleep between scans, and while Pause holds
                    // the worker there. Stop waits for this window before aborting the thread.
                    oktoquit = true;
                    // ScanIntervall is passed to Thread.Sleep, so it is in milliseconds.
                    Thread.Sleep(INI.CFG.ScanIntervall);
                    // Pause holds the worker here in 600 ms steps while oktoquit stays true.
                    while (paused)
                    {
                        Thread.Sleep(600);
                    };
                    // Cleared before the next scan, so a Stop arriving from now on waits until
                    // that scan and its sleep begin.
                    oktoquit = false;
                }

            }
    		catch (ThreadAbortException)
    		{
    		}

        }
        /// <summary>
        /// Starts Execute on a new thread. A second call replaces _thread, and Stop then aborts
        /// only the newest thread.
        /// </summary>
        public void Start()
        {
            _thread = new System.Threading.Thread(this.Execute);
            _thread.Start();
        }
        /// <summary>
        /// Logs the Counter total and the uptime since StartTime, then sets paused. For example, an
        /// uptime of 2 days 5 hours logs "Uptime: 02 days. 05 hours."; minutes are dropped.
        /// </summary>
        public void Pause()
        {
            DateTime slutt = System.DateTime.Now;
            System.TimeSpan ruptime = slutt.Subtract(INI.CFG.StartTime);
            Logg("Service paused..");
            // The leading "\n" starts the count on a new line below the time prefix. Counter is
            // not reset here.
            Logg("\nFiles processed: " + INI.CFG.Counter);
            Logg("Uptime: " + ruptime.Days.ToString().PadLeft(2, '0') + " days. " + ruptime.Hours.ToString().PadLeft(2, '0') + " hours.");
            // The worker finishes its scan and then waits between scans until Continue.
            this.paused = true;
        }
        /// <summary>
        /// Clears paused. The worker leaves its wait within 600 ms and rechecks Forever before the
        /// next scan.
        /// </summary>
        public void Continue()
        {
            Logg("Service continues..");
            this.paused = false;
        }
        /// <summary>
        /// Blocks the caller in 600 ms steps until the worker sits between scans, then aborts the
        /// worker and waits for it to end. Since oktoquit is set only after a full scan, Stop can
        /// take up to one scan's duration.
        /// </summary>
        public void Stop()
        {
            Logg("Service stopping..");
            // Stop only acts when the worker thread is inside its sleep between scans, so a scan
            // in progress is never aborted mid-copy.
            while (!(oktoquit))
            {
                Thread.Sleep(600);
            };
            if (oktoquit)
            {
                Logg("Service stopped.");
                if (_thread != null)
                {
                    // Abort raises ThreadAbortException in the worker, which Execute's catch
                    // receives. Join then blocks until the thread has ended.
                    _thread.Abort();
                    _thread.Join();
                };
            };
        }
    }
}

/*
 * Runs a polling loop on a worker thread that, on each pass, lists the files of every configured
 * input folder and copies qualifying files into every output folder whose settings name that input
 * folder, then deletes the copied sources unless the input folder is in Sync mode. Execute loops
 * calling Scan. Scan skips an input folder for the pass when WaitDays is set and no file is old
 * enough, or when any file cannot be opened exclusively; otherwise it hands the file list to
 * FoundFile. FoundFile filters each file by extension and age per output folder and copies it
 * flat, into a date folder or into a mirrored subfolder tree. It then queues or keeps the source,
 * and deletes queued sources once all output folders are done. Start, Pause, Continue and Stop
 * control the worker from another thread through the paused and oktoquit flags, and Logg appends
 * timestamped lines to a daily file.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;

using System.IO;
using System.Threading;
using System.ServiceProcess;
using System.Security.Principal;
using System.Security;

namespace mireZo
{
    /// <summary>
    /// One instance drives one worker thread. The fields below are shared between that thread,
    /// which runs Execute, and the thread that calls Pause, Continue and Stop.
    /// </summary>
    public class evlalix
    {
        /// <summary>
        /// Created by Start to run Execute; Stop aborts and joins it. Each Start call creates a new
        /// thread and replaces this reference.
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// True only while the worker is between passes, in its interval sleep or its pause wait;
        /// Stop polls it before aborting the thread.
        /// </summary>
        private bool oktoquit;

        /// <summary>
        /// Set by Pause and cleared by Continue. The worker checks it after each interval sleep and
        /// waits in 600 ms steps while it is true.
        /// </summary>
        private bool paused;


        /// <summary>
        /// Returns a new array of the same element type holding the first min(old, new) elements of
        /// oldArray; the remaining slots keep the element type's default. For example, a string
        /// array of 5 resized to 8 keeps all 5 entries and adds 3 nulls, while resizing it to 3
        /// keeps the first 3. A negative newSize makes Array.CreateInstance throw.
        /// </summary>
        public static Array ResizeArray(Array oldArray, int newSize)
        {
            int oldSize = oldArray.Length;
            // The element type, not object, is used so the result can be cast back to the caller's
            // array type, as FoundFile does with string[].
            Type elementType = oldArray.GetType().GetElementType();
            Array newArray = Array.CreateInstance(elementType, newSize);
            int preserveLength = Math.Min(oldSize, newSize);
            // There is nothing to copy when either array has length zero.
            if (preserveLength > 0)
            {
                Array.Copy(oldArray, newArray, preserveLength);
            }
            return newArray;
        }

        /// <summary>
        /// Processes one listing of an input folder. filer holds full source paths and antalfiler
        /// their count, and theindir is the 1-based number of the input folder. includesub and sync
        /// hold that folder's IncludeSubfolders and Sync values, where only "1" turns a mode on.
        /// Every output folder that names theindir among its incoming folders gets its own pass
        /// over all files, and deletions wait until all passes are done.
        /// </summary>
        private void FoundFile(INI.IniFile ini,int antalfiler, string dir, string[] filer, int theindir, string includesub, string sync)
        {
            // Queue of source paths to delete after every output folder has had its pass;
            // removecounter is both the next free slot and the number of queued paths.
            string[] removearr = new string[antalfiler + 100];
            int removecounter = 0;
            // Sources that an outdir did not take; they are not deleted.
            List<string> keeparr = new List<string>();
            // Milliseconds to sleep after each file handled in an existing output folder, chosen
            // for each output folder pass from the file count.
            int suspendtime = 40;
            int inidirs;
            int outdirs;
            string outdir;
            string incommingdir;
            int antalinkommande;
            int c;
            string incommingname;
            int ant;
            int pek;
            bool fylla;
            string filename;
            int antalextentions;
            int extindex;
            string extention;
            string waitdays;
            DateTime scandate;
            TimeSpan timediff;
            DateTime filedate;
            int antaldygn;
            int antaldygn2;

            string prefix;
            bool targetexists;
            string generatedir;
            bool generatedirbool;
            string generatedirstring;
            string generatedirday;
            DateTime generatedirdate;
            int removestatus;
            bool okordie;
            string overwrite;
            bool okordie2;
            int num;
            string act;
            bool isblocked;

               // Every input folder number is walked, but the check against theindir below lets
               // only the matching one through. The extension and WaitDays settings read later
               // therefore come from the section of theindir.
               for (inidirs = 0; inidirs < INI.CFG.AntalIn; inidirs++)
               {
                        for (outdirs = 0; outdirs < INI.CFG.AntalUt; outdirs++)
                        {
                            // Output folder sections are numbered from 1, so loop index 0 reads
                            // section outdir1.
                            outdir = ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "Path");
                            // A trailing backslash is added so target paths can be built by plain
                            // concatenation with the prefix and file name.
                            if (outdir[outdir.Length - 1].ToString() != "\\")
                            {
                                outdir = outdir + "\\";
                            }
                            // NrOfIncomming gives how many IncommingDirN keys this output folder
                            // has. An empty value means none, so this output folder takes no
                            // files.
                            incommingdir = ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "NrOfIncomming");
                            if (incommingdir == "")
                            {
                                incommingdir = "0";
                            }
                            // A non-numeric value throws here, outside any local catch, so the
                            // exception ends FoundFile and is caught in Scan.
                            antalinkommande = Convert.ToInt32(incommingdir);
                            for (c = 0; c < antalinkommande; c++)
                            {
                                // Each IncommingDirN value is the 1-based number of an input
                                // folder that feeds this output folder.
                                if (Convert.ToInt32(ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "IncommingDir" + (c + 1).ToString())) == (inidirs + 1))
                                {
                                    incommingname = "IncommingDir" + (c + 1).ToString();
                                    // ant ends up equal to the number of entries in filer and is
                                    // used only to skip the work when the listing is empty.
                                    ant = 0;
                                    foreach (string s1 in filer)
                                    {
                                        ant = ant + 1;
                                    }
                                    // pek holds the file count only for the sleep choice below;
                                    // the file loop then reuses it as its index.
                                    pek = antalfiler;
                                    if (ant > 0)
                                    {
                                        // This reads the same key as the check above, now compared
                                        // with the folder number passed in, so the file loop only
                                        // runs for the input folder Scan is handling.
                                        if (theindir == Convert.ToInt32(ini.IniReadValue("outdir" + (outdirs + 1).ToString(), incommingname)))
                                        {
                                            // With 120 files the pause is 20 ms per file; with 30
                                            // files it is 40 ms.
                                            if (pek > 50)
                                                suspendtime = 20;
                                            else
                                                suspendtime = 40;
                                            // anttmp ends up as the current length of removearr.
                                            Int32 anttmp = 0;
                                            foreach (string s2 in removearr)
                                            {
                                                anttmp = anttmp + 1;
                                            }
                                            // Each output folder pass can queue at most one entry
                                            // per file, so the queue grows by the file count per
                                            // pass. With 10 files and three output folders the
                                            // length goes from 110 to 120, 130 and 140, staying
                                            // ahead of removecounter.
                                            removearr = (string[])ResizeArray(removearr, anttmp + pek);
                                            // Index loop over the listing; each file is judged and
                                            // copied on its own for this output folder.
                                            for (pek = 0; pek < antalfiler; pek++)
                                            {
                                                // fylla becomes true when the file passes the
                                                // extension filter and, if WaitDays is set, the age
                                                // check.
                                                fylla = false;
                                                filename = "";
                                                try
                                                {
                                                    // If the name cannot be taken from the path,
                                                    // filename stays empty and flat target names are
                                                    // built from the prefix alone.
                                                    filename = System.IO.Path.GetFileName(filer[pek]);
                                                }
                                                catch
                                                {
                                                }
                                                antalextentions = 0;
                                                try
                                                {
                                                    // A non-numeric NrOfExtensions, an empty one
                                                    // included, logs, waits 5 seconds for each file and
                                                    // clears Forever so Execute's loop ends after this
                                                    // pass. antalextentions stays 0, so no file is
                                                    // selected.
                                                    antalextentions = Convert.ToInt32(ini.IniReadValue("indir" + (inidirs + 1).ToString(), "NrOfExtensions"));
                                                }
                                                catch
                                                {
                                                    Logg("Error in evlalix.ini, aborting..");
                                                    Thread.Sleep(5000);
                                                    INI.CFG.Forever = false;
                                                }
                                                // Extensions are tried in turn. A later one that
                                                // does not match leaves fylla as the earlier match
                                                // set it, so the file is selected if any extension
                                                // matches and the age check passes.
                                                for (extindex = 0; extindex < antalextentions; extindex++)
                                                {
                                                    extention = ini.IniReadValue("indir" + (inidirs + 1).ToString(), "Extension" + (extindex + 1).ToString());
                                                    // Extensions are configured without the dot and
                                                    // compared case-insensitively: Extension1=txt
                                                    // matches both a.txt and B.TXT, since both sides
                                                    // become ".TXT".
                                                    if ("." + extention.ToUpper() == System.IO.Path.GetExtension(filer[pek]).ToUpper())
                                                    {
                                                        fylla = true;
                                                    }
                                                    else if (extention == "*")
                                                    {
                                                        fylla = true;
                                                    }
                                                    else if (extention == "" && extention.ToUpper() == System.IO.Path.GetExtension(filer[pek]).ToUpper())
                                                    {
                                                        fylla = true;
                                                    }

                                                    if (fylla)
                                                    {
                                                        // WaitDays counts whole days since the file's last
                                                        // write, and TimeSpan.Days drops the remainder. With
                                                        // WaitDays=3, a file written 2 days and 23 hours ago
                                                        // gives Days=2 and is skipped this pass; at 3 full
                                                        // days it is selected.
                                                        waitdays = ini.IniReadValue("indir" + (inidirs + 1).ToString(), "WaitDays");
                                                        if (waitdays == "")
                                                        {
                                                            //no waitdays, move file immediately
                                                            fylla = true;
                                                        }
                                                        else
                                                        {
                                                            scandate = default(System.DateTime);
                                                            scandate = System.DateTime.Now;
                                                            filedate = File.GetLastWriteTime(filer[pek]);
                                                            timediff = scandate - filedate;
                                                            antaldygn = timediff.Days;
                                                            antaldygn2 = 0;
                                                            try
                                                            {
                                                                antaldygn2 = Convert.ToInt32(waitdays);
                                                            }
                                                            catch
                                                            {
                                                                // A non-numeric WaitDays leaves the limit at 0, so a
                                                                // file passes unless its write time is at least a
                                                                // whole day ahead of the clock.
                                                                Logg("Wrong value in WaitDays-setting taking it for 0 days..");
                                                            }
                                                            if (antaldygn2 <= antaldygn)
                                                            {
                                                                fylla = true;
                                                            }
                                                            else
                                                            {
                                                                fylla = false;
                                                            }
                                                        }
                                                    }
                                                }
                                                if (fylla)
                                                {
                                                    // act is the verb written at the start of log lines.
                                                    // Sync mode changes it to Copy, and skipped copies
                                                    // replace it with a skip notice.
                                                    act = "Moving ";
                                                    //hamta prefix 
                                                    targetexists = false;
                                                    // ConstantPrefix is put in front of the file name in
                                                    // flat and date-folder targets; the subfolder
                                                    // targets built as filer2 do not use it.
                                                    prefix = ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "ConstantPrefix");
                                                    // targetexists records whether the prefixed target name
                                                    // already exists in the flat outdir.
                                                    if (File.Exists(outdir + prefix + filename))
                                                        targetexists = true;
                                                    else
                                                        targetexists = false;
                                                    if (sync == "1")
                                                        act = "Copy ";
                                                    // Only Overwrite=1 lets an existing target be
                                                    // replaced.
                                                    overwrite = ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "Overwrite");
                                                    if ((targetexists == true && overwrite == "1") || (targetexists == true && overwrite != "1") || (targetexists == false || sync == "1" || (sync != "1" && overwrite != "1")))
                                                    {
                                                        // A missing output folder is not created. The file
                                                        // is logged and put on the keep list, so it stays in
                                                        // the input folder.
                                                        if (Directory.Exists(outdir))
                                                        {
                                                            // GenerateDateDir chooses a date subfolder under the
                                                            // output folder: 1 and 2 date it by the file's last
                                                            // write time, 3 and 4 by the current time.
                                                            generatedir = ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "GenerateDateDir");
                                                            generatedirbool = false;
                                                            generatedirstring = "";
                                                            // An empty GenerateDateDir means no date folder.
                                                            if (generatedir == "" && generatedir != "1" && generatedir != "2" && generatedir != "3" && generatedir != "4")
                                                            {
                                                                generatedirbool = false;
                                                            }
                                                            else if (IsNumber(generatedir))
                                                            {
                                                                if (generatedir == "1" || generatedir == "2" || generatedir == "3" || generatedir == "4")
                                                                {
                                                                    generatedirbool = true;
                                                                    generatedirday = ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "GenerateDateDirDay");
                                                                    generatedirdate = File.GetLastWriteTime(filer[pek]);
                                                                    if (generatedir == "3" || generatedir == "4")
                                                                        generatedirdate = System.DateTime.Now;
                                                                    // A day folder named by the eight-digit year, month
                                                                    // and day is used when GenerateDateDirDay is 1 or
                                                                    // the mode is 2 or 4. In every other case the else
                                                                    // branch names the folder by the full month name, in
                                                                    // the current culture, and the four-digit year.
                                                                    if (generatedirday == "1" || generatedir == "2" || generatedir == "4")
                                                                    {
                                                                        //yyyymmdd
                                                                        generatedirstring = generatedirdate.ToString("yyyyMMdd");
                                                                    }
                                                                    else if (generatedirday != "1" || generatedir == "1" || generatedir == "3")
                                                                    {
                                                                        //month name and year
                                                                        generatedirstring = string.Format("{0:MMMM yyyy}", generatedirdate);
                                                                    }
                                                                    // The date folder is created on first use, and its
                                                                    // creation is logged.
                                                                    if (!Directory.Exists(outdir + generatedirstring + "\\"))
                                                                    {
                                                                        Logg("Folder " + outdir + generatedirstring + " created!");
                                                                        Directory.CreateDirectory(outdir + generatedirstring + "\\");
                                                                    }
                                                                }
                                                                else
                                                                { generatedirbool = false; }
                                                            }
                                                            else if (IsNumber(generatedir) == false)
                                                            {
                                                                if (INI.CFG.LoggLvl <= 1)
                                                                {
                                                                    Logg("GenerateDateDir=bad value, skipping");
                                                                }
                                                                else if (INI.CFG.LoggLvl == 2)
                                                                {
                                                                    Logg("GenerateDateDir=bad value, skipping");
                                                                }
                                                                generatedirbool = false;
                                                            }
                                                            // removestatus 1 lets the source be queued for
                                                            // deletion; the copy branches set it to 0 when a
                                                            // copy is skipped or throws.
                                                            removestatus = 1;
                                                            if (generatedirbool == false)
                                                            {
                                                                try
                                                                {
                                                                    // okordie records whether the flat sync copy really
                                                                    // happened, so the counter and log only move for
                                                                    // actual copies.
                                                                    okordie = false;
                                                                    // In sync mode removestatus stays 1 even for files
                                                                    // that were not copied; this has no effect, because
                                                                    // sync mode deletes nothing.
                                                                    if (sync == "1")
                                                                    {
                                                                        //syncing
                                                                        if (includesub != "1")
                                                                        {
                                                                            // Sync copies only when the source was written later
                                                                            // than the target. GetLastWriteTimeUtc returns a
                                                                            // fixed early time for a file that does not exist,
                                                                            // so a missing target always counts as older and is
                                                                            // copied.
                                                                            if (File.GetLastWriteTimeUtc(filer[pek]) > File.GetLastWriteTimeUtc(outdir + prefix + filename))
                                                                            {
                                                                                okordie = true;
                                                                                if (overwrite == "1")
                                                                                    File.Copy(filer[pek], outdir + prefix + filename, true);
                                                                                else if (!File.Exists(outdir + prefix + filename))
                                                                                    File.Copy(filer[pek], outdir + prefix + filename, true);
                                                                                else
                                                                                {
                                                                                    // An existing target that is older than the source
                                                                                    // but may not be overwritten is left alone, and
                                                                                    // nothing is logged or counted.
                                                                                    act = "Overwrite not allowed, skipping ";
                                                                                    okordie = false;
                                                                                }
                                                                                if(okordie)
                                                                                {
                                                                                if (INI.CFG.LoggLvl <= 1)
                                                                                {
                                                                                    Logg(act + filer[pek] + " to  " + outdir + prefix + filename);
                                                                                }
                                                                                else if (INI.CFG.LoggLvl == 2)
                                                                                {
                                                                                    Logg(act + filer[pek] + " to " + outdir + prefix + filename);
                                                                                }
                                                                                INI.CFG.Counter = INI.CFG.Counter + 1;
                                                                                }
                                                                            }
                                                                        }
                                                                        // Subfolder sync keeps the source's relative path.
                                                                        // With indir Path C:\in and output folder C:\out\,
                                                                        // the source C:\in\a\b.txt maps to C:\out\a\b.txt.
                                                                        if (includesub == "1")
                                                                        {
                                                                            string filer2 = filer[pek].Replace((ini.IniReadValue("indir" + (inidirs + 1).ToString(), "Path") + Path.DirectorySeparatorChar),
                                                            outdir);
                                                                            // Intermediate target folders are created before the
                                                                            // copy, since File.Copy does not create them.
                                                                            if (!Directory.Exists(Path.GetDirectoryName(filer2)))
                                                                            {
                                                                                Directory.CreateDirectory(Path.GetDirectoryName(filer2));
                                                                            }
                                                                            // The same newer-than-target rule as flat sync,
                                                                            // applied to the mirrored path.
                                                                            if (File.GetLastWriteTimeUtc(filer[pek]) > File.GetLastWriteTimeUtc(filer2))
                                                                            {
                                                                                okordie2 = true;
                                                                                if (overwrite == "1")
                                                                                    File.Copy(filer[pek], filer2, true);
                                                                                else if (!File.Exists(filer2))
                                                                                    File.Copy(filer[pek], filer2, true);
                                                                                else
                                                                                {
                                                                                    act = "Overwrite not allowed, skipping ";
                                                                                    okordie2 = false;
                                                                                }
                                                                                if (okordie2)
                                                                                {
                                                                                    if (INI.CFG.LoggLvl <= 1)
                                                                                    {
                                                                                        Logg(act + filename + " from " + filer[pek] + " to " + filer2);
                                                                                    }
                                                                                    else if (INI.CFG.LoggLvl == 2)
                                                                                    {
                                                                                        Logg(act + filename + " from " + filer[pek] + " to " + filer2);
                                                                                    }

                                                                                    INI.CFG.Counter = INI.CFG.Counter + 1;
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        //not syncing
                                                                        if (includesub == "1")
                                                                        {
                                                                            // Moving in subfolder mode maps the path the same
                                                                            // way as subfolder sync, but with no newer-than
                                                                            // check, so the copy happens on every pass that
                                                                            // selects the file.
                                                                            string filer2 = filer[pek].Replace((ini.IniReadValue("indir" + (inidirs + 1).ToString(), "Path") + Path.DirectorySeparatorChar),
                                                                                outdir);
                                                                            if (!Directory.Exists(Path.GetDirectoryName(filer2)))
                                                                            {
                                                                                Directory.CreateDirectory(Path.GetDirectoryName(filer2));
                                                                            }

                                                                            // With Overwrite=1 an existing target is replaced.
                                                                            // Otherwise the copy runs only when the target is
                                                                            // missing, and an existing target sets removestatus
                                                                            // to 0 so the source stays.
                                                                            if (overwrite == "1")
                                                                                File.Copy(filer[pek], filer2, true);
                                                                            else if (!File.Exists(filer2))
                                                                                File.Copy(filer[pek], filer2, true);
                                                                            else
                                                                            {
                                                                                act = "Overwrite not allowed, skipping ";
                                                                                removestatus = 0;
                                                                            }
                                                                            // The counter and log run even when the copy was
                                                                            // skipped because overwriting was not allowed, but the
                                                                            // source is kept.
                                                                            INI.CFG.Counter = INI.CFG.Counter + 1;
                                                                            if (INI.CFG.LoggLvl <= 1)
                                                                            {
                                                                                Logg(act + filer[pek] + " from " + dir + " to " + filer2);
                                                                            }
                                                                            else if (INI.CFG.LoggLvl == 2)
                                                                            {
                                                                                Logg(act + filer[pek] + " from " + dir + " to " + filer2);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // Flat move. Without Overwrite=1 the copy is made
                                                                            // with overwrite false, so an existing target makes
                                                                            // File.Copy throw. The catch then sets removestatus
                                                                            // to 0 and, because act was set to the skip text
                                                                            // first, logs "Failed to move Overwrite not allowed,
                                                                            // skipping" with the file name.
                                                                            if (overwrite == "1")
                                                                                File.Copy(filer[pek], outdir + prefix + filename, true);
                                                                            else
                                                                            {
                                                                                if (File.Exists(outdir + prefix + filename))
                                                                                {
                                                                                    act = "Overwrite not allowed, skipping ";
                                                                                }
                                                                                File.Copy(filer[pek], outdir + prefix + filename, false);
                                                                            }
                                                                            INI.CFG.Counter = INI.CFG.Counter + 1;
                                                                            if (INI.CFG.LoggLvl <= 1)
                                                                            {
                                                                                Logg(act + filer[pek] + " from " + dir + " to " + outdir + prefix + filename);
                                                                            }
                                                                            else if (INI.CFG.LoggLvl == 2)
                                                                            {
                                                                                Logg(act + filer[pek] + " from " + dir + " to " + outdir + prefix + filename);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                catch
                                                                {
                                                                    // Any exception from the copy branches keeps the
                                                                    // source. Failures are logged only in flat mode; in
                                                                    // subfolder mode they are silent.
                                                                    if (includesub != "1")
                                                                    {
                                                                        if (INI.CFG.LoggLvl <= 1)
                                                                        {

                                                                            Logg("Failed to move " + act + filename + " from " + dir);

                                                                        }
                                                                        else if (INI.CFG.LoggLvl == 2)
                                                                        {
                                                                            Logg("Failed to move " + act + filename + " from " + dir);
                                                                        }
                                                                    }
                                                                    removestatus = 0;
                                                                }
                                                            }
                                                            else if (generatedirbool == true)
                                                            {
                                                                // The date-folder copy always passes overwrite true,
                                                                // so it replaces an existing target whatever
                                                                // Overwrite says, and in sync mode it has no
                                                                // newer-than check.
                                                                try
                                                                {
                                                                    string tmp1 = filer[pek];
                                                                    File.Copy(tmp1, outdir + generatedirstring + "\\" + prefix + filename, true);
                                                                    
                                                                    if (INI.CFG.LoggLvl <= 1)
                                                                    {
                                                                        Logg(act + filename + " from " + dir + " to " + outdir + generatedirstring + "\\");
                                                                    }
                                                                    else if (INI.CFG.LoggLvl == 2)
                                                                    {
                                                                        Logg(act + filename + " from " + dir + " to " + outdir + generatedirstring + "\\");
                                                                    }
                                                                    INI.CFG.Counter = INI.CFG.Counter + 1;
                                                                    removestatus = 1;
                                                                }
                                                                catch
                                                                {
                                                                    if (INI.CFG.LoggLvl <= 1)
                                                                    {
                                                                        Logg("Failed to move " + act + filename + " from " + dir);
                                                                    }
                                                                    else if (INI.CFG.LoggLvl == 2)
                                                                    {
                                                                        Logg("Failed to move " + act + filename + " from " + dir);
                                                                    }
                                                                    removestatus = 0;
                                                                }
                                                            }
                                                            if(removestatus == 1)
                                                            {
                                                                // A source is queued for deletion only when its copy
                                                                // ran without an exception or a skip. Otherwise the
                                                                // file stays in place, so it is retried on the next scan.
                                                                removearr[removecounter] = filer[pek];
                                                                removecounter++;
                                                            }
                                                            else
                                                            {
                                                                keeparr.Add(filer[pek]);
                                                            }
                                                            // The pause follows every file selected for an
                                                            // existing output folder, whether its copy
                                                            // succeeded, was skipped or failed.
                                                            Thread.Sleep(suspendtime);
                                                        }
                                                        else
                                                        {
                                                            // Logged once per selected file, since this check
                                                            // runs inside the file loop.
                                                            Logg(outdir + " doesnt exist, skipping..");
                                                            keeparr.Add(filer[pek]);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (INI.CFG.LoggLvl <= 1)
                                                        {
                                                            Logg("Overwrite not allowed to "+outdir+", skipping file "+prefix+filename );
                                                        }
                                                        else if (INI.CFG.LoggLvl == 2)
                                                        {
                                                            Logg("Overwrite not allowed to " + outdir + ", skipping file " + prefix + filename);
                                                        }
                                                        removearr[removecounter] = filer[pek];
                                                        removecounter++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
            // Moving is done as copy then delete. Sources are deleted only after every outdir fed
            // by this indir has received its copy, so one file can be delivered to several
            // outdirs, and a file that one of them did not take is kept. In Sync mode nothing is
            // deleted, which turns the rule into a mirror.
            if (sync != "1")
            {
                // The same source can be queued once per output folder, and the File.Exists check
                // makes the later attempts no-ops. A path that any output folder put on the keep
                // list is not deleted, even if another output folder queued it.
                for (num = 0; num < removecounter; num++)
                {
                    // File.Delete is the only statement under this if. The folder cleanup after it
                    // runs for every queued entry, also when the delete was skipped; a kept file
                    // then makes IsDirectoryEmpty return false, so its folder stays.
                    if(File.Exists(removearr[num]) && !keeparr.Contains(removearr[num]))
                       File.Delete(removearr[num]);
                        // After a delete in subfolder mode, a source folder left with no files in it
                        // or below it is removed, including its empty subfolders, because recursive
                        // is true. Folders configured as an indir Path are never removed.
                        if (includesub == "1" && IsDirectoryEmpty(Path.GetDirectoryName(removearr[num])) == true)
                        {
                            // isblocked turns true when the emptied folder matches, as exact text,
                            // the Path of any configured input folder.
                            isblocked = false;
                            for (int inidirs2 = 0; inidirs2 < INI.CFG.AntalIn; inidirs2++)
                            {
                                if (ini.IniReadValue("indir" + (inidirs2 + 1).ToString(), "Path") == Path.GetDirectoryName(removearr[num]))
                                {
                                    isblocked = true;
                                }

                            }
                            if(isblocked == false)
                            {
                            // The recursive delete also removes empty subfolders left inside;
                            // IsDirectoryEmpty has just found no files anywhere below this folder.
                            Directory.Delete(Path.GetDirectoryName(removearr[num]), true);
                            Logg("Cleaning up " + Path.GetDirectoryName(removearr[num]) + " from Indir");
                            }

                        }
                }
            }
        }

        /// <summary>
        /// Counts only files, in the folder and its subfolders. A path that does not exist is
        /// reported as not empty, so nothing is deleted for it.
        /// </summary>
        public bool IsDirectoryEmpty(string path)
        {
            if (Directory.Exists(path))
            {
                if (Directory.GetFiles(path, "*", SearchOption.AllDirectories).Length == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Uses double.TryParse with the current culture, so values like 1.5 or -2 count as numbers
        /// while callers still test for the exact strings 1 to 4. Null or empty input gives false.
        /// </summary>
        private static bool IsNumber(string Str)
        {
            double val;
            bool bRetVal = false;
            bool bOk = double.TryParse(Str, out val);
            if (bOk)
                bRetVal = true;
            else
                bRetVal = false;
            return bRetVal;
        }



        /// <summary>
        /// Mirrors Src into Dst recursively, creating Dst and its subfolders as needed and copying
        /// a file only when its last write time is later than the target's; a missing target counts
        /// as older. Nothing in Dst is deleted, so files removed from Src stay in Dst.
        /// </summary>
        private void copyDirectorySync(string Src, string Dst)
        {
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst)) Directory.CreateDirectory(Dst);
            String[] Files = Directory.GetFileSystemEntries(Src);
            foreach (string Element in Files)
            {
                // Sub directories
                if (Directory.Exists(Element))
                    copyDirectorySync(Element, Dst + Path.GetFileName(Element));
                // Files in directory
                else if (File.GetLastWriteTimeUtc(Element) > File.GetLastWriteTimeUtc(Dst + Path.GetFileName(Element)))
                {
                    Logg("Syncing from " + Element + " to " + Dst + Path.GetFileName(Element));
                    File.Copy(Element, Dst + Path.GetFileName(Element), true);
                }
            }
        } // end copyDirectorySync()

        /// <summary>
        /// Copies Src into Dst recursively. A file is copied, replacing any target, when the target
        /// is missing or overwrite is anything but "0"; for example, an empty overwrite value still
        /// replaces existing files.
        /// </summary>
        private void copyDirectory(string Src, string Dst, string overwrite)
        {
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst)) Directory.CreateDirectory(Dst);
            String[] Files = Directory.GetFileSystemEntries(Src);
            foreach (string Element in Files)
            {
                // Sub directories
                if (Directory.Exists(Element))
                    copyDirectory(Element, Dst + Path.GetFileName(Element), overwrite);
                // Files in directory
                else
                {
                    if (!(File.Exists(Dst + Path.GetFileName(Element))) || !(overwrite == "0"))
                        File.Copy(Element, Dst + Path.GetFileName(Element), true);
                }
            }
        } // end copyDirectory() 

        //old files
        private static bool IsDirOld(string[] dir, int antaldagar)
        {
            DateTime MyDateTimeNow;
            MyDateTimeNow = default(System.DateTime);
            MyDateTimeNow = System.DateTime.Now;
            TimeSpan myDaysDiff;
            bool okordie = false;

            for (int i = 0, loopTo = dir.Length; i < loopTo; i++)
            {
                if (okordie == false)
                {
                    var filedate = File.GetLastWriteTime(dir[i]);
                    myDaysDiff = MyDateTimeNow - filedate;
                    int days = myDaysDiff.Days;
                    if (antaldagar <= days)
                    {
                        okordie = true;
                    }
                }
            }
            return okordie;
        }

        /// <summary>
        /// Runs one pass over the configured input folders, in order. Each folder is listed, gated
        /// by WaitDays and an exclusive-open check, and then handed to FoundFile. A folder that
        /// cannot be read or processed is skipped for this pass, and HaltOnError=1 ends the process
        /// instead in the cases handled below.
        /// </summary>
        private void Scan(INI.IniFile ini)
        {
            int antalin;
            string dir;
            bool checkexist;

            for (antalin = 0; antalin < INI.CFG.AntalIn; antalin++)
            {
                // checkexist true marks the folder as unusable for this pass.
                checkexist = false;
                dir = "";
                try
                {
                    dir = ini.IniReadValue("indir" + (antalin + 1).ToString(), "Path");
                }
                catch
                {
                    // With HaltOnError=1, a failure logs, waits 10 seconds and ends the whole
                    // process with exit code -1.
                    if (INI.CFG.HaltOnError == 1)
                    {
                        Logg("Aborting.." + ini.IniReadValue("indir" + (antalin + 1).ToString(), "Path") + " can't be found..");
                        Thread.Sleep(10000);
                        INI.CFG.Forever = false;
                        System.Environment.Exit(-1);
                    }
                    checkexist = true;
                }


                Int32 fileCount = 0;
                string include = "";
                string isync = "";
                string[] fileInfo;
                try
                {
                    // Listing a missing folder throws, which only marks the folder as skipped
                    // here; the second listing below decides whether HaltOnError applies.
                    include = ini.IniReadValue("indir" + (antalin + 1).ToString(), "IncludeSubfolders");
                    isync = ini.IniReadValue("indir" + (antalin + 1).ToString(), "Sync");
                    // IncludeSubfolders=1 lists files in every nested folder as well; any other
                    // value lists only the top folder.
                    if (include == "1")
                    {
                        fileCount = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length;
                    }
                    else
                    {
                        fileCount = Directory.GetFiles(dir).Length;
                    }
                }
                catch
                {
                    checkexist = true;
                }
                // This placeholder is replaced by the listing below when it succeeds; if the
                // listing fails, checkexist stops it from being used.
                fileInfo = new string[fileCount + 1000];

                try
                {
                    if (include == "1")
                    {
                        fileInfo = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                    }
                    else
                    {
                        fileInfo = Directory.GetFiles(dir);
                    }
                }
                catch
                {
                    if (INI.CFG.HaltOnError == 1)
                    {
                        Logg("Aborting.." + ini.IniReadValue("indir" + (antalin + 1).ToString(), "Path") + " can't be found..");
                        Thread.Sleep(10000);
                        INI.CFG.Forever = false;
                        System.Environment.Exit(-1);
                    }
                    checkexist = true;
                }
                if (checkexist == false)
                {
                    // An empty folder leaves doit false unless WaitDays changes it, and IsDirOld
                    // returns false for an empty listing, so nothing more happens.
                    int antalfiler = fileInfo.Length;
                    bool doit = false;
                    if (antalfiler > 0)
                    {
                        doit = true;
                    }
                    int pek;
                    //check for waitdays setting
                    string waitdays = ini.IniReadValue("indir" + (antalin + 1).ToString(), "WaitDays");
                    if (waitdays == "")
                    {
                        //no waitdays, move file immediately
                        checkexist = false;
                    }
                    else
                    {
                        //return true if there is one file that is older then antaldagar
                        try
                        {
                            if (IsDirOld(fileInfo, Convert.ToInt32(waitdays)) == true)
                            {
                                doit = true;
                            }
                            else
                            {
                                doit = false;
                            }
                        }
                        catch
                        {
                            doit = false;
                        }
                    }
                    //check if files are being copied
                    if (antalfiler > 0 && checkexist == false)
                    {
                        if (doit == true)
                        {
                            //check if any files in dir are being copied
                            for (pek = 0; pek < antalfiler; pek++)
                            {
                                try
                                {
                                    // The using block releases the handle at once; the open is
                                    // only a test.
                                    using (var inputStream = File.Open(fileInfo[pek], FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                                    {
                                        inputStream.Close();
                                    }
                                }
                                catch (System.Exception)
                                {
                                    doit = false;
                                    if (INI.CFG.LoggLvl >= 1)
                                    {
                                        Logg(fileInfo[pek] + " still being copied..");
                                    }
                                }
                            }
                        }
                    }
                    if (doit == true)
                    {
                        // The folder is listed again here, so files that arrived after the checks
                        // above are included in this pass.
                        string[] subfileInfo = null;
                        try
                        {
                            if (include == "1")
                            {
                                subfileInfo = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                            }
                            else
                            {
                                subfileInfo = Directory.GetFiles(dir);
                            }
                            // A Sync folder is only processed when NeedToSync finds an output
                            // folder whose contents differ from it.
                            if (isync == "1")
                            {
                                if (NeedToSync((antalin + 1).ToString(), ini) == true)
                                    FoundFile(ini, subfileInfo.Length, dir, subfileInfo, antalin + 1, include, isync);
                            }
                            else
                            {
                                FoundFile(ini, subfileInfo.Length, dir, subfileInfo, antalin + 1, include, isync);
                            }
                        }
                        catch
                        {
                            if (INI.CFG.LoggLvl == 2)
                            {
                                if (include != "1")
                                {
                                    Logg("Discovered a problem while moving..");
                                }
                            }
                            if (INI.CFG.HaltOnError == 1)
                            {
                                if (include != "1")
                                {
                                    Logg("Discovered a problem while moving, aborting..");
                                    Thread.Sleep(10000);
                                    INI.CFG.Forever = false;
                                    System.Environment.Exit(-1);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any output folder that names this input folder differs from it by the
        /// file comparison in isDirectoriesEqual; indir is the 1-based folder number as text. With
        /// no such output folder it returns false.
        /// </summary>
        private bool NeedToSync(string indir, INI.IniFile ini)
        {
            bool Issync = false;
            // Holds up to 100 matching output folder paths; a 101st match throws
            // IndexOutOfRangeException, which reaches Scan's catch.
            string[] myFolders = new string[100];
            int myFoldersDet = 0;
            // Hämtar in alla kommande mappar
            for (int outdirs = 0; outdirs < INI.CFG.AntalUt; outdirs++)
            {
                string incommingdir = ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "NrOfIncomming");
                if (incommingdir == "")
                {
                    incommingdir = "0";
                }
                for (int c = 0; c < Convert.ToInt32(incommingdir); c++)
                {
                    // Here the IncommingDirN value is compared with the folder number as text.
                    if (ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "IncommingDir" + (c + 1).ToString()) == indir)
                    {
                        myFolders[myFoldersDet] = ini.IniReadValue("outdir" + (outdirs + 1).ToString(), "Path");
                        myFoldersDet++;
                    }
                }
            }
            // Kontrollerar om Mappen i IndIr finns i udir
            for (int z = 0; z < myFoldersDet; z++)
            {
                if(!(isDirectoriesEqual(myFolders[z],ini.IniReadValue("indir" + indir, "Path"))))
                    Issync = true;
            }
            return Issync;
        }

        /// <summary>
        /// Lists all files below both folders and compares the two lists pair by pair in
        /// enumeration order, by file name and size only. Folders, relative paths, timestamps and
        /// contents are ignored, so a file edited without a size change counts as equal. A missing
        /// folder makes GetFiles throw, and the exception passes through NeedToSync to Scan.
        /// </summary>
        private bool isDirectoriesEqual(string pathA, string pathB)
        {
            DirectoryInfo dirA = new DirectoryInfo(pathA);
            DirectoryInfo dirB = new DirectoryInfo(pathB);
            IEnumerable<FileInfo> rawListFileA = dirA.GetFiles("*.*", SearchOption.AllDirectories);
            IEnumerable<FileInfo> rawListFileB = dirB.GetFiles("*.*", SearchOption.AllDirectories);
            FileCompare CompareFile = new FileCompare();
            bool result = rawListFileA.SequenceEqual(rawListFileB, CompareFile);
            if (result)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Treats two files as equal when their names, without folders, and their sizes in bytes
        /// match.
        /// </summary>
        private class FileCompare : IEqualityComparer<FileInfo>
        {
            public FileCompare() { }

            public bool Equals(FileInfo f1, FileInfo f2)
                {
                return (f1.Name == f2.Name && f1.Length == f2.Length);
                }

            public int GetHashCode(FileInfo fi)
                {
                // The hash is built from the same name and size that Equals compares, so equal
                // files always hash alike.
                string s = String.Format("{0}{1}", fi.Name, fi.Length);
                return s.GetHashCode();
                }
        }


        /// <summary>
        /// Appends one line, the current time as HH:mm:ss followed by the text, to a file named LOG
        /// plus the current year, month and day under the logg folder beside the executable, in
        /// code page 1252. Nothing is written when LoggLvl is 0. Every exception is swallowed, so a
        /// missing logg folder or a locked file loses the message silently.
        /// </summary>
        public static void Logg(string loggtext)
        {
            try
            {
                if (INI.CFG.LoggLvl != 0)
                {
                    DateTime MyDateTimeNow;
                    MyDateTimeNow = default(System.DateTime);
                    MyDateTimeNow = System.DateTime.Now;
                    DateTime ToDay0;
                    ToDay0 = DateTime.Now;
                    string mytime = ToDay0.ToString("HH:mm:ss");
                    String filedate0;
                    filedate0 = MyDateTimeNow.ToString("yyyyMMdd");
                    // The file is opened in append mode and closed again for every line.
                    System.IO.StreamWriter w = new System.IO.StreamWriter(Application.StartupPath + "\\logg\\LOG" + filedate0 + ".log", true, System.Text.Encoding.GetEncoding(1252));
                    w.WriteLine(mytime + ": " + loggtext);
                    w.Close();
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Worker thread body: sets up the log folder and settings, then runs scan passes until
        /// Forever turns false. Only ThreadAbortException, raised through Stop, is caught at this
        /// level.
        /// </summary>
        public void Execute()
        {
            try
            {
                // The folder is created first, because Logg discards its messages while the folder
                // is missing.
                if (!Directory.Exists(Application.StartupPath + "\\logg"))
                {
                    Directory.CreateDirectory(Application.StartupPath + "\\logg");
                    Logg("Folder logg created!");
                }
                if (INI.CFG.Service == "1")
                {
                    Logg("evlalix started in service mode");
                }
                else
                {
                    Logg("evlalix running as application");
                }
                string quser = WindowsIdentity.GetCurrent().Name;
                Logg("Logged in as " + quser);
                DateTime MyDateTimeStart;
                MyDateTimeStart = default(System.DateTime);
                MyDateTimeStart = System.DateTime.Now;
                // StartTime is what Pause measures the uptime from.
                INI.CFG.StartTime = MyDateTimeStart;
                INI.CFG.Forever = true;
                INI.IniFile ini = null;
                try
                {
                    // If the settings file cannot be opened, the process ends here with exit code
                    // -1.
                    ini = (new INI.IniFile(Application.StartupPath + "\\evlalix.ini"));
                }
                catch
                {
                    Logg("evlalix.ini couldnt be found, press Enter to quit");
                    INI.CFG.Forever = false;
                    System.Environment.Exit(-1);
                }

                // ReadGeneral runs once before the loop and again at the start of each pass. The
                // loop ends once Forever is cleared, as FoundFile does on a bad NrOfExtensions.
                INI.ReadGeneral(ini);
                while (INI.CFG.Forever == true)
                {
                    INI.ReadGeneral(ini);
                    Scan(ini);
                    // The loop only sets this flag while it sleeps between passes, and while Pause
                    // holds it there. Stop waits for it, so the thread is aborted between scans and
                    // never in the middle of a copy or delete.
                    oktoquit = true;
                    // ScanIntervall is the pause between passes, in milliseconds.
                    Thread.Sleep(INI.CFG.ScanIntervall);
                    while (paused == true)
                    {
                        Thread.Sleep(600);
                    }
                    oktoquit = false;
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

      /// <summary>
      /// Starts Execute on a new thread and returns at once.
      /// </summary>
      public void Start()
        {

            _thread = new Thread(Execute);

            _thread.Start();

        }

      /// <summary>
      /// Logs the count of processed files and the uptime, then holds the worker between scans
      /// once its current scan is done.
      /// </summary>
      public void Pause()
      {
          DateTime MyDateTimeNow2;
          MyDateTimeNow2 = default(System.DateTime);
          MyDateTimeNow2 = System.DateTime.Now;
          TimeSpan myTimeDiff;
          myTimeDiff = MyDateTimeNow2 - INI.CFG.StartTime;
          Logg("Service paused..");
          Logg("\nFiles processed: " + INI.CFG.Counter);
          // Uptime shows whole days and the leftover hours, each padded to two digits: 1 day, 5
          // hours and 30 minutes logs as 01 days. 05 hours.
          Logg("Uptime: " + myTimeDiff.Days.ToString().PadLeft(2, '0') + " days. " + myTimeDiff.Hours.ToString().PadLeft(2, '0') + " hours.");
          // The worker finishes its current pass and interval sleep before it notices the flag.
          paused = true;
      }

      /// <summary>
      /// Clears the pause; the waiting worker notices within about 600 ms and starts the next pass.
      /// </summary>
      public void Continue()
      {

          Logg("Service continues..");
          paused = false;

      }

      /// <summary>
      /// Blocks the caller, polling every 600 ms, until the worker is between passes, then aborts
      /// and joins it. While the worker is paused the flag is already true, so Stop proceeds at
      /// once. An abort during the interval sleep ends the sleep and is caught in Execute.
      /// </summary>
      public void Stop()
      {
          Logg("Service stopping..");
          while (oktoquit == false)
          {
              Thread.Sleep(600);
          }
          if (oktoquit == true)
          {
              Logg("Service stopped.");
              if (_thread != null)
              {
                  _thread.Abort();
                  _thread.Join();
              }
          }
      }

    }
}

/*
 * Static helpers for file and folder checks used elsewhere in the program. IsFileOld and IsDirOld
 * measure a last write time against a threshold given as days, hours and minutes. NeedToSync finds
 * the output folders tied to an incoming folder, reads their paths through the ini object, and
 * passes each pair to isDirectoriesEqual. isDirectoriesEqual lists both trees and matches them
 * file by file with FileCompare, using name, size and last write time. The other methods stand
 * alone: an emptiness test, a lock probe, a numeric parse, a free file name and an array resize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Net.Sockets;

namespace evlalix
{
    public static class CommonClass
    {


        /// <summary>
        /// True only if the folder exists and holds no files, in it or in its subfolders.
        /// </summary>
        public static bool IsDirectoryEmpty(string path)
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
            {
                return false;
            }
        }

        /// <summary>
        /// Elapsed time is split into Days plus the leftover Hours (0–23) and Minutes (0–59), so
        /// each unit is compared in turn. Example with threshold 2 days 5 hours: 2d 7h is old, 2d
        /// 3h is not. With 0 days and 3 hours 15 minutes: 4h 0m and 3h 20m are old, 3h 10m is not,
        /// and any whole day is old. With all three at zero, every file is old. A negative day
        /// count, or zero days with a negative hour count, matches no branch and gives false.
        /// </summary>
        public static bool IsFileOld(string filename, int antaldagar, int antaltimmar, int antalminuter)
        {
            DateTime nu = default(DateTime);

            // Now is read once, so every component comes from the same instant.
            nu = DateTime.Now;
            TimeSpan elapsed;

            Boolean flag = false;

            DateTime modified = File.GetLastWriteTime(filename);

            elapsed = nu - modified;

            int days = elapsed.Days;
            int hours = elapsed.Hours;
            int minutes = elapsed.Minutes;

            // With a positive day count, a file younger than that many days never reaches the
            // later branches and stays not old.
            if (antaldagar <= days && antaldagar > 0)
            {
                flag = true;
                // Only an exact day match needs the hours and minutes. More whole days than the
                // threshold leaves the flag true.
                if (antaldagar == days)
                {
                    if (antaltimmar >= hours || antaltimmar == 0)
                    {
                        flag = false;
                        // A zero hour count with an exact day match counts as old whatever the
                        // minutes are.
                        if (antaltimmar == 0 && antaldagar == days)
                        {
                            flag = true;
                        }
                        if (antaltimmar == hours)
                        {
                            if (antalminuter <= minutes || antalminuter == 0)
                            {
                                flag = true;
                            }
                        }
                    }
                }
            }

            else if (antaldagar == 0 && antaltimmar == 0)
            {
                if (antalminuter <= minutes || antalminuter == 0)
                {
                    flag = true;
                }
                if (hours > 0)
                {
                    flag = true;
                }
                if (days > 0)
                {
                    flag = true;
                }
            }


            else if (antaltimmar > 0 && antaldagar == 0)
            {
                if (antaltimmar < hours)
                {
                    flag = true;
                }

                if (antaltimmar == hours)
                {
                    if (antalminuter <= minutes || antalminuter == 0)
                    {
                        flag = true;
                    }
                }

                if (days > 0)
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// Applies the same day, hour and minute test as IsFileOld to each path in the array. The
        /// result is true as soon as one path counts as old. An empty array gives false.
        /// </summary>
        public static bool IsDirOld(string[] dir, int antaldagar, int antaltimmar, int antalminuter)
        {
            DateTime nu = default(DateTime);

            nu = DateTime.Now;
            TimeSpan elapsed;

            Boolean flag = false;


            for (int i = 0, loopTo = dir.Length - 1; i <= loopTo; i++)
            {
                // Once one path has matched, the remaining paths are not read.
                if (!flag)
                {
                    DateTime modified = File.GetLastWriteTime(dir[i]);

                    elapsed = nu - modified;

                    int days = elapsed.Days;
                    int hours = elapsed.Hours;
                    int minutes = elapsed.Minutes;

                    if (antaldagar <= days && antaldagar > 0)
                    {
                        flag = true;
                        if (antaldagar == days)
                        {
                            if (antaltimmar >= hours || antaltimmar == 0)
                            {
                                flag = false;
                                if (antaltimmar == 0 && antaldagar == days)
                                {
                                    flag = true;
                                }
                                if (antaltimmar == hours)
                                {
                                    if (antalminuter <= minutes || antalminuter == 0)
                                    {
                                        flag = true;
                                    }
                                }
                            }
                        }
                    }

                    else if (antaldagar == 0 && antaltimmar == 0)
                    {
                        if (antalminuter <= minutes || antalminuter == 0)
                        {
                            flag = true;
                        }
                        if (hours > 0)
                        {
                            flag = true;
                        }
                        if (days > 0)
                        {
                            flag = true;
                        }
                    }


                    else if (antaltimmar > 0 && antaldagar == 0)
                    {
                        if (antaltimmar < hours)
                        {
                            flag = true;
                        }

                        if (antaltimmar == hours)
                        {
                            if (antalminuter <= minutes || antalminuter == 0)
                            {
                                flag = true;
                            }
                        }

                        if (days > 0)
                        {
                            flag = true;
                        }
                    }
                }
            }
            return flag;
        }
        /// <summary>
        /// Parses with double.TryParse under the current culture and its default number styles.
        /// Whether "1,5" counts as a number therefore depends on the machine's locale, and null
        /// gives false.
        /// </summary>
        public static bool IsNumber(string Str)
        {
            bool value = false;
            double result;

            bool result1 = double.TryParse(Str, out result);

            if (result1)
            {
                value = true;
            }
            else
            {
                value = false;
            }
            return value;
        }

        /// <summary>
        /// Returns the full path of the desired name if no file has it. Otherwise it tries
        /// "name(0).ext", "name(1).ext" and so on. Example: if report.txt and report(0).txt both
        /// exist, the result is report(1).txt.
        /// </summary>
        public static string GetNextFilename(string desiredFilename)
        {
            FileInfo file = new FileInfo(desiredFilename);
            int num = 0;
            // The stem is taken from the original name, so suffixes do not pile up as
            // report(0)(1).txt.
            string nameWithoutExt = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length);
            string ext = file.Extension;
            while (file.Exists)
            {
                file = new FileInfo(String.Format("{0}({1}){2}", nameWithoutExt, num++, ext));
            }
            return file.FullName;
        }

        /// <summary>
        /// Builds a new one-dimensional array with the old element type and copies the first
        /// min(old, new) elements. Example: shrinking 5 elements to 3 keeps the first three, and
        /// growing 3 to 5 leaves the last two at their default value.
        /// </summary>
        public static Array ResizeArray(Array oldArray, int newSize)
        {
            int oldSize = oldArray.Length;
            Type elementType = oldArray.GetType().GetElementType();
            Array newArray = Array.CreateInstance(elementType, newSize);
            int preserveLength = Math.Min(oldSize, newSize);
            if (preserveLength > 0)
                Array.Copy(oldArray, newArray, preserveLength);
            return newArray;
        }

        /// <summary>
        /// Treats two files as the same when their length and last write time match, without
        /// reading content. FileInfo.Length throws FileNotFoundException if either file does not
        /// exist.
        /// </summary>
        public static bool FileComp(string file1, string file2)
        {
            FileInfo fileinfo1 = new FileInfo(file1);
            FileInfo fileinfo2 = new FileInfo(file2);
            return fileinfo1.Length == fileinfo2.Length && fileinfo1.LastWriteTime == fileinfo2.LastWriteTime;
        }

        /// <summary>
        /// A read-only file is reported as locked without being opened. Any other file counts as
        /// free only if an exclusive read-write open succeeds. Every exception, such as a missing
        /// file or denied access, is reported as locked.
        /// </summary>
        public static bool isFileLocked(string file)
        {
            bool locked = false;
            try
            {
                bool check = true;

                FileAttributes attr = File.GetAttributes(file);
                if ((attr & FileAttributes.ReadOnly) > 0)
                {
                    check = false;
                    locked = true;
                }

                if (check)
                {
                    using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        fs.Close();
                    }
                    locked = false;
                }
            }
            catch (Exception)
            {
                locked = true;
            }
            return locked;
        }


        /// <summary>
        /// Scans sections outdir1 through outdirN, where N is INI.CFG.AntalUt. An outdir counts
        /// when one of its IncommingDir values equals indir. Each matching outdir Path is then
        /// compared with the Path of section "indir" + indir, for example "indir2" when indir is
        /// "2". The result is true if any pair differs, and false when no outdir matches.
        /// </summary>
        public static bool NeedToSync(string indir, INI.IniFile ini)
        {
            bool flag = false;
            // Holds at most 100 matching paths. A 101st match throws IndexOutOfRangeException.
            string[] dir = new string[100];
            Int32 antalutdir;
            string antaluteindir;
            Int32 antaluteindirint;
            int counter;

            counter = 0;
            for (antalutdir = 0; antalutdir < INI.CFG.AntalUt; antalutdir++)
            {
                antaluteindir = ini.IniReadValue("outdir" + (antalutdir + 1).ToString(), "NrOfIncomming");
                // A missing count reads as zero incoming folders. A value that is not an integer
                // makes Convert.ToInt32 throw FormatException.
                if (antaluteindir == "")
                    antaluteindir = "0";

                for (antaluteindirint = 0; antaluteindirint < Convert.ToInt32(antaluteindir); antaluteindirint++)
                {
                    if (ini.IniReadValue("outdir" + (antalutdir + 1).ToString(), "IncommingDir" + (antaluteindirint + 1).ToString()) == indir)
                    {
                        dir[counter] = ini.IniReadValue("outdir" + (antalutdir + 1).ToString(), "Path");
                        counter++;
                    }
                }
            }

            // Every collected pair is compared without stopping at the first difference, so each
            // outdir tree is listed in full.
            for (int x = 0; x < counter; x++)
            {
                if (!isDirectoriesEqual(dir[x], ini.IniReadValue("indir" + indir, "Path")))
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// Either folder not existing makes GetFiles throw DirectoryNotFoundException instead of
        /// returning false.
        /// </summary>
        public static bool isDirectoriesEqual(string pathA, string pathB)
        {
            // Return false if a file is missing or is not identical

            DirectoryInfo dirA = new DirectoryInfo(pathA);
            DirectoryInfo dirB = new DirectoryInfo(pathB);

            IEnumerable<FileInfo> filesA = dirA.GetFiles("*.*", SearchOption.AllDirectories);
            IEnumerable<FileInfo> filesB = dirB.GetFiles("*.*", SearchOption.AllDirectories);

            FileCompare myFileCompare = new FileCompare();

            // SequenceEqual compares the two lists position by position with FileCompare.Equals. A
            // different file count, or the same files listed in a different order, gives false.
            bool result = filesA.SequenceEqual(filesB, myFileCompare);

            if (result)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the bare file name is compared, not the folder it sits in. Two same-named files in
        /// different subfolders can therefore match if their size and time agree.
        /// </summary>
        class FileCompare : System.Collections.Generic.IEqualityComparer<System.IO.FileInfo>
        {
            public FileCompare() { }

            public bool Equals(FileInfo f1, FileInfo f2)
            {
                return (f1.Name == f2.Name && f1.Length == f2.Length && f1.LastWriteTime == f2.LastWriteTime);
            }

            // Return a hash that reflects the comparison criteria. According to the 
            // rules for IEqualityComparer<T>, if Equals is true, then the hash codes must 
            // also be equal. Because equality as defined here is a simple value equality, not 
            // reference identity, it is possible that two or more objects will produce the same 
            // hash code.
            public int GetHashCode(FileInfo fi)
            {
                // The last write time is left out of the hash. This stays consistent with Equals,
                // because files that Equals accepts always share name and length.
                string analysisstring = String.Format("{0}{1}", fi.Name, fi.Length);
                return analysisstring.GetHashCode();
            }
        }
    }
}

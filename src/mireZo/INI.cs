/*
 * Keeps the program's general settings in shared static state and moves them to and from the
 * [general] section of an INI file. IniFile wraps the Win32 profile functions for one file path.
 * WriteGeneral copies CFG values into the file as text. ReadGeneral parses them back into CFG,
 * then sets CFG.Service from CFG.StartedInConsole, so StartedInConsole must be assigned before
 * ReadGeneral runs. A read or parse failure in ReadGeneral ends the process.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace mireZo
{
    public class INI
    {

        /// <summary>
        /// Binds one file path to the kernel32 profile calls; no handle is kept, so each call opens
        /// the file by the current path.
        /// </summary>
        public class IniFile
        {
            /// <summary>
            /// Public and writable, so reassigning it redirects every later read and write to
            /// another file.
            /// </summary>
            public string path;

            /// <summary>
            /// With no CharSet given, strings marshal as ANSI and the ANSI entry point of each
            /// function is bound.
            /// </summary>
            [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
            static extern long WritePrivateProfileString(string section, string key,
                string val, string filePath);
            /// <summary>
            /// retVal is filled in place, and size is its capacity in characters, including the
            /// terminating null.
            /// </summary>
            [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
            static extern int GetPrivateProfileString(string section, string key,
                string def, System.Text.StringBuilder retVal,
                int size, string filePath);

            public IniFile(string INIPath)
            {
                path = INIPath;
            }

            public void IniWriteValue(string Section, string Key, string Value)
            {
                // Creates the section and key when absent and overwrites an existing value.
                WritePrivateProfileString(Section, Key, Value, this.path);
            }


            public void RemoveValue(string pSection, string pKey)
            {
                // A null value makes Windows delete the key rather than write an empty value.
                WritePrivateProfileString(pSection, pKey, null, this.path);
            }

            public void RemoveSection(string pSection)
            {
                // A null key deletes the whole section with all its keys.
                WritePrivateProfileString(pSection, null, null, this.path);
            }

            /// <summary>
            /// Returns "" (the default passed below) when the section, the key or the file is
            /// missing, so callers can't tell a missing key from an empty value.
            /// </summary>
            public string IniReadValue(string Section, string Key)
            {
                // The buffer holds 255 characters and one is the terminator, so longer values come
                // back cut to 254 characters.
                System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
                GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
                return temp.ToString();

            }

        }


        /// <summary>
        /// Integers are written as plain decimal text, such as 1000 becoming "1000", which
        /// ReadGeneral's Convert.ToInt32 parses back.
        /// </summary>
        public static void WriteGeneral(IniFile ini)
        {
            ini.IniWriteValue("general", "name", INI.CFG.ConfigName);
            ini.IniWriteValue("general", "ScanIntervall", INI.CFG.ScanIntervall.ToString());
            ini.IniWriteValue("general", "NrOfInDirs", INI.CFG.AntalIn.ToString());
            ini.IniWriteValue("general", "NrOfOutDirs", INI.CFG.AntalUt.ToString());
            ini.IniWriteValue("general", "logglevel", INI.CFG.LoggLvl.ToString());
            ini.IniWriteValue("general", "HaltOnError", INI.CFG.HaltOnError.ToString());
            ini.IniWriteValue("general", "ServiceName", INI.CFG.ServiceName);
            ini.IniWriteValue("general", "ServiceDescription", INI.CFG.ServiceDescription);
        }


        /// <summary>
        /// Fills CFG from [general] in order; the first failing conversion skips every later
        /// assignment and ends the process.
        /// </summary>
        public static void ReadGeneral(IniFile ini)
        {
            try
            {
                // A missing key yields "", and Convert.ToInt32("") throws FormatException, as does
                // text like "1,5", so any absent or non-numeric integer key reaches the catch.
                INI.CFG.ScanIntervall = Convert.ToInt32(ini.IniReadValue("general", "ScanIntervall"));
                INI.CFG.AntalIn = Convert.ToInt32(ini.IniReadValue("general", "NrOfInDirs"));
                INI.CFG.AntalUt = Convert.ToInt32(ini.IniReadValue("general", "NrOfOutDirs"));
                // The profile API matches key names without regard to case, so "LoggLevel" finds
                // the entry written as "logglevel".
                INI.CFG.LoggLvl = Convert.ToInt32(ini.IniReadValue("general", "LoggLevel"));
                INI.CFG.HaltOnError = Convert.ToInt32(ini.IniReadValue("general", "HaltOnError"));
                // String settings are taken as read, with no check, so missing keys leave them as
                // "".
                INI.CFG.ServiceName = ini.IniReadValue("general", "ServiceName");
                INI.CFG.ServiceDescription = ini.IniReadValue("general", "ServiceDescription");
                INI.CFG.ConfigName = ini.IniReadValue("general", "name");

                // Only the exact string "1" gives Service "0"; any other value, including the
                // default "", gives "1".
                if (INI.CFG.StartedInConsole == "1")
                {
                    INI.CFG.Service = "0";
                }
                else
                {
                    INI.CFG.Service = "1";
                }
            }
            catch
            {
                // Clears Forever, then exits with code -1 without recording which key failed; the
                // bare catch also handles exceptions other than FormatException.
                INI.CFG.Forever = false;
                Environment.Exit(-1);
            }
        }



        /// <summary>
        /// Process-wide static settings shared by every caller; there is no locking, so concurrent
        /// writers can interleave.
        /// </summary>
        public static class CFG
        {
            static String _configname = "";
           
            static String _config = "";
            /// <summary>
            /// Defaults used until ReadGeneral or a setter overwrites them: 1000 for ScanIntervall
            /// and 2 for LoggLvl.
            /// </summary>
            static int _scanintervall = 1000;
            static int _antalin = 0;
            static int _antalut = 0;
            static bool _forever = true;
            static int _logglevel = 2;
            static int _haltonerror = 0;
            static int _counter = 0;
            static String _servicename = "";
            static String _desc = "";
            static String _smode = "";
            static String _slashconsole = "";
            static String _subfolder = "0";
            /// <summary>
            /// Set by DateTime.Now when the CFG type is initialized, not when ReadGeneral runs.
            /// </summary>
            static DateTime _starttime = DateTime.Now;


            public static String IncludeSubFolders
            {
                get { return _subfolder; }
                set { _subfolder = value; }
            }
            public static DateTime StartTime
            {
                get { return _starttime; }
                set { _starttime = value; }
            }


            /// <summary>
            /// Kept as a string; ReadGeneral only compares it to "1".
            /// </summary>
            public static String StartedInConsole
            {
                get { return _slashconsole; }
                set { _slashconsole = value; }
            }

            /// <summary>
            /// "1" when running as a service, "0" when running as a console app
            /// </summary>
            public static String Service
            {
                get { return _smode; }
                set { _smode = value; }
            }

            public static String ServiceDescription
            {
                get { return _desc; }
                set { _desc = value; }
            }

            public static String ServiceName
            {
                get { return _servicename; }
                set { _servicename = value; }
            }


            /// <summary>
            /// Neither ReadGeneral nor WriteGeneral touches Counter, IncludeSubFolders, StartTime
            /// or ConfigFile.
            /// </summary>
            public static int Counter
            {
                get { return _counter; }
                set { _counter = value; }
            }


            public static int HaltOnError
            {
                get { return _haltonerror; }
                set { _haltonerror = value; }
            }

            public static int LoggLvl
            {
                get { return _logglevel; }
                set { _logglevel = value; }
            }

            /// <summary>
            /// Starts true; ReadGeneral sets it false just before exiting on a failure.
            /// </summary>
            public static bool Forever
            {
                get { return _forever; }
                set { _forever = value; }
            }

            public static String ConfigName
            {
                get { return _configname; }
                set { _configname = value; }
            }
            public static String ConfigFile
            {
                get { return _config; }
                set { _config = value; }
            }

            public static int ScanIntervall
            {
                get { return _scanintervall; }
                set { _scanintervall = value; }
            }

            /// <summary>
            /// Antal In directoryn (Read)
            /// </summary>
            public static int AntalIn
            {
                get { return _antalin; }
                set { _antalin = value; }
            }


            /// <summary>
            /// Antal Ut directoryn (Write)
            /// </summary>
            public static int AntalUt
            {
                get { return _antalut; }
                set { _antalut = value; }
            }


        }



    }
}

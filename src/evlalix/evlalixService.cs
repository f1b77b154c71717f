/*
 * Runs the evlalix application as a Windows service, installs it, and loads its general settings
 * from an ini file next to the assembly. The service constructor and the installer constructor
 * both call INI.ReadGeneral first. They need it first because the service name they run or
 * register under comes from INI.CFG, which stays empty until then. Service lifecycle callbacks
 * forward to one evlalix instance held in a field. INI.IniFile wraps the Win32 private-profile
 * functions, and the static CFG class holds the settings and counters shared across the whole
 * process.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using System.IO;
using System.Runtime.InteropServices;
namespace evlalix
{
#region Application Sub System
#region The MAIN service
    /// <summary>
    /// Service host whose start, stop, pause, continue and shutdown callbacks forward to the held
    /// evlalix instance; shutdown is handled the same way as a stop.
    /// </summary>
    public class evlalixService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Created together with the service object, so OnStart normally uses this instance; the
        /// other callbacks do nothing while it is null.
        /// </summary>
        private evlalix _app = new evlalix();
        public evlalixService()
        {
            // Runs before the flags below and reads the ini file, so ServiceName is already taken
            // from CFG when the service controller uses it.
            InitializeComponent();
            // Enables OnPause and OnContinue; without this flag the service control manager does
            // not send pause or continue requests.
            CanPauseAndContinue=true;
            // Lets OnShutdown run when the system shuts down, stopping the application the same
            // way OnStop does.
            CanShutdown = true; 
        }
        protected override void OnStart(string[] args)
        {
            // Recreates the application if the field is null, then starts it; nothing in this
            // class sets the field to null.
            if (_app == null)
            {
                _app = new evlalix();
            } // if
            _app.Start();
        }
        // --------------------------------------------------------
        protected override void OnStop()
        {
            if (_app != null)
            {
                _app.Stop();
            } // if
        }
        // --------------------------------------------------------
        protected override void OnPause()
        {
            if (_app != null)
            {
                _app.Pause();
            } // if
        }
        // --------------------------------------------------------
        protected override void OnContinue()
        {
            if (_app != null)
            {
                _app.Continue();
            } // if
        }
        // --------------------------------------------------------
        protected override void OnShutdown()
        {
            if (_app != null)
            {
                _app.Stop();
            } // if
        }
        // --------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            // Releases the container only on an explicit Dispose, not when called from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            } // if
            base.Dispose(disposing);
        }
        // --------------------------------------------------------
        private void InitializeComponent()
        {
            
            components = new System.ComponentModel.Container();
            INI.ReadGeneral(new INI.IniFile(Path.GetDirectoryName(typeof(INI).Assembly.Location) + "\\evlalix.ini"));
            this.ServiceName = INI.CFG.ServiceName;
        }

        /// <summary>
        /// Container created in InitializeComponent and released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
    }
#endregion
#region Installer
    /// <summary>
    /// Marks this installer to be run by installutil when it processes the assembly.
    /// </summary>
    [System.ComponentModel.RunInstallerAttribute(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            // Reads the ini before building the child installers, because GetServiceInstaller
            // takes the service name and description from CFG.
            InitializeComponent();
            Installers.Add(GetServiceInstaller());
            Installers.Add(GetServiceProcessInstaller());
        }
        // --------------------------------------------------------
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            var cp= Context.Parameters;
            // The service installer encloses assemblypath in quotes when it writes the service
            // command line, so the appended quote closes the path early and leaves /s as a
            // separate argument; for example app.exe is registered as "app.exe" /s.
            cp["assemblypath"] = cp["assemblypath"] + "\" /s";
            base.OnBeforeInstall(savedState);
        }
        // --------------------------------------------------------

        private ServiceInstaller GetServiceInstaller()
        {
            // Automatic start type makes the service start at boot; if the ini has no ServiceName
            // entry, the name given here is empty.
            return new ServiceInstaller
            {
                ServiceName = INI.CFG.ServiceName,
                Description = INI.CFG.ServiceDescription,
                StartType = ServiceStartMode.Automatic
            };
        }
        // --------------------------------------------------------

        private ServiceProcessInstaller GetServiceProcessInstaller()
        {
            // Runs the service under the LocalSystem account, so no user name or password is asked
            // for at install time.
            return new ServiceProcessInstaller
            {
                 Account = ServiceAccount.LocalSystem
            };
        }
        // --------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            } // if
            base.Dispose(disposing);
        }
        // --------------------------------------------------------
        private void InitializeComponent()
        {
            // installutil's StartupPath is its own folder, so the ini is found beside this assembly.
            INI.ReadGeneral(new INI.IniFile(Path.GetDirectoryName(typeof(INI).Assembly.Location) + "\\evlalix.ini"));
        }
        // --------------------------------------------------------
        private System.ComponentModel.IContainer components;
    
    }
#endregion
#region INI File Class
    /// <summary>
    /// Groups the ini reader and writer, the routines that move the general section between the
    /// file and CFG, and CFG itself.
    /// </summary>
    public class INI
    {
        /// <summary>
        /// Thin wrapper around one ini file path; every read or write is a separate call to the
        /// Win32 profile functions.
        /// </summary>
        public class IniFile
        { public string path;
            // --------------------------------------------------------
            [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
 
        private static extern long WritePrivateProfileString(string section,string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]

        private static extern int GetPrivateProfileString(string section,string key, string def, System.Text.StringBuilder retVal,int size, string filePath);
        // --------------------------------------------------------


        public IniFile(string INIPath)
        {
            // The path is stored as given; the Win32 profile functions look in the Windows
            // directory when the name has no folder part.
            path = INIPath;
        } // func
            // --------------------------------------------------------
        public void IniWriteValue(string Section, string Key, string Value)
        {            WritePrivateProfileString(Section, Key, Value, this.path);        }
        // --------------------------------------------------------
        public  void RemoveValue(string pSection, string pKey)        {            WritePrivateProfileString(pSection, pKey, null, path);        }
        // --------------------------------------------------------
        public  void RemoveSection(string pSection)        {            WritePrivateProfileString(pSection, null, null, path);        }
        // --------------------------------------------------------
        public string IniReadValue(string Section, string Key)
        {
            // Reads at most 254 characters plus the terminator into a 255-character buffer; a
            // longer value comes back cut short, and a missing section or key gives the empty
            // default.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path); 

            return temp.ToString();
        }
        // --------------------------------------------------------
        } // class
         /// <summary>
         /// Writes the current CFG values back to the general section under the key names
         /// ReadGeneral reads; profile key matching ignores case, so logglevel here and LoggLevel
         /// there address the same entry.
         /// </summary>
         public static void WriteGeneral(IniFile ini)
        {
            ini.IniWriteValue("general", "name", CFG.ConfigName);
            ini.IniWriteValue("general", "ScanIntervall", CFG.ScanIntervall.ToString());
            ini.IniWriteValue("general", "NrOfInDirs", CFG.AntalIn.ToString());
            ini.IniWriteValue("general", "NrOfOutDirs", CFG.AntalUt.ToString());
            ini.IniWriteValue("general", "logglevel", CFG.LoggLvl.ToString());
            ini.IniWriteValue("general", "HaltOnError", CFG.HaltOnError.ToString());
            ini.IniWriteValue("general", "ServiceName", CFG.ServiceName);
            ini.IniWriteValue("general", "ServiceDescription", CFG.ServiceDescription);
            ini.IniWriteValue("general", "AlwaysOnTop", CFG.OnTop.ToString());
            // TimeInGUI is already a string, so it is written unchanged.
            ini.IniWriteValue("general", "ShowTimeInGUI", CFG.TimeInGUI );
        }
        // -------------------------------------------------------- GENERAL
        public static void ReadGeneral(IniFile ini)
        {
            // A missing or non-numeric value for any of the first five integer keys makes
            // Convert.ToInt32 throw, and the process exits with code -1. For example, an ini
            // without ScanIntervall gives "", which throws FormatException. In that case the
            // string settings read after those keys are never assigned.
            try
            {
                CFG.ScanIntervall = Convert.ToInt32(ini.IniReadValue("general", "ScanIntervall"));
                CFG.AntalIn = Convert.ToInt32(ini.IniReadValue("general", "NrOfInDirs"));
                CFG.AntalUt = Convert.ToInt32(ini.IniReadValue("general", "NrOfOutDirs"));
                CFG.LoggLvl = Convert.ToInt32(ini.IniReadValue("general", "LoggLevel"));
                CFG.HaltOnError = Convert.ToInt32(ini.IniReadValue("general", "HaltOnError"));
                CFG.ServiceName = ini.IniReadValue("general", "ServiceName");
                CFG.ServiceDescription = ini.IniReadValue("general", "ServiceDescription");
                CFG.ConfigName = ini.IniReadValue("general", "name");
                CFG.TimeInGUI = ini.IniReadValue("general", "ShowTimeInGUI");
                try
                {
                    // AlwaysOnTop has its own try so that a missing or malformed entry falls back
                    // to 0 instead of ending the process.
                    CFG.OnTop = Convert.ToInt32(ini.IniReadValue("general", "AlwaysOnTop")); // 3.1
                }
                catch
                {
                    CFG.OnTop = 0;
                }

                // StartedInConsole must be set before ReadGeneral runs to have any effect. "1"
                // sets Service to "0", and any other value, including the default empty string,
                // sets it to "1".
                if (CFG.StartedInConsole == "1")
                {
                    CFG.Service = "0";
                }
                else
                {
                    CFG.Service = "1";
                }
            }
            catch
            {
                // Cleared before Environment.Exit ends the process with exit code -1.
                CFG.Forever = false;
                Environment.Exit(-1);
            }
            // END GENERAL
        }

        // --------------------------------------------------------
        static public class CFG
        {
            /// <summary>
            /// Visa starttid i GUI
            /// </summary>
            public static string TimeInGUI
            {
                // CFG is a static class, so each setting below exists once per process and is
                // shared by the service, the installer and the ini routines.
                get { return _timegui; }
                set { _timegui = value; }
            }
            /// <summary>
            /// Vid körning startad i GUI-miljö
            /// </summary>
            public static int OnTop
            {
                get { return _top; }
                set { _top = value; }
            }
            /// <summary>
            /// Programversion
            /// </summary>
            public static string Version
            {
                get { return _ver; }
                set { _ver = value; }
            }
            /// <summary>
            /// Counter för total antal Mbyte
            /// </summary>
            public static long SizeCounter
            {
                get { return _sizecounter; }
                set { _sizecounter = value; }
            }
            /// <summary>
            /// Skan underkataloger
            /// </summary>
            public static string IncludeSubFolders
            {
                get { return _subfolder; }
                set { _subfolder = value; }
            }

            /// <summary>
            /// Starttid för programmet
            /// </summary>
            public static DateTime StartTime
            {
                get { return _starttime; }
                set { _starttime = value; }
            }
            /// <summary>
            /// Vid körning med parametern -c flaggas detta.
            /// </summary>
            public static string StartedInConsole
            {
                get { return _slashconsole; }
                set { _slashconsole = value; }
            }
            /// <summary>
            /// Set only by ReadGeneral, to "0" or "1", depending on StartedInConsole.
            /// </summary>
            public static string Service
            {
                get { return _smode; }
                set { _smode = value; }
            }
            /// <summary>
            /// Description för service
            /// </summary>
            public static string ServiceDescription
            {
                get { return _desc; }
                set { _desc = value; }
            }
            /// <summary>
            /// Service namn
            /// </summary>
            public static string ServiceName
            {
                get { return _servicename; }
                set { _servicename = value; }
            }
            /// <summary>
            /// FIL counter för kopierade filer
            /// </summary>
            public static long Counter
            {
                get { return _counter; }
                set { _counter = value; }
            }
            /// <summary>
            /// 1 för att ställa programmet efter kännt filfel. Ska man lägga programmet i wait eller fortsätta med nästa fil format?
            /// </summary>
            public static int HaltOnError
            {
                get { return _haltonerror; }
                set { _haltonerror = value; }
            }
            /// <summary>
            /// Hur mycket ska programmet skriva till loggfil?
            /// </summary>
            public static int LoggLvl
            {
                get { return _logglevel; }
                set { _logglevel = value; }
            }
            /// <summary>
            /// Programmet ska köras för evigt
            /// </summary>
            public static bool Forever
            {
                // Starts true, and ReadGeneral sets it to false when reading fails.
                get { return _forever; }
                set { _forever = value; }
            }
            /// <summary>
            /// Configfilens namn
            /// </summary>
            public static string ConfigName
            {
                get { return _configname; }
                set { _configname = value; }
            }
            /// <summary>
            /// Namn och sökväg till configfilen.
            /// </summary>
            public static string ConfigFile
            {
                get { return _config; }
                set { _config = value; }
            }
            /// <summary>
            /// Filled from the ScanIntervall key; it stays 1000 if ReadGeneral never runs.
            /// </summary>
            public static int ScanIntervall
            {
                get { return _scanintervall; }
                set { _scanintervall = value; }
            }
            /// <summary>
            /// Antal In-områden. Varje configfil måste innehålla minst 1 In
            /// </summary>
            public static int AntalIn
            {
                get { return _antalin; }
                set { _antalin = value; }
            }
            /// <summary>
            /// Antal Ut-områden.
            /// </summary>
            public static int AntalUt
            {
                get { return _antalut; }
                set { _antalut = value; }
            }
            // --------------------------------------------------------
            private static string _configname = "";
            /// <summary>
            /// Neither ini routine reads or writes this value, so it keeps this default.
            /// </summary>
            private static string _ver = "evlalix 3.4";
            private static string _config = "";
            private static int _scanintervall = 1000;
            private static int _antalin = 0;
            private static int _antalut = 0;
            private static bool _forever = true;
            private static int _logglevel = 2;
            private static int _haltonerror = 0;
            private static long _counter = 0;
            private static int _top = 0; // 0 = vanligt , 1 = always ontop - för presentationer
            private static long _sizecounter = 0;
            private static string _servicename = ""; // Service namn för att exe skall veta vad den skall styra med
            private static string _desc = ""; // beskrivning av servicen för services
            private static string _smode = ""; // vilken service 
            private static string _slashconsole=""; // Inbyggt i programmet, startades med parameter /c - för inifilen
            /// <summary>
            /// IncludeSubFolders defaults to "0" and is not loaded from the general section.
            /// </summary>
            private static string _subfolder = "0";
            private static string _timegui = "";
            /// <summary>
            /// Set when the CFG type is initialized, not when OnStart runs.
            /// </summary>
            private static DateTime _starttime = DateTime.Now; // starttid 
        } // CFG cLass
    }
    #endregion
#endregion
}

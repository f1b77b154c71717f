/*
 * Holds further application settings in static fields behind static properties, all as strings
 * that start as "" until a caller assigns them. Folder properties ending in SaveAs, plus
 * BildLagring and BildDefault, add a trailing backslash on assignment, so callers can append a
 * file name directly. Mail settings, file settings, UpdateDelay and PowerUser are stored exactly
 * as given.
 */
using System;
using Microsoft.Win32;

namespace mireZo
{
    /// <summary>
    /// Not static, but all its members are, so every instance and caller shares the same values.
    /// </summary>
    public class Settings
    {
        static String _scanintervall = "";
        /// <summary>
        /// A string, separate from the int INI.CFG.ScanIntervall; setting one does not change the
        /// other.
        /// </summary>
        public static String ScanIntervall { get { return _scanintervall; } set { _scanintervall = value; } }

        static String _usr = "";
        public static String User { get { return _usr; } set { _usr = value; } }

        static String _returersave = "";
        /// <summary>
        /// The getter returns "" until the first assignment, so the trailing-backslash rule applies
        /// only to assigned values.
        /// </summary>
        public static String ReturerSaveAs
        {
            get
            {
                return _returersave;
            }
            // For example, "C:\out" is stored as "C:\out\", and "C:\out\" stays unchanged; only a
            // backslash counts, so "C:/out/" becomes "C:/out/\". An empty string throws
            // IndexOutOfRangeException because index -1 is read, and null throws
            // NullReferenceException.
            set
            {
                    //Kolla så att det finns ett \ i slutet av mappen.
                    if(value[value.Length-1] != '\\')
                        value+="\\";

                    _returersave = value;
                
            }

        }
        static String _contsave = "";
        public static String ContainerSaveAs
        {
            get
            {
                return _contsave;
            }
            set
            {
                // Same trailing-backslash rule and same exceptions on empty or null as
                // ReturerSaveAs.
                if (value[value.Length - 1] != '\\')
                    value += "\\";

                _contsave = value;
                
            }

        }

        static String _querysave = "";
        public static String QuerySaveAs
        {
            get
            {
                return _querysave;
            }
            set
            {
                if (value[value.Length - 1] != '\\')
                    value += "\\";

                _querysave = value;

            }

        }
        static String _utlastatsave = "";
        public static String UtlastatSaveAs
        {
            get
            {
                return _utlastatsave;
            }
            set
            {
                if (value[value.Length - 1] != '\\')
                    value += "\\";

                _utlastatsave = value;

            }

        }
        static String _lagersave = "";
        public static String LagerSaveAs
        {
            get
            {
                return _lagersave;
            }
            set
            {
                if (value[value.Length - 1] != '\\')
                    value += "\\";

                _lagersave = value;

            }

        }
        static String _detaljsave = "";
        public static String DetaljSaveAs
        {
            get
            {
                return _detaljsave;
            }
            set
            {
                if (value[value.Length - 1] != '\\')
                    value += "\\";

                _detaljsave = value;

            }

        }

         static String _bild = "";
        public static String BildLagring
        {
            get
            {
                return _bild;
            }
            set
            {
                // Same trailing-backslash rule as the SaveAs folders, so image paths can be
                // combined by plain concatenation.
                if (value[value.Length - 1] != '\\')
                    value += "\\";

                _bild = value;

            }

        }

         static String _bilddefault = "";
         public static String BildDefault
         {
             get
             {
                 return _bilddefault;
             }
             set
             {
                 // Same rule again, so BildDefault is treated as a folder, not as a file name.
                 if (value[value.Length - 1] != '\\')
                     value += "\\";

                 _bilddefault = value;

             }

         }

        static String _checksave = "";
        public static String CheckListSaveAs
        {
            get
            {
                return _checksave;
            }
            set
            {
                if (value[value.Length - 1] != '\\')
                    value += "\\";

                _checksave = value;

            }

        }


        //Mail


        static String _smtp = "";

        /// <summary>
        /// Mail settings are not validated; MailPort is a string, so callers must parse it into a
        /// number themselves.
        /// </summary>
        public static String SMTP
        {
            get
            {
                return _smtp;
            }
            set
            {
                _smtp = value;
            }
        }

        static String _fromadr = "";
        public static String MailFrom
        {
            get
            {
                return _fromadr;
            }
            set
            {
                _fromadr = value;
            }
        }

        static String _toadr = "";

        public static String MailTo
        {
            get
            {
                return _toadr;
            }
            set
            {
                _toadr = value;
            }
        }

        static String _port = "";

        public static String MailPort
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }
        static String _mailusr = "";

        public static String MailUser
        {
            get
            {
                return _mailusr;
            }
            set
            {
                _mailusr = value;
            }
        }

        static String _mailpwd = "";

        public static String MailPassword
        {
            get
            {
                return _mailpwd;
            }
            set
            {
                // Stored as given, in memory as plain text, for as long as the process runs.
                _mailpwd = value;
            }
        }

        /// <summary>
        /// The backing field is declared after the property, which C# allows; it is still
        /// initialized to "" before first use.
        /// </summary>
        public static String UpdateDelay
        {

            get { return _updatedelay; }
            set { _updatedelay = value; }

        }

        static String _updatedelay = "";
        static String _sefiles = "";

        /// <summary>
        /// Unlike the SaveAs folders, the *Files properties get no trailing-backslash handling, so
        /// callers must add any separator themselves.
        /// </summary>
        public static String DalnoVelFiles
        {

            get { return _sefiles; }
            set { _sefiles = value; }

        }
        static String _grbfiles = "";

        public static String QuavivikFiles
        {

            get { return _grbfiles; }
            set { _grbfiles = value; }

        }
        static String _korfiles = "";

        public static String DalmetixFiles
        {

            get { return _korfiles; }
            set { _korfiles = value; }

        }
        static String _secreatedfiles = "";

        public static String DalnoVelCreatedFiles
        {

            get { return _secreatedfiles; }
            set { _secreatedfiles = value; }

        }
        static String _grbcreatedfiles = "";

        public static String QuavivikCreatedFiles
        {

            get { return _grbcreatedfiles; }
            set { _grbcreatedfiles = value; }

        }

        /// <summary>
        /// A free-form string; nothing shown here gives its content any meaning.
        /// </summary>
        static String _poweruser = "";

        public static String PowerUser
        {

            get { return _poweruser; }
            set { _poweruser = value; }

        }

    }
}

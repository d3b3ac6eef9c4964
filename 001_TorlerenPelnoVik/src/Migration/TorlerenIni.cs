using System;
using System.Text;

namespace Torleren.PelnoVik.Migration
{
    /// <summary>
    /// Provides access to the Torleren.ini settings
    /// </summary>
    public class TorlerenIni
    {
        private const String SECTION_CTEDIT = "CtEdit";
        private const String KEY_LASTDATABASE = "LASTDATABASE";
        private const String ANSI_TO_OEM = "ANSIToOEM";
        private const String SECTION_GENERAL = "General";
        private const String KEY_SLIDER_SCALE = "DefaultSliderScale";
        private const int MAX_PATH_LENGTH = 260;
        private static TorlerenIni theTorlerenIni = null;

        /// <summary>
        /// property to access the Torleren.ini information
        /// </summary>
        public static TorlerenIni Default
        {
            get
            {
                // Null until one of the Initialize overloads has succeeded; the static path and
                // flag properties below read through this instance and throw
                // NullReferenceException before that.
                return theTorlerenIni;
            }
        }

        /// <summary>
        /// Method that initializes the TorlerenIni path to its default path in
        /// the current logged in user folder
        /// </summary>
        public static void Initialize()
        {
            // An empty name keeps whatever ini path DiskAid already holds instead of setting a new
            // one.
            Initialize("");
        }

        /// <summary>
        /// Method that initializes the TorlerenIni path using the passed filepath
        /// </summary>
        /// <param name="filename">the path of the Torleren.ini file</param>
        public static void Initialize(String filename)
        {
            // make sure that any "filename" is initialized before the
            // call to DiskAid.ValidateTorlerenInifile()
            if (filename.Length != 0)
            {
                // The path must be set before validation so that the check runs against this file
                // and not a previous one.
                DiskAid.SetTorlerenIniFilePath(filename);
            }

            // DiskAid reports validity as a number; any nonzero result counts as valid.
            Boolean isValid = (DiskAid.ValidateTorlerenIniFile() != 0);
            if (!isValid)
            {
                throw new Exception("Invalid torleren ini file");
            }

            // Replaces any earlier instance, so calling Initialize again rereads every path and
            // flag from the current file.
            theTorlerenIni = new TorlerenIni();
        }

        /// <summary>
        /// Method used to retrieve the ini path as currently set in the
        /// DiskAid class
        /// </summary>
        /// <returns>the path to the torleren.ini file</returns>
        public static String GetINIPath()
        {
            StringBuilder pathChars = new StringBuilder(256);
            // The buffer holds at most 256 characters; a zero return is treated as no path and
            // yields an empty string.
            UInt16 val = (UInt16)DiskAid.GetTorlerenIniFilePath(pathChars, 256);
            if (val > 0)
                return pathChars.ToString();

            return "";
        }

        /// <summary>
        /// Retrieve the torleren install path
        /// </summary>
        public static String BinPath
        {
            get { return theTorlerenIni._binPath; }
        }

        /// <summary>
        /// Retrieve the user install path
        /// </summary>
        public static String UserPath
        {
            get { return theTorlerenIni._userPath; }
        }
        
        /// <summary>
        /// Get the data path in Dat format,.
        /// </summary>
        public static String DataPath
        {
            get { return theTorlerenIni._dataPath; }
        }

        /// <summary>
        /// Gets the default slider scale Boolean flag
        /// </summary>
        public static Boolean SliderScale
        {
            get { return theTorlerenIni._sliderScale; }
        }

        /// <summary>
        /// The name of the last database path used
        /// </summary>
        public static String LastDatabase
        {
            get { return theTorlerenIni._lastDatabase; }
        }

        /// <summary>
        /// Return the state of the ANSI to OEM state
        /// </summary>
        public static Boolean ANSIToOEM
        {
            get { return theTorlerenIni._ansiToOEM; }
        }



        /// <summary>
        /// Class constructor, 
        /// </summary>
        protected TorlerenIni()
        {
            // Each folder gets its own 260-character buffer, the classic Windows path limit, and
            // the capacity is passed as the size DiskAid may fill.
            StringBuilder pathChars = new StringBuilder(MAX_PATH_LENGTH);
            DiskAid.GetTorlerenBinFolder(pathChars, pathChars.Capacity);
            _binPath = AddPathTerminator(pathChars.ToString());
            
            pathChars = new StringBuilder(MAX_PATH_LENGTH);
            DiskAid.GetDataFolder(pathChars, pathChars.Capacity);
            _dataPath = AddPathTerminator(pathChars.ToString());

            pathChars = new StringBuilder(MAX_PATH_LENGTH);
            DiskAid.GetUserFolder(pathChars, pathChars.Capacity);
            _userPath = AddPathTerminator(pathChars.ToString());

            _sliderScale = ReadIniBoolean( SECTION_GENERAL, KEY_SLIDER_SCALE);
            _lastDatabase = ReadIniString( SECTION_CTEDIT, KEY_LASTDATABASE);
            _ansiToOEM = ReadIniBoolean(SECTION_CTEDIT, ANSI_TO_OEM);
        }

        private String AddPathTerminator(String path)
        {
            // An empty path stays empty so callers can still tell that no folder was set;
            // otherwise a trailing backslash lets callers append file names directly.
            if ((path.Length > 0) && path[path.Length - 1] != '\\')
            {
                path = path + @"\";
            }
            return path;
        }

        private String ReadIniString(String section, String key)
        {
            StringBuilder keyValue = new StringBuilder(MAX_PATH_LENGTH);
            // The returned count becomes the string length, which cuts off anything past the
            // written characters; the empty default gives an empty string when the key is absent.
            keyValue.Length = DiskAid.TorlerenIniReadValueAsString(
                                section,
                                key,
                                keyValue,
                                keyValue.Capacity, "");
            return keyValue.ToString(); ;
        }

        private Boolean ReadIniBoolean(String section, String key)
        {
            String value = ReadIniString(section, key);

            // Only "true", "yes" or "1", in any case, count as set; anything else, including a
            // missing key, is false.
            return (String.Compare(value, "true", true) == 0
              || String.Compare(value, "yes", true) == 0
              || String.Compare(value, "1", true) == 0);
        }

        /// <summary>
        /// The torleren INI Bin path
        /// </summary>
        String _binPath;

        /// <summary>
        /// The user Install path
        /// </summary>
        String _userPath;

        /// <summary>
        /// The torleren ini data path
        /// </summary>
        String _dataPath;
        
        /// <summary>
        /// The default slider scale Boolean flag
        /// </summary>
        Boolean _sliderScale;
        
        /// <summary>
        /// The Last Database path
        /// </summary>
        String _lastDatabase;

        /// <summary>
        /// The ANSIToOem flag
        /// </summary>
        Boolean _ansiToOEM;

    }
}

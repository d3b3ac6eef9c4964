/*
 * Copies every menu record from MENU.DBF into an empty PAGEMENU.DBF through a native DBF access
 * library. Upgrade opens both files and checks the results of the open and size calls. It then
 * reads each source record, turns its field pointers into trimmed strings and fills blank fields
 * from the previous record. It rewrites the action as a command call and writes the result into a
 * newly appended destination record. The three previous-record fields carry state from one record
 * to the next, so records must be handled in file order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Torleren.PelnoVik.Migration
{
    public class MenuConfiguration
    {
        /// <summary>
        /// Both file names are built by plain concatenation in the constructor, so the path given
        /// must already end with a directory separator.
        /// </summary>
        private string _srcFileName;   // menu.dbf file name
        private string _dstFileName; // pagemenu.dbf file name
        private short _srcFile;    // handle to menu.dbf
        private short _dstFile;    // handle to pagemenu.dbf
        private long _srcMenuRecords; // Number of user records in menu.dbf
        private long _dstPageMenuRecords; // Number of user records in pagemenu.dbf
        /// <summary>
        /// These hold the values written for the last converted record, after any filling, so a run
        /// of blank fields keeps inheriting the last non-blank value.
        /// </summary>
        private string _previousPage; // Last page
        private string _previousMenuName; // Last menuname
        private string _previousMenuItem; // Last menuitem

        /// <summary>
        /// Field/column names
        /// </summary>
        private enum MenuFieldNames
        {
            /// <summary>
            /// Declaration order gives each field's index into the pointer and string arrays, and
            /// Upgrade also uses indexes 0 to 4 directly, so Page must stay 0 and Action must stay
            /// 4.
            /// </summary>
            Page,
            Menuname,
            Menuitem,
            Submenu,
            Action,
            Privilege,
            Disabled,
            Checked,
            Btnwidth,
        };
        /// <summary>
        /// Number of fields/columns
        /// </summary>
        private static int _MenuFieldCount = Enum.GetValues( typeof( MenuFieldNames ) ).Length;   // Must match V6 schema

        /// <summary>
        /// Sized from the enum count, which is also the array length passed to dbaGetFieldPtrs.
        /// </summary>
        private IntPtr[] _srcFields = new IntPtr[_MenuFieldCount]; // field pointers in menu.dbf
        private string[] _srcStrFields = new string[_MenuFieldCount];   // menu.dbf field values 

        [DllImport( "DBFAccess.dll", EntryPoint = "dbaInit" )]
        private static extern short dbaInit( short handles, bool ansiToOem );

        [DllImport( "DBFAccess.dll", EntryPoint = "dbaExit" )]
        private static extern void dbaExit();

        [DllImport( "DBFAccess.dll", EntryPoint = "dbaOpen" )]
        private static extern short dbaOpen( string name, ref short hFile, short mode );

        [DllImport( "DBFAccess.dll", EntryPoint = "dbaClose" )]
        private static extern short dbaClose( short hFile );

        [DllImport( "DBFAccess.dll", EntryPoint = "dbaSize" )]
        private static extern short dbaSize( short hFile, ref long nRecords );

        [DllImport( "DBFAccess.dll", EntryPoint = "dbaReadRec" )]
        private static extern short dbaReadRec( short hFile, long recNo );

        [DllImport( "DBFAccess.dll", EntryPoint = "dbaGetFieldPtrs" )]
        private static extern short dbaGetFieldPtrs( short hFile, IntPtr[] fieldArray, int arrayLength );

        [DllImport( "DBFAccess.dll", EntryPoint = "dbaFldNameSetData" )]
        private static extern short dbaFldNameSetData( short hFile, string sField, string data );

        [DllImport( "DBFAccess.dll", EntryPoint = "dbaAppendRec" )]
        private static extern short dbaAppendRec( short hFile );

        /// <summary>
        /// Construction setting file paths
        /// </summary>
        /// <param name="path">Migration root path</param>
        public MenuConfiguration( string path )
        {
            _srcFileName = path;
            _dstFileName = path;
            _srcFileName += @"MENU.DBF";
            _dstFileName += @"PAGEMENU.DBF";
        }

        /// <summary>
        /// Migrate File
        /// </summary>
        /// <returns>(non-zero) count of records enterted</returns>
        public int Upgrade()
        {
            int recCnt = 0;
            // Every native call reports success as 0; here 2 is passed as the handle count and
            // false for ansiToOem.
            if ( dbaInit( 2, false ) == 0 )
            {
                short srcRet = dbaOpen( _srcFileName, ref _srcFile, 0 );
                short dstRet = dbaOpen( _dstFileName, ref _dstFile, 0 );
                // All four calls run before any result is checked, so the size calls run even if
                // an open failed.
                short srcSizeRet = dbaSize( _srcFile, ref _srcMenuRecords );
                short dstSizeRet = dbaSize( _dstFile, ref _dstPageMenuRecords );

                // Assert PAGEMENU.DBF is empty
                if ( 0 == srcRet
                    && 0 == dstRet
                    && 0 == srcSizeRet
                    && 0 == dstSizeRet
                    && 0 == _dstPageMenuRecords )
                {
                    // still looputhrough menu.dbf records
                    for ( int recIdx = 1; recIdx <= _srcMenuRecords; ++recIdx )
                    {
                        // Record numbers are 1-based; a record whose read, pointer fetch or append
                        // returns non-zero is skipped and not counted.
                        if ( 0 == dbaReadRec( _srcFile, recIdx )
                            && 0 == dbaGetFieldPtrs( _srcFile, _srcFields, _MenuFieldCount )
                            && 0 == dbaAppendRec( _dstFile ) )
                        {
                            // Unicode character set conversion
                            foreach ( int fnameIdx in Enum.GetValues( typeof( MenuFieldNames ) ) )
                            {
                                // Each pointer is read as an ANSI string and only spaces are
                                // trimmed from both ends.
                                _srcStrFields[fnameIdx] = Marshal.PtrToStringAnsi( _srcFields[fnameIdx] ).Trim( new char[] { ' ' } );
                            }

                            // A page of "generic", in any case, becomes empty and is then filled
                            // from the previous record. For example, with "Main" on record 1 and
                            // "GENERIC" on record 2, record 2 gets page "Main".
                            if ( string.Compare( _srcStrFields[0], "generic", true ) == 0 )
                            {
                                _srcStrFields[0] = @"";
                            }

                            // Propagate records
                            if ( recIdx > 1 )
                            {
                                // Filling happens only from the second record on, so blanks in the
                                // first record stay empty.
                                if ( string.IsNullOrEmpty( _srcStrFields[0] ) )
                                {
                                    _srcStrFields[0] = _previousPage;
                                }

                                if ( string.IsNullOrEmpty( _srcStrFields[1] ) )
                                {
                                    _srcStrFields[1] = _previousMenuName;
                                }

                                // The menu item is inherited only when the submenu field has a
                                // value.
                                if ( string.IsNullOrEmpty( _srcStrFields[2] ) && !string.IsNullOrEmpty( _srcStrFields[3] ) )
                                {
                                    _srcStrFields[2] = _previousMenuItem;
                                }
                            }

                            // 256 is only the starting capacity; longer commands make the builder
                            // grow.
                            StringBuilder actionBuilder = new StringBuilder( @"", 256 );
                            // An action starting with '?' becomes a call. For example, "?Login
                            // user,admin" splits on spaces and commas into Login, user and admin,
                            // giving Login("user","admin"). Separators next to each other yield
                            // empty arguments ("").
                            if ( _srcStrFields[4].StartsWith( "?" ) )
                            {
                                string trimmed = _srcStrFields[ 4 ].TrimStart( new char[] { '?' } );
                                string[] split = trimmed.Split( new char[] { ' ', ',' } );
                                actionBuilder.Append( split[ 0 ] ).Append( '(' );
                                if ( split.Length > 1 )
                                {
                                    actionBuilder.AppendFormat( @"""{0}""", split[ 1 ] );
                                    for ( int idx = 2; idx < split.Length; ++idx )
                                    {
                                        actionBuilder.AppendFormat( @",""{0}""", split[ idx ] );
                                    }
                                }
                                actionBuilder.Append( ')' );
                            }
                            else
                            {
                                // Any other action, including an empty one, becomes a page display
                                // call. For example, "Page1" gives PageDisplay("Page1").
                                actionBuilder.AppendFormat( @"PageDisplay(""{0}"")", _srcStrFields[ 4 ] );
                            }

                            // Fields are set by name on the record just appended, and their return
                            // codes are not checked. The three columns with no source value get
                            // "0".
                            dbaFldNameSetData( _dstFile, "PAGE", _srcStrFields[( int )MenuFieldNames.Page] ); // NEED
                            dbaFldNameSetData( _dstFile, "LEVEL1", _srcStrFields[( int )MenuFieldNames.Menuname] ); // NEED
                            dbaFldNameSetData( _dstFile, "LEVEL2", _srcStrFields[( int )MenuFieldNames.Menuitem] ); // NEED
                            dbaFldNameSetData( _dstFile, "LEVEL3", _srcStrFields[( int )MenuFieldNames.Submenu] ); // NEED
                            dbaFldNameSetData( _dstFile, "COMMAND", actionBuilder.ToString() ); // NEED
                            dbaFldNameSetData( _dstFile, "DISABLED", _srcStrFields[( int )MenuFieldNames.Disabled] ); // NEED
                            dbaFldNameSetData( _dstFile, "DISSTYLE", "0" ); // NEW
                            dbaFldNameSetData( _dstFile, "PRIVILEGE", _srcStrFields[( int )MenuFieldNames.Privilege] ); // NEED
                            dbaFldNameSetData( _dstFile, "AREA", "0" ); // NEW
                            dbaFldNameSetData( _dstFile, "CHECKED", _srcStrFields[( int )MenuFieldNames.Checked] ); // NEED
                            dbaFldNameSetData( _dstFile, "WIDTH", _srcStrFields[( int )MenuFieldNames.Btnwidth] ); // NEED
                            dbaFldNameSetData( _dstFile, "ORDER", "0" ); // NEW

                            // for record propagation
                            _previousPage = _srcStrFields[( int )MenuFieldNames.Page];
                            _previousMenuName = _srcStrFields[( int )MenuFieldNames.Menuname];
                            _previousMenuItem = _srcStrFields[( int )MenuFieldNames.Menuitem];

                            // done'er
                            ++recCnt;
                        } // if read & parse good
                    } // for each record

                    // The files are closed only on the path where every open and size call
                    // succeeded.
                    dbaClose( _srcFile );
                    dbaClose( _dstFile );
                } // if both open & size succeeded
                // The library is shut down whenever dbaInit succeeded, whether or not any file was
                // converted.
                dbaExit();
            } // if dbaInit succeeded

            // Returns 0 when initialisation fails, when any open or size call fails, or when the
            // destination already holds records.
            return recCnt;
        }
    }
}

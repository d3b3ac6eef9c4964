using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Torleren.PelnoVik.InterProcessComms;
using Torleren.PelnoVik.RuntimeConfiguration;
using Torleren.PelnoVik.RuntimeManager.Resources;


namespace Torleren.PelnoVik.RuntimeManager
{
	// TorlerenConfiguration

	public class TorlerenConfiguration : ITorlerenConfiguration
	{
        #region Constants
        /// <summary>
        /// The global object name holding the project signature of the running runtime
        /// </summary>
        private const string TORLEREN_PROJECT_SIGNATURE = "CITECTPROJECTSIGNATURE";

        /// <summary>
        /// The RTM option for launching RTM in hidden mode
        /// </summary>
        private const string HIDDEN_MODE_OPTION = "hidden";
        #endregion

        #region Private Data
        /// <summary>
        /// The list of command line parameters used to launch RTM
        /// </summary>
        private string[] commandLineArgs;

        /// <summary>
        /// The path to the BIN folder
        /// </summary>
        private string binPath;

        /// <summary>
        /// The path to the current project
        /// </summary>
        private string projectPath;

        /// <summary>
        /// Flag indicating it is in multi-process mode
        /// </summary>
        private bool multiProcess;

        /// <summary>
        /// True if the shutdown button is enabled in RTM
        /// </summary>
        private bool accessShutdown;
        
        /// <summary>
        /// True if the kernel button is enabled in RTM
        /// </summary>
        private bool accessKernel;

        /// <summary>
        /// True if the cancel button is enabled in RTM
        /// </summary>
        private bool accessCancel;

        /// <summary>
        /// True if the reload page button is enabled in RTM
        /// </summary>
        private bool accessReload;

        /// <summary>
        /// True if auto exit after 'Shutdown All' is enabled
        /// </summary>
        private bool exitAfterShutdown;

        /// <summary>
        /// Seconds for automatically restart a runtime after 
        /// which the RTM restart a the runtime component
        /// </summary>
        private int autoRestartTrigger;

        /// <summary>
        /// The number of timeout failures before RTM deemed a runtime not responding
        /// </summary>
        private int notRespondingRetries;

        /// <summary>
        /// The last process configuration known to this class
        /// </summary>
        private List<TorlerenProcessDetails> processDetails;

        /// <summary>
        /// The PelnoVik.ini file
        /// </summary>
        private string iniPath = "";

        /// <summary>
        /// The object for loading the system configuration
        /// </summary>
        private SystemConfigurationWrapper systemConfig;

        /// <summary>
        /// Allow to launch runtime process
        /// </summary>
        private bool startProcesses = true;

        private String originalWebSignature;

        private string webSignaturePath = "websignature.xml";

        #endregion

		/// <summary>
		/// All state is built by ResetConfiguration, so a new instance and a reset give the same
		/// result for the same arguments.
		/// </summary>
		public TorlerenConfiguration(string[] cmdLineArgs) 
		{
			ResetConfiguration ( cmdLineArgs );
		}


        #region ITorlerenConfiguration Members
        /// <summary>
        /// Path to PelnoVik.ini file
        /// </summary>
        public string INIPath
        {
            get { return iniPath; }
        }

        /// <summary>
        /// Is the shutdown button enabled for this Torleren system
        /// </summary>
        public bool AccessShutdown
        {
            get { return accessShutdown; }
        }

        /// <summary>
        /// Is the kernel menu button enabled for this Torleren system
        /// </summary>
        public bool AccessKernel
        {
            get { return accessKernel; }
        }

        /// <summary>
        /// Is the cancel button enabled for this Torleren system
        /// </summary>
        public bool AccessCancel
        {
            get { return accessCancel; }
        }

        /// <summary>
        /// Is the reload page button enabled for this Torleren system
        /// </summary>
        public bool AccessReload
        {
            get { return accessReload; }
        }

        /// <summary>
        /// Path to check out the bin directory
        /// </summary>
        public string BinPath
        {
            get { return binPath; }
        }

        /// <summary>
        /// Path to check out the project directory
        /// </summary>
        public string ProjectPath
        {
            get { return projectPath; }
        }

        /// <summary>
        /// Auto exit after 'Shutdown All' is enabled
        /// </summary>
        public bool ExitAfterShutdown
        {
            get { return exitAfterShutdown; }
        }

        /// <summary>
        /// True if the project is compiled
        /// </summary>
        public bool Compiled
        {
            get { return !String.IsNullOrEmpty(ProjectPath); }
        }


		public string ProjectName
		{
			get
			{
				// Read on every access rather than cached, so it follows the ini file as it is
				// now, not as it was at the last reset.
				return TorlerenParameterWrapper.GetEnvStr( "CTEDIT", "LASTDATABASE", "" );
			}
		}

        /// <summary>
        /// Is it a multi-process mode?
        /// </summary>
        public bool MultiProcess
        {
            get { return multiProcess; }
        }

        /// <summary>
        /// Allow to launch runtime process
        /// </summary>
        public bool StartProcesses
        {
            get { return startProcesses; }
        }
        
        /// <summary>
        /// Time span for automatically restart a runtime after each 
        /// TimeSpan time for this Torleren system
        /// </summary>
        public TimeSpan AutoRestartTrigger
        {
            get 
            {
                // A negative trigger is reported as TimeSpan.MinValue, meaning no automatic
                // restart; 3600 becomes one hour.
                return (autoRestartTrigger < 0) 
                    ? TimeSpan.MinValue
                    : TimeSpan.FromSeconds(autoRestartTrigger);
            }
        }

        /// <summary>
        /// Start RTM in hidden mode
        /// </summary>
        public bool Hidden { get; private set; }

        /// <summary>
        /// Duration after which RTM considers runtime proccesses to not be
        /// responding.
        /// </summary>
        public int NotRespondingRetries
        {
            get { return notRespondingRetries; }
        }

        /// <summary>
        /// The command line parameters used to run the application
        /// </summary>
        public string[] CommandLineArgs
        {
            get { return commandLineArgs; }
        }
        
        /// <summary>
        /// The detailed process configuration
        /// </summary>
        public List<TorlerenProcessDetails> ProcessDetails
        {
            get
            {
                // Built once and then cached; ResetConfiguration clears it after a successful
                // initialise, so the next read rebuilds it.
                if (processDetails == null)
                    processDetails = loadProcessInfo(); // Update for changes

                return processDetails;
            }
        }

        public string ProjectTimestamp
        {
            get
            {
                // Re-reads the signature file on each access, unlike originalWebSignature which
                // holds the value seen at reset.
                return loadProjectSignatureFromFile();
            }
        }

        /// <summary>
        /// Is they shutdown command allowed to cause system shutdown
        /// </summary>
        public bool AllowWinShutdown
        {
            get { return TorlerenParameterWrapper.GetEnvBoolean("Kernel", "WinShutdown", false); }
        }

        /// <summary>
        /// Has the system configuration changed (ie. change to PelnoVik.ini or WCA configuration)
        /// </summary>
        /// <returns>True if the system configuration has changed</returns>
        public virtual bool HasConfigurationChanged()
        {
            var running = ProcessDetails; // Just what is running
            // Configuration changed means some running process has no matching configured process;
            // extra configured processes not yet running do not count.
            var configured = loadProcessInfoFromConfiguration(); // Just what is configured 
            
            return (!isSubsetOfAllProcessList(running, configured));
        }

        /// <summary>
        /// Has the run project changed
        /// </summary>
        /// <returns>True if the project has changed</returns>
        public bool HasProjectChanged()
        {
            // Compares the path cached at reset with the current RUN value, so an edit to the ini
            // file after reset is reported here.
            return ProjectPath != TorlerenParameterWrapper.GetEnvStr("CTEDIT", "RUN", "");
        }

        /// <summary>
        /// Reload the configuration from the command line and the ini file
        /// </summary>
        /// <param name="cmdLineArgs">the array of command line argument to run application</param>
        public void ResetConfiguration( string[] cmdLineArgs )
        {
            // Reset to true first so a previous -n does not stay in force when the new arguments
            // lack it.
            startProcesses = true;

            // Close the Configuration
            if (systemConfig != null)
            {
                // The old wrapper is disposed before a new one is created, so only one
                // configuration is held open at a time.
                systemConfig.Dispose ( );
                systemConfig = null;
            }

            // Load info from command line
            commandLineArgs = ((cmdLineArgs == null) 
                ? new string[0] 
                : (string[])cmdLineArgs.Clone());

            // Options consumed here are blanked to String.Empty rather than removed, so the array
            // keeps its length and positions.
            for (int i = 0; i < commandLineArgs.Length; ++i)
            {
                string anOption = commandLineArgs[ i ].Trim ( );

                // Set RTM option hidden mode and remove it from command line to pass onto RM
                if (anOption.Length > 1 &&
                    IsOptionPrefix(anOption[0]) &&
                    String.Compare(HIDDEN_MODE_OPTION, anOption.Substring(1),
                                   StringComparison.InvariantCultureIgnoreCase ) == 0 )
                {
                    // Hidden is only ever set, never cleared, so a reset without the option keeps
                    // the earlier value.
                    commandLineArgs[ i ] = String.Empty;
                    Hidden = true;
                    continue; // try another arg from the command string
                }

                //Read option(-i) out so later won't be chanmged!
                if ( anOption.Length > 3 &&
                    IsOptionPrefix(anOption[ 0 ] ) )
                {
                    // The -i value keeps its text between the first pair of quotes when present;
                    // for -i"C:\a b.ini" the path is C:\a b.ini. The option stays in the list and
                    // is still passed through fixupParameter.
                    if ( anOption[1] == 'i' || anOption[ 1 ] == 'I' )
                    {
                        string [] strList = anOption.Substring(2).Split('"');
                        iniPath = strList.Length > 1 ? strList[1] : strList[0];
                    }
                }

                if ((anOption.Length > 1) && IsOptionPrefix(anOption[0]))
                {
                    if ((anOption[1] == 'N') || (anOption[1] == 'n'))
                    {
                        // The -n option stops runtime processes being launched and is not passed
                        // on.
                        commandLineArgs[i] = String.Empty;
                        startProcesses = false;
                        continue; // try another arg from the command string
                    }
                }

                // Prefix off if the path contains a space and no quotes around it
                commandLineArgs[ i ] = fixupParameter( anOption );
            }

            // Check if there was an INI file path provided on the command line.
            // If it doesn't exist, use the system default.
            if (iniPath.Length > 0)
            {
                // Must be set before validation and before reading the path back, so the
                // command-line file replaces the default.
                DiskAid.SetTorlerenIniFilePath(iniPath);
            }
            DiskAid.ValidateTorlerenIniFile();
            StringBuilder anIniPath = new StringBuilder(DiskAid.MAX_PATH);
            DiskAid.GetTorlerenIniFilePath(anIniPath, anIniPath.Capacity);
            // Replaced by the path the helper reports, so later readers see the resolved file even
            // when -i was not given.
            iniPath = anIniPath.ToString();


            // Set file to be loaded
            systemConfig = new SystemConfigurationWrapper(anIniPath.ToString(), "");
            
            // If initialisation fails, every field below keeps its value from the previous load,
            // and processDetails is not cleared.
            if (systemConfig.Initialise ( ))
            {
                processDetails = null;

                // Load torleren details
                binPath = TorlerenParameterWrapper.GetEnvStr("CTEDIT", "BIN", Application.StartupPath);

                projectPath = TorlerenParameterWrapper.GetEnvStr("CTEDIT", "RUN", "");

                // Only the file name of the previous path is kept, so repeated resets do not nest
                // project folders.
                webSignaturePath = Path.Combine(projectPath, Path.GetFileName(webSignaturePath));
                multiProcess = systemConfig.IsMultiProcess ( );

                // Defaults that may/may not be in ini
                accessShutdown = TorlerenParameterWrapper.GetEnvBoolean("Debug", "Shutdown", true);
                accessKernel = TorlerenParameterWrapper.GetEnvBoolean("Debug", "Menu", false);
                accessCancel = TorlerenParameterWrapper.GetEnvBoolean("Page", "StartUpCancel", true );
                accessReload = TorlerenParameterWrapper.GetEnvBoolean("RuntimeManager", "AllowReload", true);
                exitAfterShutdown = TorlerenParameterWrapper.GetEnvBoolean("RuntimeManager", "ExitAfterShutdown", true);
                autoRestartTrigger = TorlerenParameterWrapper.GetEnvLong("RuntimeManager", "AutoRestartTrigger", 3600);
                notRespondingRetries = TorlerenParameterWrapper.GetEnvLong("RuntimeManager", "NotRespondingRetries", 3);
                // Clamped to at least 2; a configured 0 or 1 becomes 2.
                notRespondingRetries = ( notRespondingRetries < 2 ) ? 2 : notRespondingRetries;
                // Must follow the webSignaturePath update above, since the file fallback reads
                // that path.
                originalWebSignature = loadProjectSignature();              
            }
        }
        #endregion

        private String fixupParameter( string s )
		{
			String param = s;

			// Only options of more than 4 characters containing a space after the first character
			// are quoted; -pC:\a b becomes -p"C:\a b".
			if ( s.Length > 4 )
			{
				if ( ( s[ 0 ] == '-' || s[ 0 ] == '/') && s.IndexOf(' ') > 0 )
				{
					// Left as is when either a quote follows the option letter or the text already
					// ends in a quote.
					if (s[ 2 ] != '"' && s[ s.Length - 1 ] != '"' )
					{
                        // Insert '"' around the path
                        param = String.Format("{0}{1}\"{2}\"",
                            s[0], s[1], s.Substring(2));
					}
				}
			}

			// Returns a new string instance with the same text.
			return new string ( param.ToCharArray ( ) );
		}

        /// <summary>
        /// Load the process details from all possible sources
        /// </summary>
        /// <returns>List of detailed processes that are currently configured or observed to be running</returns>
        private List<TorlerenProcessDetails> loadProcessInfo()
        {
            var running = loadProcessInfoFromRunningProcess(); // Just what is running
            var configured = loadProcessInfoFromConfiguration(); // Just what should be running

            // If anything running has no configured match, only the running list is returned and
            // configured processes not yet started are left out.
            if (!isSubsetOfAllProcessList(running, configured))
                return running; // return just what's running

            // otherwise update with cpu settings seen in the process list            
            return mergeProcessSettings(running, configured);
        }

        public void CheckDuplicateServer()
        {
            // Throws when the configuration reports a duplicate server for this machine; callers
            // must handle InvalidConfigurationException.
            if ( systemConfig.IsMyDuplicateServer())
                throw ( new InvalidConfigurationException( UIResources.strDuplicateServer ) ); 
        }


        /// <summary>
        /// Load the process details from configuration
        /// </summary>
        /// <returns>List of detailed processes that are configured.</returns>
        private List<TorlerenProcessDetails> loadProcessInfoFromConfiguration()
        {
            var details = new List<TorlerenProcessDetails>(); // nothing if no project file

            var list = systemConfig.GetMyComponentList();
            if (list != null && list.Count > 0)
            {
                // Shared by all Torleren32 components in single-process mode; reset per component
                // in multi-process mode.
                TorlerenProcessDetails primary = null;  // collecting non-datasource server

                foreach (var wrapper in list)
                {
                    int cpu = wrapper.GetCPU();

                    TorlerenComponentEnum componentType = TorlerenComponentEnum.None;
                    TorlerenProcessType processType = TorlerenProcessType.None;
                    string name = null;

                    // Exact type comparison, so a subclass of either wrapper matches neither
                    // branch and is skipped.
                    if (wrapper.GetType() == typeof(TorlerenClientWrapper))
                    {
                        TorlerenClientWrapper client = (wrapper as TorlerenClientWrapper);
                        name = client.GetName();
                        componentType = TorlerenComponentEnum.Client;
                        processType = TorlerenProcessType.Torleren32;
                    }
                    else if (wrapper.GetType() == typeof(TorlerenServerWrapper))
                    {
                        TorlerenServerWrapper server = (wrapper as TorlerenServerWrapper);
                        name = String.Format("{0}.{1}", server.GetCluster(), server.GetName());

                        // Server types not listed leave processType as None, and such a component
                        // is not added to any process.
                        switch (server.GetType())
                        {
                            case ServerTypeWrapper.Alarm:
                                componentType = TorlerenComponentEnum.Alarm;
                                processType = TorlerenProcessType.Torleren32;
                                break;

                            case ServerTypeWrapper.DataSource:
                                componentType = TorlerenComponentEnum.DataSourceServer;
                                processType = TorlerenProcessType.DataSourceServer;
                                break;

                            case ServerTypeWrapper.IO:
                                componentType = TorlerenComponentEnum.IOServer;
                                processType = TorlerenProcessType.Torleren32;
                                break;

                            case ServerTypeWrapper.Report:
                                componentType = TorlerenComponentEnum.Report;
                                processType = TorlerenProcessType.Torleren32;
                                break;

                            case ServerTypeWrapper.Trend:
                                componentType = TorlerenComponentEnum.Trend;
                                processType = TorlerenProcessType.Torleren32;
                                break;
                        }

                    }


                    if (processType == TorlerenProcessType.DataSourceServer)
                    {
                        // Each data source server always gets its own process; process id 0 marks
                        // it as configured rather than observed.
                        var process = new TorlerenProcessDetails(cpu, 0, processType);
                        process.AddComponent(new TorlerenComponent(name, componentType));

                        details.Add(process);
                    }
                    else if (processType == TorlerenProcessType.Torleren32)
                    {
                        // In multi-process mode each component gets its own process,
                        // otherwise all torleren32 components share a single process
                        if (multiProcess || (primary == null))
                        {
                            // Create the runtime process on the configured cpu
                            primary = new TorlerenProcessDetails(cpu, 0, processType);
                            details.Add(primary);
                        }

                        primary.AddComponent(new TorlerenComponent(name, componentType));
                    }
                }
            }


            return details;
        }


        private List<TorlerenProcessDetails> loadProcessInfoFromRunningProcess()
        {
            var list = new List<TorlerenProcessDetails>();
            
            try
            { 
                Process []  processes = Process.GetProcesses();

                foreach (var p in processes)
                {
                    // A null result means the process is not a Torleren runtime and is skipped.
                    string components = InterOpUtil.GetTorlerenProcessString(p.Id);

                    if (components != null)
                    {
                        string[] componentList = components.Split(',');

                        if (componentList.Length > 0)
                        {
                            int cpu = processorAffinityToCpu(p.ProcessorAffinity);
                            // The process type is taken from the first listed component only.
                            TorlerenProcessType type = TorlerenComponent.GetComponentType(componentList[0]) == TorlerenComponentEnum.DataSourceServer
                                ? TorlerenProcessType.DataSourceServer
                                : TorlerenProcessType.Torleren32;

                            // Add to list or update existing
                            TorlerenProcessDetails runningProcess = findTorlerenProcess(p.Id, list);
                            if (runningProcess == null)
                            {
                                runningProcess = new TorlerenProcessDetails(cpu, p.Id, type);
                                list.Add(runningProcess);
                            }

                            // Add all components
                            foreach (string component in componentList)
                                runningProcess.Components.Add(new TorlerenComponent(component));

                        }
                    }

                }
            }
            catch (Exception )
            {
                // ignore debug help is down
            }

            return list;
        }

        private bool isSubsetOfAllProcessList(List<TorlerenProcessDetails> list, List<TorlerenProcessDetails> listAll)
        {
            bool subset = true;

            // A null or empty list counts as a subset, so nothing running means no configuration
            // change.
            if (list != null)
            {
                foreach (var process in list)
                {
                    if ( findTorlerenProcess(process, listAll) == null)
                    {
                        subset = false;
                        break;
                    }
                }
            }

            return subset;
        }

        private List<TorlerenProcessDetails> mergeProcessSettings(List<TorlerenProcessDetails> list, List<TorlerenProcessDetails> listAll)
        {
            if (list != null)
            {
                foreach (var process in list)
                {
                    TorlerenProcessDetails p = findTorlerenProcess(process, listAll);
                    if (p != null)
                    {
                        // Writes the observed cpu and process id into the configured entries and
                        // returns those entries, not the running list.
                        p.Cpu = process.Cpu;
                        p.ProcessId = process.ProcessId;
                    }
                }
            }

            return listAll;
        }

        private TorlerenProcessDetails findTorlerenProcess(TorlerenProcessDetails process, List<TorlerenProcessDetails> list)
        {
            TorlerenProcessDetails foundProcess = null;
            if (list != null)
            {
                foreach (var runningProcess in list)
                {
                    if (process.IsMatchProcess(runningProcess))
                    {
                        foundProcess = runningProcess;
                        break;
                    }
                }
            }

            return foundProcess;
        }

        /// <summary>
        /// Locates the TorlerenProcessDetails in the list if it exists
        /// </summary>
        /// <param name="processId">the process id</param>
        /// <param name="list">list to searc</param>
        /// <returns>Null if no component found</returns>
        private TorlerenProcessDetails findTorlerenProcess(int processId, List<TorlerenProcessDetails> list)
        {
            TorlerenProcessDetails foundProcess = null;
            if (list != null)
            {
                foreach (var process in list)
                {
                    if (process.ProcessId == processId)
                    {
                        foundProcess = process;
                        break;
                    }
                }
            }

            return foundProcess;
        }

        /// <summary>
        /// Determine the CPU index for this process
        /// </summary>
        /// <returns>Return the CPU number commoly used by PelnoVik</returns>
        /// <example>For 4 processors CPU = 0, 1, 2 or 3</example>
        /// <example>For 1 processor, CPU = 0</example>
        private int processorAffinityToCpu(IntPtr affinity)
        {
            int cpu = 0;
            // Only the low 32 bits of the affinity mask are examined.
            int mask = unchecked((int)affinity.ToInt64());

            // Gives the index of the lowest set bit: mask 0b1100 gives CPU 2. A mask of 0 gives 0.
            while (mask != 0 && (mask & 1) == 0)
            {
                mask >>= 1;
                ++cpu;
            }

            return cpu;
        }

        private string loadProjectSignature()
        {
            string myProjectSig = loadProjectSignatureFromRunningTorleren();

            // The file is read only when no running runtime publishes a signature.
            if ( myProjectSig == null)
                myProjectSig = loadProjectSignatureFromFile();

            return myProjectSig;
        }

        private string loadProjectSignatureFromRunningTorleren()
        {
            return InterOpUtil.GetGlobalObjectString(TORLEREN_PROJECT_SIGNATURE);
        }

        private string loadProjectSignatureFromFile()
        {
            string myProjectSig = null;

            // A missing file yields null.
            if ( File.Exists(webSignaturePath) )
            {
                using (var sr = File.OpenText(webSignaturePath))
                {
                    string[] separator = new string[] { "<systemfile>", "</systemfile>" };
               
                    var line = sr.ReadLine();
                    while (line != null)
                    {
                        string[] retList = line.Split(separator, StringSplitOptions.None);
                        // Takes the text between the first <systemfile> and </systemfile> on the
                        // first line holding both; a tag split across lines is not found.
                        if (retList.Length >= 3)
                        {
                            myProjectSig = retList[1];
                            break;
                        }

                        line = sr.ReadLine();
                    }
                }
            }

            return (myProjectSig);
        }

        private static bool IsOptionPrefix(char ch)
        {
            return ((ch == '-') || (ch == '/'));
        }
    }

}

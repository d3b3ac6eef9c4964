using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Torleren.PelnoVik.Dbf;

namespace Torleren.PelnoVik.Migration
{
    /// <summary>
    /// Main program class.
    /// </summary>
    static class Program
    {
        public static MigrationConfig Configuration
        {
            get;
            private set;
        }
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Command-line arguments are parsed before anything else so that the ini path they may
            // carry is known when TorlerenIni is initialised.
            Configuration = new MigrationConfig(args);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // An empty or absent ini path falls back to the parameterless initialisation.
                if (!String.IsNullOrEmpty(Configuration.IniPath))
                {

                    TorlerenIni.Initialize(Configuration.IniPath);
                }
                else
                {
                    TorlerenIni.Initialize();
                }

                // Configure the application configuration file location to be in the configuration folder
                StringBuilder configPath = new StringBuilder(DiskAid.MAX_PATH);
                // APP_CONFIG_FILE is redirected only when a config folder was returned; otherwise
                // the default file beside the executable stays in use.
                if (DiskAid.GetConfigFolder(configPath, configPath.Capacity) > 0)
                {
                    string configFile = Path.GetFileName(Application.ExecutablePath) + ".config";
                    string configFilePath = Path.Combine(configPath.ToString(), configFile);
                    AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", configFilePath);
                }
                Application.Run(new MainForm());
            }
            catch (Exception e)
            {
                // Any exception escaping setup or the form loop ends the program with a fatal
                // message rather than an unhandled crash.
                UserMessageBox.ShowFatalError(e.Message);
            }
        }
    }
}

using System.Configuration;

namespace Torleren.Platform.Transport
{
    internal sealed class Settings
    {
        public Settings()
        {
        }
        
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
        {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}

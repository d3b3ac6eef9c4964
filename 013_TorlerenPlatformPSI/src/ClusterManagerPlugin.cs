/*
 * Plugin that declares it provides the IClusterManager service; its start and shutdown overrides
 * only run the base DefaultPlugin behaviour and return its result.
 */
using Torleren.Platform.PluginFramework;
using Torleren.Platform.Logging;
using Torleren.Platform.Net;

namespace Torleren.Platform.PSI
{
   [Plugin]
   [ProvidesService(typeof(IClusterManager))]
   public class ClusterManagerPlugin : DefaultPlugin
   {
      #region Public Methods & Fields
      public ClusterManagerPlugin()
         : base()
      {
      }

      #region DefaultPlugin Overrides
      public override bool OnStart()
      {
         bool ret = base.OnStart();

         return ret;
      }

      public override void OnShutdown()
      {
         base.OnShutdown();
      }
      #endregion
      #endregion
   }
}

namespace Torverex.DistributedData.NetCore.Configuration
{
   /// <summary>
   /// Names of configuration sections and keys read before the configuration is built.
   /// </summary>
   public static class ConfigurationConstants
   {
      public const string WebServer = "WebServer";

      public const string IsEnabled = "IsEnabled";
   }
}

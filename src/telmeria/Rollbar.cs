using System;
using System.Collections.Generic;

using Rollbar;


namespace telmeria
{
    /// <summary>
    /// Reports an exception as an error to Rollbar, with the title and the description as custom
    /// data. The access token comes from ROLLBAR_ACCESS_TOKEN and the endpoint from
    /// ROLLBAR_ENDPOINT. Built inside catch blocks, so it never throws: a failure to report is
    /// logged instead.
    /// </summary>
    class Rollbar
    {
        public Rollbar(Exception ex, string title, string description)
        {
            try
            {
                if (!RollbarInfrastructure.Instance.IsInitialized)
                {
                    string token = Environment.GetEnvironmentVariable("ROLLBAR_ACCESS_TOKEN");
                    string endpoint = Environment.GetEnvironmentVariable("ROLLBAR_ENDPOINT") ?? "https://api.rollbar.com/api/1/";

                    RollbarInfrastructureConfig config = new RollbarInfrastructureConfig(token, "production");
                    config.RollbarLoggerConfig.RollbarDestinationOptions.Reconfigure(new RollbarDestinationOptions(token, "production", endpoint));
                    RollbarInfrastructure.Instance.Init(config);

                    // Otherwise the package probes Rollbar's own host and, finding it offline,
                    // sends nothing to the endpoint.
                    RollbarInfrastructure.Instance.ConnectivityMonitor.Disable();
                }

                Dictionary<string, object> custom = new Dictionary<string, object>();
                custom["title"] = title;
                custom["description"] = description;

                RollbarLocator.RollbarInstance.Error(ex, custom);
            }
            catch (Exception report_ex)
            {
                DebugContainer.debug.write_debug("ERROR reporting to Rollbar: " + report_ex.Message);
            }
        }
    }
}

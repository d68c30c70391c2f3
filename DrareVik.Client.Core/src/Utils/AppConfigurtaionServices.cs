/*
 * Holds a static IConfiguration built once, on first use of the type, from appsettings.json in the
 * application's base directory, and reloaded when that file changes.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace DrareVik.Client.Core.Utils
{
    public class AppConfigurtaionServices
    {
        public static IConfiguration Configuration { get; set; }
        static AppConfigurtaionServices()
        {

            // Optional is left unset, so a missing file makes Build throw and the type fails to
            // initialize.
            Configuration = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .Add(new Microsoft.Extensions.Configuration.Json.JsonConfigurationSource
                {
                    Path = "appsettings.json",
                    ReloadOnChange = true
                })
            .Build();
        }
    }
}

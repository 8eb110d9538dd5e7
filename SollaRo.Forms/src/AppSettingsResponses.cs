/*
 * JSON reply shapes for the AppSettings build-number and app-name endpoints, deserialized by
 * SelrorioApiHelper.
 */
using System;

namespace SollaRo
{
    class AppSettingsBuildResponse
    {
        public Guid AppId { get; set; }
        public int BuildNumber { get; set; }
    }

    class AppSettingsAppNameResponse
    {
        public Guid AppId { get; set; }
        public string AppName { get; set; }
    }
}

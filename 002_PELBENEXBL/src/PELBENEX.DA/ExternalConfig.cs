/*
 * Merges a key=value file over the current app settings and installs, through reflection, a
 * configuration system that answers appSettings from the merged copy. Every other section is
 * passed on to the system it wraps. Settings read after it returns, such as the connection strings
 * SQL.GetConnection takes from AppSettings, see the merged values.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PELBENEX.DA
{
    /// <summary>Reads the external configuration file (one "key=value" per line, '#' comments)
    /// into the process's ConfigurationManager.AppSettings.</summary>
    public static class ExternalConfig
    {
        public static bool TryApply(string path)
        {
            // Returns false when the file is absent, leaving the configuration unchanged.
            if (!File.Exists(path))
                return false;
            // Existing settings are copied and file keys override them: A=1 in config and A=2 in
            // the file gives 2.
            var settings = new NameValueCollection(ConfigurationManager.AppSettings);
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                int eq = line.IndexOf('=');
                // A line without '=' (eq -1) or with an empty key (eq 0) throws, and nothing is
                // installed. The split is at the first '=', so cs=Server=x gives key cs and value
                // Server=x.
                if (eq <= 0)
                    throw new FormatException("Línea inválida: " + line);
                settings.Set(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
            // ASP.NET under Mono builds AppSettings anew for each request path, so the settings are
            // handed in through the configuration system itself, for every reader of AppSettings.
            var field = typeof(ConfigurationManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                .First(f => f.FieldType == typeof(IInternalConfigSystem));
            var inner = field.GetValue(null) as IInternalConfigSystem;
            // An existing wrapper is unwrapped first, so repeated calls replace it rather than
            // nest.
            field.SetValue(null, new AppliedConfigSystem((inner as AppliedConfigSystem)?.Inner ?? inner, settings));
            return true;
        }

        class AppliedConfigSystem : IInternalConfigSystem
        {
            internal readonly IInternalConfigSystem Inner;
            readonly NameValueCollection _settings;

            public AppliedConfigSystem(IInternalConfigSystem inner, NameValueCollection settings)
            {
                Inner = inner;
                _settings = settings;
            }

            public object GetSection(string configKey) => configKey == "appSettings" ? _settings : Inner.GetSection(configKey);

            public void RefreshConfig(string sectionName) => Inner.RefreshConfig(sectionName);

            public bool SupportsUserConfig => Inner.SupportsUserConfig;
        }
    }
}

using System;
using System.Configuration;
using System.IO;

namespace PELBENEX.DA
{
    /// <summary>Reads the external configuration file (one "key=value" per line, '#' comments)
    /// into the process's ConfigurationManager.AppSettings.</summary>
    public static class ExternalConfig
    {
        public static bool TryApply(string path)
        {
            if (!File.Exists(path))
                return false;
            var settings = ConfigurationManager.AppSettings;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                int eq = line.IndexOf('=');
                if (eq <= 0)
                    throw new FormatException("Línea inválida: " + line);
                settings.Set(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
            }
            return true;
        }
    }
}

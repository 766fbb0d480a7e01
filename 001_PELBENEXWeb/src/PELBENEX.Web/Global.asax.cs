/*
 * At application start, loads and applies the site's external configuration file through
 * DA.ExternalConfig and stops startup with an exception when applying fails, after appending the
 * error message with a timestamp to a local log file.
 */
using System;
using System.Web;

namespace PELBENEX.Web
{
    public static class WebConfig
    {
        public const string ConfigPath = @"C:\PELBENEX\PELBENEXWebConfiguration.data";

        const string ErrorLog = @"C:\PELBENEX\PELBENEXWeb-config-error.log";

        public static void LoadAndApplyOrThrow()
        {
            try
            {
                // A false result is turned into an exception so the catch below logs it and
                // startup still fails.
                if (!DA.ExternalConfig.TryApply(ConfigPath))
                    throw new System.IO.FileNotFoundException($"Falta el archivo de configuración del sitio: {ConfigPath}");
            }
            catch (Exception ex)
            {
                try
                {
                    System.IO.File.AppendAllText(
                        ErrorLog,
                        "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " +
                        ex.Message + Environment.NewLine);
                }
                catch { }
                // The original exception is rethrown and a failure writing the log is swallowed,
                // so logging can never replace it.
                throw;
            }
        }
    }

    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            WebConfig.LoadAndApplyOrThrow();
        }
    }
}

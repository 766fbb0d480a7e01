using PELBENEX.DA;
using System;

namespace PELBENEX.OCR
{
    /// <summary>
    /// Configuración del proceso OCR: se lee EXCLUSIVAMENTE de archivo externo.
    /// Sin fallback a app.config. Ruta FIJA: C:\PELBENEX\PDIOCRConfiguration.data
    /// </summary>
    public static class OcrConfig
    {
        public const string ConfigPath = @"C:\PELBENEX\PDIOCRConfiguration.data";

        public static bool LoadAndApply()
        {
            try
            {
                if (ExternalConfig.TryApply(ConfigPath))
                    return true;
                Console.Error.WriteLine("[OCR] No se encontró la configuración: " + ConfigPath + ". Coloque PDIOCRConfiguration.data en esa ruta y reintente.");
                return false;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[OCR] Configuración inválida (" + ConfigPath + "): " + ex.Message);
                return false;
            }
        }
    }
}

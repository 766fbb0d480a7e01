/*
 * Two role names, kept as string constants for comparisons in code.
 */
namespace PELBENEX.DA
{
    public static class Constants
    {
        public const string RoleADMIN = "ADMINISTRADOR";
        public const string RoleREAD = "CONSULTA";
    }
}

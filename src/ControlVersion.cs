/*
 * Exposes a test-mode flag, true only when AppSettings TestMode equals "true" exactly.
 */
using System.Configuration;

namespace ZalreDex
{
    class ControlVersion
    {
        public static bool TestMode = ConfigurationManager.AppSettings["TestMode"] == "true";
        public static string VersionFecha = "2026-12-10";
    }
}

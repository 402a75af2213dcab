using System;
using System.Diagnostics;
using System.IO;

namespace ZalreDex.Tests
{
    // Arranca ZalreDex.exe bajo Mono como lo llama el ERP, en una carpeta de trabajo propia.
    static class Programa
    {
        /// <summary>
        /// The test assembly sits four folders below the solution root.
        /// </summary>
        public static readonly string Raiz = Path.GetFullPath(Path.Combine(
            Path.GetDirectoryName(new Uri(typeof(Programa).Assembly.CodeBase).LocalPath), "..", "..", "..", ".."));
        public static readonly string Exe = Path.Combine(Raiz, "bin", "Debug", "net48", "ZalreDex.exe");

        public static string NuevaCarpeta()
        {
            // A new GUID folder per run keeps parallel tests from sharing output files or logs.
            string Carpeta = Path.Combine(Path.GetTempPath(), "zalredex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Carpeta);
            // El programa corre en la carpeta de su instalación, donde están sus plantillas.
            foreach (string Xsl in Directory.GetFiles(Path.GetDirectoryName(Exe), "*.xsl"))
                File.Copy(Xsl, Path.Combine(Carpeta, Path.GetFileName(Xsl)));
            return Carpeta;
        }

        public static int Ejecuta(string Carpeta, out string Salida, params string[] Args)
        {
            return Ejecuta(null, Carpeta, out Salida, Args);
        }

        // Con Lang, el proceso corre con esa cultura (LANG).
        public static int Ejecuta(string Lang, string Carpeta, out string Salida, params string[] Args)
        {
            // Each argument is quoted, so values with spaces and empty strings still arrive as
            // separate arguments.
            ProcessStartInfo Info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", Array.ConvertAll(Args, a => "\"" + a + "\"")));
            Info.WorkingDirectory = Carpeta;
            Info.UseShellExecute = false;
            Info.RedirectStandardOutput = true;
            // MONO_IOMAP=all lets Mono resolve paths whose case or separators differ from the
            // files on disk.
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (Lang != null) Info.EnvironmentVariables["LANG"] = Lang;
            using (Process P = Process.Start(Info))
            {
                // Standard output is read to the end before WaitForExit. Otherwise a full pipe
                // buffer would block the child, and the wait would never return.
                Salida = P.StandardOutput.ReadToEnd();
                P.WaitForExit();
                return P.ExitCode;
            }
        }
    }
}

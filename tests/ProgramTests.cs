/*
 * Checks how ZalreDex.exe fails on bad calls. Too few arguments, or an unknown last argument,
 * print the usage text and exit with 1. A database name naming an unconfigured ODBC source also
 * exits with 1, after it writes the connection error to the output and to ZalreDexVale.log.
 */
using System.IO;
using Xunit;

namespace ZalreDex.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void LlamadaIncompletaODesconocidaMuestraElUso()
        {
            string Carpeta = Programa.NuevaCarpeta();
            string Salida;
            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, "base", "1", "2"));
            Assert.StartsWith("Uso:", Salida);
            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, "base", "1", "2", "3", "4", "999"));
            Assert.StartsWith("Uso:", Salida);
        }

        [Fact]
        public void ValeConOdbcNoConfiguradoTerminaConElErrorDeConexion()
        {
            string Carpeta = Programa.NuevaCarpeta();
            string Salida;
            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, "SAV|NOEXISTE", "1", "100", "1", "AGENTE", "600"));
            Assert.Contains("No se ha podido establecer el ODBC de la Base.Error.No está configurado el ODBC: NOEXISTE", Salida);
            Assert.Contains("No está configurado el ODBC: NOEXISTE", File.ReadAllText(Path.Combine(Carpeta, "ZalreDexVale.log")));
        }
    }
}

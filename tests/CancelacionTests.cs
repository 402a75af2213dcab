/*
 * Runs the program against an invoice, with the last argument choosing the operation: 1 stamps it,
 * 401 cancels it and 501 asks for its SAT status, while 5, 405 and 505 do the same for the
 * document with key 1-2-3-4-20. Each test gets its own folder and database and stamps first
 * wherever the cancellation or query should succeed. It then checks the exit code, the log in the
 * folder, the saved cancellation reply and the SAVFactCFD columns.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ZalreDex.Tests
{
    public class CancelacionTests
    {
        /// <summary>
        /// Reads the whole log, which collects every run made in the folder, so a Contains check
        /// also passes on a line written by an earlier run.
        /// </summary>
        static string Log(string Carpeta) { return File.ReadAllText(Path.Combine(Carpeta, "ZalreDex.log")); }

        [Fact]
        public void CancelaUnaFacturaYLaVuelveAPedir()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva("savcancela", Carpeta);
            // Stamping comes first; without it the cancellation fails, as
            // DocumentoSinTimbreTerminaConUno shows.
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "1"));

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "401"));
            // Single requires exactly one reply file ending in SCanc.xml, and that reply must
            // carry status 201.
            Assert.Contains("<EstatusUUID>201</EstatusUUID>", File.ReadAllText(Directory.GetFiles(Carpeta, "*SCanc.xml").Single()));
            Assert.Contains("Tipo:401.201-El folio se ha cancelado con éxito.", Log(Carpeta));
            // Consulta returns object arrays, so both columns must come back as strings for the
            // equality to hold.
            Assert.Equal(new object[] { "Solicitud de cancelación recibida", "Cancelado" },
                B.Consulta("SELECT SolicitudCancelacionSAT, EstatusCancelacionSAT FROM SAVFactCFD")[0]);

            // Cancelling again still ends with 0; the repeat is reported as status 202 in the log
            // rather than as a failure.
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "401"));
            Assert.Contains("Tipo:401.202-El CFDI ya había sido cancelado previamente.", Log(Carpeta));
        }

        [Fact]
        public void EstatusDeUnaFacturaVigenteYCancelada()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva("savestatus", Carpeta);
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "1"));

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "501"));
            Assert.Contains("Tipo:501.Estatus SAT: Vigente", Log(Carpeta));
            // The status query is repeated after the cancellation, so the log ends up holding both
            // the Vigente line and the Cancelado line.
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "401"));
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "501"));
            Assert.Contains("Tipo:501.Estatus SAT: Cancelado", Log(Carpeta));
        }

        [Fact]
        public void DevolucionSeBuscaPorSuClave()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva("savcanceladev", Carpeta);
            Factura.Documentos(B);
            // The return document is stamped with operation 5, then cancelled with 405 and queried
            // with 505, always by the key 1-2-3-4-20.
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1-2-3-4-20", "ADMIN", Factura.Clave, "5"));

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1-2-3-4-20", "ADMIN", Factura.Clave, "405"));
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1-2-3-4-20", "ADMIN", Factura.Clave, "505"));
            Assert.Contains("Tipo:405.201-El folio se ha cancelado con éxito.", Log(Carpeta));
            Assert.Contains("Tipo:505.Estatus SAT: Cancelado", Log(Carpeta));
        }

        [Fact]
        public void DocumentoSinTimbreTerminaConUno()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva("savsintimbre", Carpeta);

            // With no stamping run before, the cancellation and the status query both end with
            // exit code 1.
            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "401"));
            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "501"));
            Assert.Contains("Tipo:401.Error al Buscar el Folio a cancelar.", Log(Carpeta));
        }
    }
}

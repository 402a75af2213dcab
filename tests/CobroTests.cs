/*
 * Checks the stamping of a multiple payment (operation 201) and its SAT status query (204).
 * BaseConCobro prepares a database with FTP upload settings and a payment, with or without related
 * payments. The first test then reads the written XML, the QR image, the updated rows and the
 * uploaded copy. Without related payments the run must stop with exit code 1 before any
 * SAVFactCobMCFD row is written.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace ZalreDex.Tests
{
    public class CobroTests
    {
        static Base BaseConCobro(string Nombre, string Carpeta, bool ConCobros)
        {
            Base B = Factura.Nueva(Nombre, Carpeta);
            B.Ejecuta("UPDATE SAVParam SET FTPHost = '127.0.0.1', FTPUsername = 'sav', FTPPassword = 'sav123', FTPDirectorioEnviados = 'ftp://127.0.0.1:2121/enviados'");
            Factura.Cobro(B, Carpeta, ConCobros);
            return B;
        }

        [Fact]
        public void TimbraElCobroConCompensacionYLoEnviaPorFtp()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = BaseConCobro("savcobro", Carpeta, true);
            // El cobro 1 de otra serie, ya timbrado.
            B.Ejecuta("INSERT INTO SAVFactCobMCFD (Serie, CobroMultiple, CobroCFD, NombreCFD, FechaAlta) VALUES ('B', 1, 9, 'EKU9003173C9_COB_B000009_20261205', '2026-12-05')");
            File.WriteAllText(Path.Combine(Carpeta, "EnvioFTP.txt"), "FTP");
            File.WriteAllText(Path.Combine(Carpeta, "ReemplazoPago10.txt"), "");

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "201"));

            // Despite the series B row inserted above with CobroCFD 9, series A keeps its own
            // numbering: A000001 in this name and CobroCFD 3 below.
            string Nombre = "EKU9003173C9_COB_A000001_20261206";
            string Texto = File.ReadAllText(Path.Combine(Carpeta, Nombre + ".xml"));
            Assert.Contains("<pago10:Pagos Version=\"1.0\">", Texto);
            XmlDocument Xml = new XmlDocument();
            Xml.LoadXml(Texto);
            // Type P and currency XXX are what CFDI 3.3 requires of a receipt that carries the
            // Pagos complement.
            Assert.Equal(new[] { "P", "XXX" }, new[] { Xml.DocumentElement.GetAttribute("TipoDeComprobante"), Xml.DocumentElement.GetAttribute("Moneda") });
            Assert.Equal("84111506", ((XmlElement)Xml.GetElementsByTagName("cfdi:Concepto")[0]).GetAttribute("ClaveProdServ"));
            XmlElement[] Pagos = Xml.GetElementsByTagName("pago10:Pago").Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "03", "17" }, Pagos.Select(p => p.GetAttribute("FormaDePagoP")));
            // Each string is ImpSaldoAnt|ImpPagado|ImpSaldoInsoluto of one document paid by the
            // first payment, and each remaining balance is the earlier one less the amount paid:
            // 1360.00 - 900.00 = 460.00 and 580.00 - 500.00 = 80.00.
            Assert.Equal(new[] { "1360.00|900.00|460.00", "580.00|500.00|80.00" }, Pagos[0].ChildNodes.Cast<XmlElement>()
                .Select(d => d.GetAttribute("ImpSaldoAnt") + "|" + d.GetAttribute("ImpPagado") + "|" + d.GetAttribute("ImpSaldoInsoluto")));
            string Uuid = ((XmlElement)Xml.GetElementsByTagName("tfd:TimbreFiscalDigital")[0]).GetAttribute("UUID");
            Assert.True(File.Exists(Path.Combine(Carpeta, Uuid + ".jpg")));
            Assert.Equal(Uuid, B.Consulta("SELECT TimbradoFolioFiscal FROM SAVFactCobMCFD WHERE Serie = 'A' AND CobroMultiple = 1")[0][0]);
            // Array elements are compared together with their types, so CobroCFD must come back as
            // the string "3", while FolioFacturaC below must be the int 3.
            Assert.Equal(new object[] { Uuid, "A", "3" }, B.Consulta("SELECT UUID, SerieCFD, CobroCFD FROM SAVFactCobM")[0]);
            Assert.Equal(3, B.Consulta("SELECT FolioFacturaC FROM SAVFactSerie")[0][0]);
            Assert.Contains(Uuid, File.ReadAllText("/tmp/zalredex/ftp/enviados/" + Nombre));

            // Operation 204 queries the SAT status of the payment just stamped.
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "204"));
            Assert.Contains("Tipo:204.Estatus SAT: Vigente", File.ReadAllText(Path.Combine(Carpeta, "ZalreDex.log")));
        }

        [Fact]
        public void CobroSinPagosRelacionados()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = BaseConCobro("savcobrovacio", Carpeta, false);

            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "201"));

            Assert.Contains("No existen Cobros relacionados en el Cobro Múltiple.1", Salida);
            // The empty table shows that the run stopped before recording anything.
            Assert.Empty(B.Consulta("SELECT * FROM SAVFactCobMCFD"));
        }
    }
}

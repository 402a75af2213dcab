using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace ZalreDex.Tests
{
    public class CobroTests
    {
        // El cobro múltiple 1 de A-1 y A-2, ya timbradas como pago en parcialidades.
        static Base BaseConCobro(string Nombre, string Carpeta, bool ConCobros)
        {
            string Salida;
            Base B = Factura.Nueva(Nombre, Carpeta);
            B.Ejecuta("UPDATE SAVFactC SET MetodoDePago = 'PPD', FormaDePago = '99'");
            B.Ejecuta("INSERT INTO SAVFactC (Serie, NumFac, Fecha, FechaAltaHora, Cliente, SubTotal1, Iva, Total, FormaDePago, MetodoDePago, UsoCFDI) " +
                "VALUES ('A', 2, '2026-12-01', '2026-12-01 12:00:00', 'C001', 500, 80, 580, '99', 'PPD', 'G03')");
            B.Ejecuta("INSERT INTO SAVFactD (Serie, NumFac, Orden, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva) VALUES ('A', 2, 1, 'LAP-100', 'COMPUTADORA', 'PIEZA', 1, 500, 16)");
            B.Ejecuta("UPDATE SAVParam SET FTPHost = '127.0.0.1', FTPUsername = 'sav', FTPPassword = 'sav123', FTPDirectorioEnviados = 'ftp://127.0.0.1:2121/enviados'");
            B.Ejecuta("INSERT INTO SAVFactCobM (Serie, CobroMultiple, Cliente, Fecha, FechaAlta, Hora, Capturo, FormadePago, Monto, Compensacion, NumOperacion) " +
                "VALUES ('A', 1, 'C001', '2026-12-06', '2026-12-06', '2026-12-06 13:00:00', 'ADMIN', '03', 1500, 100, 'TRF-001')");
            if (!ConCobros) return B;
            foreach (string NumFac in new[] { "1", "2" })
                Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", NumFac, "ADMIN", Factura.Clave, "1"));
            B.Ejecuta("INSERT INTO SAVFactCob (Serie, NumFac, Cobro, CobroMultiple, Cliente, Fecha, Monto, SaldoAnterior, SaldoPendiente) VALUES ('A', 1, 1, 1, 'C001', '2026-12-06', 1000, 1360, 360)");
            B.Ejecuta("INSERT INTO SAVFactCob (Serie, NumFac, Cobro, CobroMultiple, Cliente, Fecha, Monto, SaldoAnterior, SaldoPendiente) VALUES ('A', 2, 2, 1, 'C001', '2026-12-06', 500, 580, 80)");
            return B;
        }

        [Fact]
        public void TimbraElCobroConCompensacionYLoEnviaPorFtp()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = BaseConCobro("savcobro", Carpeta, true);
            File.WriteAllText(Path.Combine(Carpeta, "EnvioFTP.txt"), "FTP");
            File.WriteAllText(Path.Combine(Carpeta, "ReemplazoPago10.txt"), "");

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "201"));

            string Nombre = "EKU9003173C9_COB_A000001_20261206";
            string Texto = File.ReadAllText(Path.Combine(Carpeta, Nombre + ".xml"));
            Assert.Contains("<pago10:Pagos Version=\"1.0\">", Texto);
            XmlDocument Xml = new XmlDocument();
            Xml.LoadXml(Texto);
            Assert.Equal(new[] { "P", "XXX" }, new[] { Xml.DocumentElement.GetAttribute("TipoDeComprobante"), Xml.DocumentElement.GetAttribute("Moneda") });
            Assert.Equal("84111506", ((XmlElement)Xml.GetElementsByTagName("cfdi:Concepto")[0]).GetAttribute("ClaveProdServ"));
            XmlElement[] Pagos = Xml.GetElementsByTagName("pago10:Pago").Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "03", "17" }, Pagos.Select(p => p.GetAttribute("FormaDePagoP")));
            Assert.Equal(new[] { "1360.00|900.00|460.00", "580.00|500.00|80.00" }, Pagos[0].ChildNodes.Cast<XmlElement>()
                .Select(d => d.GetAttribute("ImpSaldoAnt") + "|" + d.GetAttribute("ImpPagado") + "|" + d.GetAttribute("ImpSaldoInsoluto")));
            string Uuid = ((XmlElement)Xml.GetElementsByTagName("tfd:TimbreFiscalDigital")[0]).GetAttribute("UUID");
            Assert.True(File.Exists(Path.Combine(Carpeta, Uuid + ".jpg")));
            Assert.Equal(Uuid, B.Consulta("SELECT TimbradoFolioFiscal FROM SAVFactCobMCFD WHERE CobroMultiple = 1")[0][0]);
            Assert.Equal(new object[] { Uuid, "A", "3" }, B.Consulta("SELECT UUID, SerieCFD, CobroCFD FROM SAVFactCobM")[0]);
            Assert.Equal(3, B.Consulta("SELECT FolioFacturaC FROM SAVFactSerie")[0][0]);
            Assert.Contains(Uuid, File.ReadAllText("/tmp/zalredex/ftp/enviados/" + Nombre));
        }

        [Fact]
        public void CobroSinPagosRelacionados()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = BaseConCobro("savcobrovacio", Carpeta, false);

            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "201"));

            Assert.Contains("No existen Cobros relacionados en el Cobro Múltiple.1", Salida);
            Assert.Empty(B.Consulta("SELECT * FROM SAVFactCobMCFD"));
        }
    }
}

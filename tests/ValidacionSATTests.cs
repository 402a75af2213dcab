/*
 * Checks the validation of documents received from a provider. Factura.Nueva seeds a provider
 * database where PRO010101AB1 issues to the default company, and ZalreDex.exe stamps the document
 * there. The resulting XML is copied into a second, company database, and the program is run with
 * 100, 101 or 102. The tests then read the validity, the status and, for invoices and payments,
 * the total stored on the row that names the file.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ZalreDex.Tests
{
    // Los CFDI del proveedor PRO010101AB1 a la empresa EKU9003173C9 se timbran con su propio CSD en su propia base.
    public class ValidacionSATTests
    {
        const string Proveedor = "PRO010101AB1";

        /// <summary>
        /// For Tipo 4, Documentos seeds the documents first. For 201, Cobro stamps the invoices and
        /// adds the payment with zero compensation. Single requires exactly one XML with the
        /// prefix.
        /// </summary>
        static string Timbra(string Nombre, string Documento, string Tipo, string Prefijo)
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva(Nombre, Carpeta, Proveedor, Proveedor, Factura.Rfc);
            if (Tipo == "4") Factura.Documentos(B);
            if (Tipo == "201") Factura.Cobro(B, Carpeta, true, 0);
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", Documento, "ADMIN", Factura.Clave, Tipo));
            return Directory.GetFiles(Carpeta, Proveedor + "_" + Prefijo + "_*.xml").Single();
        }

        static Base Recepcion(string Nombre, string Carpeta, decimal Total)
        {
            // The provider base gets a trailing p so it does not clash with the company base.
            // FacturaElectronica names the copied file without its extension.
            File.Copy(Timbra(Nombre + "p", "1", "1", "FAC"), Path.Combine(Carpeta, "FACPROV.xml"));
            Base B = Factura.Nueva(Nombre, Carpeta);
            B.Ejecuta("INSERT INTO SAVProveedor (Clave) VALUES ('P01')");
            B.Ejecuta("INSERT INTO SAVRecC (Serie, NumRec, Proveedor, RFC, Total, FacturaElectronica) VALUES ('A', 5, 'P01', @p0, @p1, 'FACPROV')", Proveedor, Total);
            return B;
        }

        [Fact]
        public void RecepcionConFacturaVigente()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Recepcion("savrecepcion", Carpeta, 1360);

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "5", "", "", "100"));

            object[] Fila = B.Consulta("SELECT FacturaElectronicaValida, FacturaElectronicaEstatus, TimbradoFolioFiscal, FacturaElectronicaTotal FROM SAVRecC")[0];
            Assert.Equal(new object[] { 1, "Vigente" }, Fila.Take(2));
            // The stored folio fiscal must be the copied file's UUID, and FacturaElectronicaTotal
            // holds its total as a double.
            Assert.Contains("UUID=\"" + Fila[2] + "\"", File.ReadAllText(Path.Combine(Carpeta, "FACPROV.xml")));
            Assert.Equal(1360.0, Fila[3]);
        }

        [Fact]
        public void RecepcionFueraDeLaTolerancia()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            // A total of 1300 differs from the XML's 1360 under ValidaXMLTolerancia 1, so the run
            // exits with 1 and leaves the row unmarked.
            Base B = Recepcion("savrecepciontol", Carpeta, 1300);

            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "5", "", "", "100"));

            Assert.Contains("El archivo xml no corresponde con la Recepción-Tolerancia.", File.ReadAllText(Path.Combine(Carpeta, "ZalreDex.log")));
            Assert.Equal(new object[] { 0, "", "" }, B.Consulta("SELECT FacturaElectronicaValida, FacturaElectronicaEstatus, TimbradoFolioFiscal FROM SAVRecC")[0]);
        }

        [Fact]
        public void NotaDeCreditoDelProveedor()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            // Credit note 7 is stamped in the provider base with the total of 316 that SAVNCredP
            // repeats.
            File.Copy(Timbra("savncpp", "7", "4", "NCRED"), Path.Combine(Carpeta, "NCPROV.xml"));
            Base B = Factura.Nueva("savncp", Carpeta);
            B.Ejecuta("INSERT INTO SAVNCredP (Serie, NCredito, Proveedor, RFC, Total, NCreditoElectronica) VALUES ('A', 9, 'P01', @p0, 316, 'NCPROV')", Proveedor);

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "9", "", "", "101"));

            Assert.Equal(new object[] { 1, "Vigente" }, B.Consulta("SELECT NCreditoElectronicaValida, NCreditoElectronicaEstatus FROM SAVNCredP")[0]);
        }

        [Fact]
        public void ComplementoDePagoDelProveedor()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            // The file goes into a year and month subfolder matching the cheque's date, which
            // pairs with DirectorioCPMElectronicaAgeMes = 1.
            Directory.CreateDirectory(Path.Combine(Carpeta, "2026", "12"));
            File.Copy(Timbra("savcpmp", "1", "201", "COB"), Path.Combine(Carpeta, "2026", "12", "CPMPROV.xml"));
            Base B = Factura.Nueva("savcpm", Carpeta);
            B.Ejecuta("UPDATE SAVParam SET DirectorioCPMElectronica = @p0, DirectorioCPMElectronicaAgeMes = 1", Carpeta);
            B.Ejecuta("INSERT INTO SAVCheqPM (Proveedor, Banco, Chequera, CCH, Fecha, RFC, Total, FacturaElectronica) VALUES ('P01', 'BNX', 'CH1', '77', '2026-12-06', @p0, 1500, 'CPMPROV')", Proveedor);

            // The cheque is identified by provider, bank, chequebook and CCH. Its Total of 1500
            // equals the payment's Monto.
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "P01", "BNX", "CH1", "77", "102", "ADMIN"));

            object[] Fila = B.Consulta("SELECT FacturaElectronicaValida, FacturaElectronicaEstatus, FacturaElectronicaTotal FROM SAVCheqPM")[0];
            Assert.Equal(new object[] { 1, "Vigente", 1500.0 }, Fila);
        }
    }
}

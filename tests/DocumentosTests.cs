/*
 * Stamps each kind of document and checks both its XML and the rows the program updates. Timbra
 * prepares a fresh folder and database and runs the given operation (2 sale, 3 daily invoice, 4
 * credit note, 5 return). It then loads the one XML written and checks the PDF, the QR image and
 * the product keys, after which each test checks its own fields. The IEPS test sets up its run by
 * hand because it turns the breakdown off and checks tax rates instead.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace ZalreDex.Tests
{
    public class DocumentosTests
    {
        // Timbra el documento, para un cliente con código de modelo, y devuelve su XML, ya revisado que tiene
        // timbre, PDF y QR, y que sus conceptos llevan la clave SAT del producto (la factura diaria es global).
        static XmlDocument Timbra(string Base, string Documento, string Tipo, string Prefijo, out Base B, params string[] Antes)
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            B = Factura.Nueva(Base, Carpeta);
            Factura.Documentos(B);
            // Every client gets CodigoModelo and LAP-100 gets model MOD-LAP;
            // NotaDeCreditoRelacionada then finds that product's concept by NoIdentificacion
            // MOD-LAP.
            B.Ejecuta("UPDATE SAVCliente SET CodigoModelo = 1");
            B.Ejecuta("UPDATE SAVProducto SET Modelo = 'MOD-LAP' WHERE Codigo = 'LAP-100'");
            // The extra statements run after the shared setup and before the program, so they can
            // change the seeded documents.
            foreach (string Sql in Antes) B.Ejecuta(Sql);
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", Documento, "ADMIN", Factura.Clave, Tipo));
            // The wildcard covers the end of the file name; Single fails if the run wrote no
            // matching file or more than one.
            string Archivo = Directory.GetFiles(Carpeta, "EKU9003173C9_" + Prefijo + "_A000001_*.xml").Single();
            XmlDocument Xml = new XmlDocument();
            Xml.Load(Archivo);
            string Uuid = ((XmlElement)Xml.GetElementsByTagName("tfd:TimbreFiscalDigital")[0]).GetAttribute("UUID");
            // The PDF takes the XML's name, while the QR image is named by the UUID.
            Assert.True(File.Exists(Archivo.Replace(".xml", ".pdf")));
            Assert.True(File.Exists(Path.Combine(Carpeta, Uuid + ".jpg")));
            // The daily invoice (operation 3) must carry 01010101 on both concepts, and the other
            // documents must carry the products' own keys, sorted so that their order in the XML
            // does not matter.
            Assert.Equal(Tipo == "3" ? new[] { "01010101", "01010101" } : new[] { "43211503", "55101500" },
                Xml.GetElementsByTagName("cfdi:Concepto").Cast<XmlElement>().Select(c => c.GetAttribute("ClaveProdServ")).OrderBy(c => c));
            return Xml;
        }

        static string Uuid(XmlDocument Xml) { return ((XmlElement)Xml.GetElementsByTagName("tfd:TimbreFiscalDigital")[0]).GetAttribute("UUID"); }

        [Fact]
        public void VentaDeMostrador()
        {
            Base B;
            XmlDocument Xml = Timbra("savventa", "1-2-3-4-10", "2", "VTA", out B);
            Assert.Equal("I", Xml.DocumentElement.GetAttribute("TipoDeComprobante"));
            Assert.Equal(Uuid(Xml), B.Consulta("SELECT TimbradoFolioFiscal FROM SAVVtaCFD WHERE Venta = 10")[0][0]);
            Assert.Equal(new object[] { "A", "1" }, B.Consulta("SELECT SerieCFD, FacturaCFD FROM SAVVtaC")[0]);
        }

        [Fact]
        public void FacturaDiariaConDesglose()
        {
            Base B;
            XmlDocument Xml = Timbra("savdiaria", "50", "3", "FACGV", out B);
            Assert.Equal("1360.00", Xml.DocumentElement.GetAttribute("Total"));
            Assert.Equal(Uuid(Xml), B.Consulta("SELECT TimbradoFolioFiscal FROM SAVFactC1CFD WHERE NumFac = 50")[0][0]);
            // Decimal equality ignores scale, so a TotalUUID read back as 1360.00 still equals
            // 1360m, whereas the XML Total is text and must show two decimals.
            Assert.Equal(new object[] { Uuid(Xml), 1360m }, B.Consulta("SELECT UUID, TotalUUID FROM SAVFactC1")[0]);
        }

        [Fact]
        public void FacturaDiariaSinDesgloseConIepsFraccionario()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva("savdiariaieps", Carpeta);
            Factura.Documentos(B);
            B.Ejecuta("UPDATE SAVParam SET FacturaDiariaDesglose = 0");
            // With SubTotal 1000 and IEPS 265 the rate is 265 / 1000 = 0.265, not a whole percent,
            // and the Total of 1265 is 1000 + 265 with no VAT.
            B.Ejecuta("UPDATE SAVFactC1 SET SubTotal = 1000, IEPS = 265, Iva = 0, Total = 1265");

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "50", "ADMIN", Factura.Clave, "3"));

            XmlDocument Xml = new XmlDocument();
            Xml.Load(Directory.GetFiles(Carpeta, "EKU9003173C9_FACGV_*.xml").Single());
            // GetElementsByTagName finds the Traslado elements of the concepts and of the totals
            // alike, and each must give the rate with three decimals.
            Assert.All(Xml.GetElementsByTagName("cfdi:Traslado").Cast<XmlElement>(), t => Assert.Equal("0.265", t.GetAttribute("TasaOCuota")));
        }

        [Fact]
        public void NotaDeCreditoRelacionada()
        {
            Base B;
            // Both discounts are 10%; 19.00 matches applying them one after the other on a line of
            // 100.00 (10.00, then 9.00 of the 90.00 left), where adding the percentages would give
            // 20.00.
            XmlDocument Xml = Timbra("savnota", "7", "4", "NCRED", out B, "UPDATE SAVNCredDet SET PorcDesc = 10, PorcDesc2 = 10 WHERE Producto = 'LAP-100'");
            Assert.Equal("E", Xml.DocumentElement.GetAttribute("TipoDeComprobante"));
            Assert.Equal("19.00", Xml.GetElementsByTagName("cfdi:Concepto").Cast<XmlElement>().Single(c => c.GetAttribute("NoIdentificacion") == "MOD-LAP").GetAttribute("Descuento"));
            XmlElement Relacionados = (XmlElement)Xml.GetElementsByTagName("cfdi:CfdiRelacionados")[0];
            // The note is related to an earlier CFDI through TipoRelacion 03 and the UUID that the
            // setup stored for that CFDI.
            Assert.Equal("03", Relacionados.GetAttribute("TipoRelacion"));
            Assert.Equal("11111111-2222-3333-4444-555555555555", ((XmlElement)Relacionados.FirstChild).GetAttribute("UUID"));
            Assert.Equal(Uuid(Xml), B.Consulta("SELECT TimbradoFolioFiscal FROM SAVNCredCFD WHERE NCredito = 7")[0][0]);
            Assert.Equal(new object[] { Uuid(Xml), "1" }, B.Consulta("SELECT UUID, NCreditoCFD FROM SAVNCred")[0]);
        }

        [Fact]
        public void DevolucionRelacionadaConSuVenta()
        {
            Base B;
            XmlDocument Xml = Timbra("savdevolucion", "1-2-3-4-20", "5", "DEV", out B);
            Assert.Equal("E", Xml.DocumentElement.GetAttribute("TipoDeComprobante"));
            Assert.Equal("AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE", ((XmlElement)Xml.GetElementsByTagName("cfdi:CfdiRelacionado")[0]).GetAttribute("UUID"));
            Assert.Equal(Uuid(Xml), B.Consulta("SELECT TimbradoFolioFiscal FROM SAVDevCFD WHERE Devolucion = 20")[0][0]);
            // SerieCFD and NCreditoCFD come back as strings, so the expected folio is "1" rather
            // than 1.
            Assert.Equal(new object[] { "A", "1" }, B.Consulta("SELECT SerieCFD, NCreditoCFD FROM SAVDevC")[0]);
        }
    }
}

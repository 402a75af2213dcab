/*
 * Runs ZalreDex.exe on invoice A-1 from Factura.Nueva, with the key password and 1 as the last
 * argument. It then checks the stamped result: the XML and PDF in the test folder, the rows in
 * SAVFactCFD, SAVFactC and SAVFactSerie, and the log. Each test first alters the seeded rows to
 * reach one case, such as an addenda, IEPS, withholding under a comma-decimal culture, a wrong
 * password, a mismatched certificate or a stamp whose record was lost.
 */
using System.IO;
using System.Linq;
using System.Xml;
using UglyToad.PdfPig;
using Xunit;

namespace ZalreDex.Tests
{
    public class FacturacionTests
    {
        /// <summary>
        /// This is the base name the program gives the XML and PDF of A-1 under the default issuer.
        /// </summary>
        const string Nombre = "EKU9003173C9_FAC_A000001_20261201";

        // Timbra la factura A-1 de una base nueva, tras los cambios dados, con la cultura Lang si no es null, y devuelve su XML.
        static XmlDocument Timbra(string Lang, string Base, params string[] Antes)
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva(Base, Carpeta);
            foreach (string Sql in Antes) B.Ejecuta(Sql);
            // A non-null Lang reaches the process as LANG, so the program's culture-dependent
            // formatting can be tested.
            Assert.Equal(0, Programa.Ejecuta(Lang, Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "1"));
            XmlDocument Xml = new XmlDocument();
            Xml.Load(Path.Combine(Carpeta, Nombre + ".xml"));
            return Xml;
        }

        [Fact]
        public void TimbraUnaFacturaYLaRegistra()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva("savfactura", Carpeta);
            // The client type and classification feed the PDF line checked below. The product
            // model replaces the product code in the XML.
            B.Ejecuta("UPDATE SAVCliente SET TipoCliente = 'MAYORISTA', ClasificacionCliente = 'ORO', CodigoModelo = 1");
            B.Ejecuta("UPDATE SAVProducto SET Modelo = 'MOD-LAP' WHERE Codigo = 'LAP-100'");

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "1"));

            XmlDocument Xml = new XmlDocument();
            Xml.Load(Path.Combine(Carpeta, Nombre + ".xml"));
            XmlNamespaceManager Ns = new XmlNamespaceManager(Xml.NameTable);
            Ns.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            Ns.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            XmlElement Comprobante = Xml.DocumentElement;
            Assert.Equal("1360.00", Comprobante.GetAttribute("Total"));
            Assert.Equal("30001000000500003416", Comprobante.GetAttribute("NoCertificado"));
            Assert.Equal(new[] { "0.160000", "0.000000" }, Xml.SelectNodes("//cfdi:Concepto/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado/@TasaOCuota", Ns).Cast<XmlNode>().Select(n => n.Value));
            // NoIdentificacion takes the model where the product has one (MOD-LAP) and the code
            // otherwise (LIB-200). ClaveProdServ comes from CodigoSAT.
            Assert.Equal(new[] { "MOD-LAP|43211503", "LIB-200|55101500" }, Xml.SelectNodes("//cfdi:Concepto", Ns).Cast<XmlElement>().Select(c => c.GetAttribute("NoIdentificacion") + "|" + c.GetAttribute("ClaveProdServ")));
            Assert.Null(Xml.SelectSingleNode("//cfdi:Addenda", Ns));
            string Uuid = Xml.SelectSingleNode("//tfd:TimbreFiscalDigital/@UUID", Ns).Value;
            using (PdfDocument Pdf = PdfDocument.Open(Path.Combine(Carpeta, Nombre + ".pdf")))
                Assert.Matches("Receptor: C001 .*Cliente: MAYORISTA ORO", Pdf.GetPage(1).Text);
            Assert.True(File.Exists(Path.Combine(Carpeta, Uuid + ".jpg")));

            object[] Cfd = B.Consulta("SELECT TimbradoFolioFiscal, CFDSelloDigital, CFDCadenaOriginal, TimbradoCodigoQR, FacturaTotal FROM SAVFactCFD WHERE Serie = 'A' AND NumFac = 1")[0];
            Assert.Equal(Uuid, Cfd[0]);
            Assert.Equal(Comprobante.GetAttribute("Sello"), Cfd[1]);
            // The stored original chain belongs to the digital stamp. It opens with version 1.1
            // and the UUID, and closes with the fixed RFC shown, the invoice seal and the SAT
            // certificate number.
            Assert.StartsWith("||1.1|" + Uuid + "|", (string)Cfd[2]);
            Assert.EndsWith("|SPR190613I52|" + Comprobante.GetAttribute("Sello") + "|" + Xml.SelectSingleNode("//tfd:TimbreFiscalDigital/@NoCertificadoSAT", Ns).Value + "||", (string)Cfd[2]);
            Assert.NotEmpty((byte[])Cfd[3]);
            Assert.Equal(1360m, Cfd[4]);
            Assert.Equal(new object[] { Uuid, "A", "1" }, B.Consulta("SELECT UUID, SerieCFD, FacturaCFD FROM SAVFactC")[0]);
            // A successful stamp advances the series counter from 0 to 1.
            Assert.Equal(1, B.Consulta("SELECT FolioFacturaC FROM SAVFactSerie")[0][0]);
        }

        [Fact]
        public void ClienteConAddendaWhirlpool()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva("savfacturaaddenda", Carpeta);
            // Addenda 5, with the client's auxiliary code and the order number from OrdCompra,
            // must produce the detallista element. The accented name checks that non-ASCII text is
            // written unchanged.
            B.Ejecuta("UPDATE SAVCliente SET Addenda = '5', Auxiliar1A = '7504000000001', Nombre = 'CAMPAÑA ÁGUILA SA DE CV'");
            B.Ejecuta("UPDATE SAVFactC SET OrdCompra = 'OC-555'");

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "1"));

            string Xml = File.ReadAllText(Path.Combine(Carpeta, Nombre + ".xml"));
            Assert.Contains("<detallista:detallista", Xml);
            Assert.Contains(">OC-555</detallista:referenceIdentification>", Xml);
            Assert.Contains("Nombre=\"CAMPAÑA ÁGUILA SA DE CV\"", Xml);
            // The XML stored in SAVFactCFD must be the same text as the file.
            Assert.Equal(Xml, B.Consulta("SELECT CFDXML FROM SAVFactCFD")[0][0]);
        }

        [Fact]
        public void ClienteConAddendaQualelio()
        {
            // The ampersands and angle brackets read back as plain text through InnerText only if
            // the program escaped them when it wrote the addenda.
            XmlDocument Xml = Timbra(null, "savfacturaqualelio",
                "UPDATE SAVCliente SET Addenda = '1', RadioBeep = 'TIENDA A&B', CredencialElector = 'CALLE <1>'",
                "UPDATE SAVFactD SET Nombre = 'LIBROS & CUADERNOS' WHERE Orden = 2");

            Assert.Equal(new[] { "TIENDA A&B", "CALLE <1>" }, new[] { "name", "streetAddressOne" }.Select(e => Xml.GetElementsByTagName(e)[0].InnerText));
            Assert.Contains("LIBROS & CUADERNOS", Xml.GetElementsByTagName("longText").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void IepsSinDesgloseEntraEnElValorUnitario()
        {
            // IEPS is folded into the unit price: 500 × 1.08 gives 540, and 2 × 540 gives an
            // Importe of 1080.
            XmlDocument Xml = Timbra(null, "savfacturaieps", "UPDATE SAVFactD SET IepsPorc = 8 WHERE Orden = 1");

            XmlElement Concepto = (XmlElement)Xml.GetElementsByTagName("cfdi:Concepto")[0];
            Assert.Equal(new[] { "2.0000", "540.0000", "1080.0000" }, new[] { "Cantidad", "ValorUnitario", "Importe" }.Select(a => Concepto.GetAttribute(a)));
        }

        [Fact]
        public void RetencionConComaDecimalEnLaCultura()
        {
            // es_ES writes decimals with a comma, yet both 4 % withholdings must appear as
            // 0.040000.
            XmlDocument Xml = Timbra("es_ES.UTF-8", "savfacturaretencion", "UPDATE SAVFactD SET PorcIvaRetencion = 4");

            Assert.Equal(new[] { "0.040000", "0.040000" }, Xml.GetElementsByTagName("cfdi:Retencion").Cast<XmlElement>().Select(r => r.GetAttribute("TasaOCuota")));
        }

        [Fact]
        public void ClaveDelCertificadoEquivocada()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva("savfacturaclave", Carpeta);

            // A wrong key password fails before anything is stamped: exit code 1, the certificate
            // error at the start of the output, and no SAVFactCFD row.
            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", "otraclave", "1"));

            Assert.StartsWith("Error al Leer el Certificado.", Salida);
            Assert.Empty(B.Consulta("SELECT * FROM SAVFactCFD"));
        }

        [Fact]
        public void RechazoDelPacSeExplicaConElCatalogoDeErrores()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            // The certificate goes to AAA010101AAA while the series keeps the default issuer, so
            // the seal is rejected. The CATALOGOSAT row registers the error catalog service, so
            // code 303 can be shown with its text.
            Base B = Factura.Nueva("savfacturarechazo", Carpeta, "AAA010101AAA");
            B.Ejecuta("INSERT INTO SAVWebservice (Nombre, URL, Username, Password, Auxiliar1A) VALUES ('CATALOGOSAT', 'http://127.0.0.1:8088/WebServiceVale.asmx', 'sav', 'sav123', 'SAV71')");

            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "1"));

            Assert.Contains("303: Sello no corresponde a emisor.", Salida);
            Assert.Contains("Codigo=303", File.ReadAllText(Path.Combine(Carpeta, "ZalreDex.log")));
            // A rejected stamp leaves the series counter at 0.
            Assert.Equal(0, B.Consulta("SELECT FolioFacturaC FROM SAVFactSerie")[0][0]);
        }

        [Fact]
        public void FacturaTimbradaSinRegistrarSeRecuperaDelPac()
        {
            string Carpeta = Programa.NuevaCarpeta(), Salida;
            Base B = Factura.Nueva("savfacturarecupera", Carpeta);
            // An empty SerieC shows up as the empty SerieCFD in the recovered record.
            B.Ejecuta("UPDATE SAVFactSerie SET SerieC = ''");
            // A 10 % discount on the first line gives 1000 − 100 + 200 = 1100, the FacturaSubTotal
            // the recovered record must show.
            B.Ejecuta("UPDATE SAVFactD SET PorcDesc = 10 WHERE Orden = 1");
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "1"));
            string Uuid = (string)B.Consulta("SELECT UUID FROM SAVFactC")[0][0];
            // Se pierde el registro del timbre: la serie no avanzó.
            B.Ejecuta("DELETE FROM SAVFactCFD");
            B.Ejecuta("UPDATE SAVFactC SET UUID = ''");
            B.Ejecuta("UPDATE SAVFactSerie SET FolioFacturaC = 0");

            // The second run submits a document that is already stamped. It must log the
            // repetition and rebuild SAVFactCFD, the UUID and the counter with the first UUID.
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", "1", "ADMIN", Factura.Clave, "1"));

            Assert.Contains("Documento repetido ya timbrado.", File.ReadAllText(Path.Combine(Carpeta, "ZalreDex.log")));
            Assert.Equal(new object[] { Uuid, "", 1, 1100m }, B.Consulta("SELECT TimbradoFolioFiscal, SerieCFD, FacturaCFD, FacturaSubTotal FROM SAVFactCFD")[0]);
            Assert.Equal(Uuid, B.Consulta("SELECT UUID FROM SAVFactC")[0][0]);
            Assert.Equal(1, B.Consulta("SELECT FolioFacturaC FROM SAVFactSerie")[0][0]);
        }
    }
}

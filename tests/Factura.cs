/*
 * Seeds the test databases for the invoicing runs and creates the certificate and key files they
 * sign with. Nueva must come first: it writes the CSD files, the catalogs, series A and invoice
 * A-1. Documentos and Cobro then add further documents to that same database. With Cobros set,
 * Cobro also runs ZalreDex.exe to stamp A-1 and A-2 before it records their payments.
 */
using System.Diagnostics;
using System.IO;

namespace ZalreDex.Tests
{
    // Una base con la serie A de la empresa EKU9003173C9, su CSD (hecho con db/csd.sh) y la factura A-1
    // de dos partidas: una con IVA 16 % y otra con tasa 0.
    static class Factura
    {
        /// <summary>
        /// Rfc is the default issuer and certificate RFC. Clave is the key password given to
        /// csd.sh, and the tests pass the same value to the program.
        /// </summary>
        public const string Rfc = "EKU9003173C9", Clave = "12345678a";

        /// <summary>
        /// The certificate is issued to RfcCertificado, but its files are named after RfcEmisor,
        /// which the series points to. Passing a different RfcCertificado therefore gives a series
        /// whose certificate does not match its issuer.
        /// </summary>
        public static Base Nueva(string Nombre, string Carpeta, string RfcCertificado = Rfc, string RfcEmisor = Rfc, string RfcCliente = "XAXX010101000")
        {
            Csd(Path.Combine(Carpeta, "CSD"), RfcCertificado, RfcEmisor);
            Base B = new Base(Nombre);
            // One folder serves as the output directory for issued, received and payment
            // documents, so each run writes its files into the test's own folder.
            B.Ejecuta("INSERT INTO SAVParam (DirectorioFactElectronica, DirectorioRecElectronica, DirectorioCobroElectronico) VALUES (@p0, @p0, @p0)", Carpeta);
            B.Ejecuta("INSERT INTO SAVMoneda (Nombre, ClaveSAT) VALUES ('PESOS', 'MXN')");
            B.Ejecuta("INSERT INTO SAVUnidad (Nombre, ClaveSAT) VALUES ('PIEZA', 'H87')");
            B.Ejecuta("INSERT INTO SAVProducto (Codigo, CodigoSAT) VALUES ('LAP-100', '43211503')");
            B.Ejecuta("INSERT INTO SAVProducto (Codigo, CodigoSAT) VALUES ('LIB-200', '55101500')");
            B.Ejecuta("INSERT INTO SAVUsuario (UserId, Usuario) VALUES ('ADMIN', 'Administrador')");
            B.Ejecuta("INSERT INTO SAVCliente (Clave, Nombre, RFC, UsoCFDI) VALUES ('C001', 'CLIENTE DEMO SA DE CV', @p0, 'G03')", RfcCliente);
            B.Ejecuta("INSERT INTO SAVFactSerie (Serie, SerieC, RFC, Emisor, RegimenFiscalClave, CP1, CFDDirectorio, CFDCertificado, CFDLlavePrivada, ValidaXMLTolerancia) " +
                "VALUES ('A', 'A', @p0, 'ESCUELA KEMPER URGATE SA DE CV', '601', '03100', @p1, @p2, @p3, 1)",
                RfcEmisor, Path.Combine(Carpeta, "CSD"), RfcEmisor + ".cer", RfcEmisor + ".key");
            B.Ejecuta("INSERT INTO SAVFactSerieFolios (Serie, FolioInicial, FolioFinal) VALUES ('A', 1, 1000)");
            // The header totals match the lines below. 2 × 500 at 16 % gives 1000 with 160 of IVA,
            // and 1 × 200 at rate 0 gives 200, so SubTotal1 is 1200, Iva 160 and Total 1360.
            B.Ejecuta("INSERT INTO SAVFactC (Serie, NumFac, Fecha, FechaAltaHora, Cliente, SubTotal1, Iva, Total, FormaDePago, MetodoDePago, UsoCFDI) " +
                "VALUES ('A', 1, '2026-12-01', '2026-12-01 10:30:00', 'C001', 1200, 160, 1360, '01', 'PUE', 'G03')");
            B.Ejecuta("INSERT INTO SAVFactD (Serie, NumFac, Orden, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva) VALUES ('A', 1, 1, 'LAP-100', 'COMPUTADORA PORTATIL', 'PIEZA', 2, 500, 16)");
            B.Ejecuta("INSERT INTO SAVFactD (Serie, NumFac, Orden, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva) VALUES ('A', 1, 2, 'LIB-200', 'LIBRO DE TEXTO', 'PIEZA', 1, 200, 0)");
            return B;
        }

        // La venta 1-2-3-4-10, la factura diaria 50 (con desglose), la nota de crédito A-7 y la devolución 1-2-3-4-20,
        // de dos partidas cada una.
        public static void Documentos(Base B)
        {
            B.Ejecuta("UPDATE SAVParam SET FacturaDiariaDesglose = 1");
            B.Ejecuta("INSERT INTO SAVVtaC (Sucursal, Caja, CorteD, CorteT, Venta, NumFac, FacturadoFecha, FacturadoFechaHora, Cliente, Total, IvaIncluido, Moneda, FormaDePago, UsoCFDI) " +
                "VALUES (1, 2, 3, 4, 10, 10, '2026-12-02', '2026-12-02 11:00:00', 'C001', 1360, 160, 'PESOS', '01', 'G03')");
            // Each line is one shared value list. Replace turns the first line's quantity 2 and
            // price 500 into 1 and 100 for the return and the credit note. It leaves the second
            // line unchanged, because that line lacks the text.
            foreach (string Partida in new[] { "'LAP-100', 'COMPUTADORA PORTATIL', 'PIEZA', 2, 500, 16", "'LIB-200', 'LIBRO DE TEXTO', 'PIEZA', 1, 200, 0" })
            {
                B.Ejecuta("INSERT INTO SAVVtaD (Sucursal, Caja, CorteD, CorteT, Venta, Producto, ProductoNombre, Unidad, Cantidad, Precio, PorcIva) VALUES (1, 2, 3, 4, 10, " + Partida + ")");
                B.Ejecuta("INSERT INTO SAVDevD (Sucursal, Caja, CorteD, CorteT, Devolucion, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva) VALUES (1, 2, 3, 4, 20, " + Partida.Replace(", 2, 500,", ", 1, 100,") + ")");
                B.Ejecuta("INSERT INTO SAVNCredDet (Serie, NCredito, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva) VALUES ('A', 7, " + Partida.Replace(", 2, 500,", ", 1, 100,") + ")");
            }
            B.Ejecuta("INSERT INTO SAVFactC1 (NumFac, Fecha, FechaAltaHora, Cliente, Concepto, SubTotal, Iva, Total, Moneda, FormaDePago, UsoCFDI) " +
                "VALUES (50, '2026-12-03', '2026-12-03 20:00:00', 'C001', 'VENTA DEL DIA', 1200, 160, 1360, 'PESOS', '01', 'P01')");
            B.Ejecuta("INSERT INTO SAVFactC1D (NumFac, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva, SubTotalIva16) VALUES (50, 'LAP-100', 'VENTA 16%', 'PIEZA', 1, 1000, 16, 1000)");
            B.Ejecuta("INSERT INTO SAVFactC1D (NumFac, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva, SubTotalIva0) VALUES (50, 'LIB-200', 'VENTA TASA 0', 'PIEZA', 1, 200, 0, 200)");
            B.Ejecuta("INSERT INTO SAVNCredTipo (Nombre, TipoRelacion) VALUES ('DEVOLUCION', '03')");
            // The credit note totals follow from the replaced lines: 1 × 100 at 16 % plus 1 × 200
            // at rate 0 gives SubTotal 300, Iva 16 and Total 316. The return header carries the
            // same figures.
            B.Ejecuta("INSERT INTO SAVNCred (Serie, NCredito, Fecha, FechaAltaHora, Cliente, SubTotal, Iva, Total, Moneda, FormaDePago, MetododePago, UsoCFDI, TipoNCredito) " +
                "VALUES ('A', 7, '2026-12-04', '2026-12-04 09:00:00', 'C001', 300, 16, 316, 'PESOS', '01', 'PUE', 'G02', 'DEVOLUCION')");
            B.Ejecuta("INSERT INTO SAVNCredFac (Serie, NCredito, FacUUID) VALUES ('A', 7, '11111111-2222-3333-4444-555555555555')");
            B.Ejecuta("INSERT INTO SAVDevC (Sucursal, Caja, CorteD, CorteT, Devolucion, Fecha, Hora, Cliente, Total, IvaIncluido, Moneda, FormaDePago, MetodoDePago, UsoCFDI, VentaUUID) " +
                "VALUES (1, 2, 3, 4, 20, '2026-12-05', '2026-12-05 12:00:00', 'C001', 316, 16, 'PESOS', '01', 'PUE', 'G02', 'AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE')");
        }

        // El cobro múltiple 1 de A-1 y A-2 (pago en parcialidades), con su compensación; con Cobros, ya
        // timbradas las dos facturas y registrados sus cobros.
        public static void Cobro(Base B, string Carpeta, bool Cobros, decimal Compensacion = 100)
        {
            string Salida;
            // A-1 becomes PPD with form 99, the instalment terms the payment needs. A-2 gets the
            // same terms: 1 × 500 at 16 % gives 500, 80 and 580.
            B.Ejecuta("UPDATE SAVFactC SET MetodoDePago = 'PPD', FormaDePago = '99'");
            B.Ejecuta("INSERT INTO SAVFactC (Serie, NumFac, Fecha, FechaAltaHora, Cliente, SubTotal1, Iva, Total, FormaDePago, MetodoDePago, UsoCFDI) " +
                "VALUES ('A', 2, '2026-12-01', '2026-12-01 12:00:00', 'C001', 500, 80, 580, '99', 'PPD', 'G03')");
            B.Ejecuta("INSERT INTO SAVFactD (Serie, NumFac, Orden, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva) VALUES ('A', 2, 1, 'LAP-100', 'COMPUTADORA', 'PIEZA', 1, 500, 16)");
            // Monto 1500 is the sum of the two payments recorded below. Compensacion defaults to
            // 100, and the provider validation passes 0.
            B.Ejecuta("INSERT INTO SAVFactCobM (Serie, CobroMultiple, Cliente, Fecha, FechaAlta, Hora, Capturo, FormadePago, Monto, Compensacion, NumOperacion) " +
                "VALUES ('A', 1, 'C001', '2026-12-06', '2026-12-06', '2026-12-06 13:00:00', 'ADMIN', '03', 1500, @p0, 'TRF-001')", Compensacion);
            if (!Cobros) return;
            foreach (string NumFac in new[] { "1", "2" })
                Xunit.Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "A", NumFac, "ADMIN", Clave, "1"));
            // The balances follow from the totals: 1360 − 1000 leaves 360 on A-1, and 580 − 500
            // leaves 80 on A-2.
            B.Ejecuta("INSERT INTO SAVFactCob (Serie, NumFac, Cobro, CobroMultiple, Cliente, Fecha, Monto, SaldoAnterior, SaldoPendiente) VALUES ('A', 1, 1, 1, 'C001', '2026-12-06', 1000, 1360, 360)");
            B.Ejecuta("INSERT INTO SAVFactCob (Serie, NumFac, Cobro, CobroMultiple, Cliente, Fecha, Monto, SaldoAnterior, SaldoPendiente) VALUES ('A', 2, 2, 1, 'C001', '2026-12-06', 500, 580, 80)");
        }

        // Deja en Carpeta el certificado <Archivo>.cer y su llave <Archivo>.key, emitidos al RFC dado.
        public static void Csd(string Carpeta, string RfcCertificado, string Archivo)
        {
            string Temporal = Path.Combine(Carpeta, "tmp");
            // The script generates the pair into a tmp subfolder under the certificate RFC's name.
            // Waiting keeps the copies below from starting before the script ends.
            Process P = Process.Start("bash", Path.Combine(Programa.Raiz, "db", "csd.sh") + " " + Temporal + " " + RfcCertificado + " " + Clave);
            P.WaitForExit();
            Directory.CreateDirectory(Carpeta);
            // The copies overwrite, so calling Csd again on the same folder replaces an earlier
            // pair.
            File.Copy(Path.Combine(Temporal, RfcCertificado + ".cer"), Path.Combine(Carpeta, Archivo + ".cer"), true);
            File.Copy(Path.Combine(Temporal, RfcCertificado + ".key"), Path.Combine(Carpeta, Archivo + ".key"), true);
        }
    }
}

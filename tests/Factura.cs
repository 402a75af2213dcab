using System.Diagnostics;
using System.IO;

namespace ZalreDex.Tests
{
    // Una base con la serie A de la empresa EKU9003173C9, su CSD (hecho con db/csd.sh) y la factura A-1
    // de dos partidas: una con IVA 16 % y otra con tasa 0.
    static class Factura
    {
        public const string Rfc = "EKU9003173C9", Clave = "12345678a";

        public static Base Nueva(string Nombre, string Carpeta, string RfcCertificado = Rfc)
        {
            Csd(Path.Combine(Carpeta, "CSD"), RfcCertificado, Rfc);
            Base B = new Base(Nombre);
            B.Ejecuta("INSERT INTO SAVParam (DirectorioFactElectronica, DirectorioRecElectronica, DirectorioCobroElectronico) VALUES (@p0, @p0, @p0)", Carpeta);
            B.Ejecuta("INSERT INTO SAVMoneda (Nombre, ClaveSAT) VALUES ('PESOS', 'MXN')");
            B.Ejecuta("INSERT INTO SAVUnidad (Nombre, ClaveSAT) VALUES ('PIEZA', 'H87')");
            B.Ejecuta("INSERT INTO SAVProducto (Codigo, CodigoSAT) VALUES ('LAP-100', '43211503')");
            B.Ejecuta("INSERT INTO SAVProducto (Codigo, CodigoSAT) VALUES ('LIB-200', '55101500')");
            B.Ejecuta("INSERT INTO SAVUsuario (UserId, Usuario) VALUES ('ADMIN', 'Administrador')");
            B.Ejecuta("INSERT INTO SAVCliente (Clave, Nombre, RFC, UsoCFDI) VALUES ('C001', 'CLIENTE DEMO SA DE CV', 'XAXX010101000', 'G03')");
            B.Ejecuta("INSERT INTO SAVFactSerie (Serie, SerieC, RFC, Emisor, RegimenFiscalClave, CP1, CFDDirectorio, CFDCertificado, CFDLlavePrivada, ValidaXMLTolerancia) " +
                "VALUES ('A', 'A', @p0, 'ESCUELA KEMPER URGATE SA DE CV', '601', '03100', @p1, @p2, @p3, 1)",
                Rfc, Path.Combine(Carpeta, "CSD"), Rfc + ".cer", Rfc + ".key");
            B.Ejecuta("INSERT INTO SAVFactSerieFolios (Serie, FolioInicial, FolioFinal) VALUES ('A', 1, 1000)");
            B.Ejecuta("INSERT INTO SAVFactC (Serie, NumFac, Fecha, FechaAltaHora, Cliente, SubTotal1, Iva, Total, FormaDePago, MetodoDePago, UsoCFDI) " +
                "VALUES ('A', 1, '2026-12-01', '2026-12-01 10:30:00', 'C001', 1200, 160, 1360, '01', 'PUE', 'G03')");
            B.Ejecuta("INSERT INTO SAVFactD (Serie, NumFac, Orden, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva) VALUES ('A', 1, 1, 'LAP-100', 'COMPUTADORA PORTATIL', 'PIEZA', 2, 500, 16)");
            B.Ejecuta("INSERT INTO SAVFactD (Serie, NumFac, Orden, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva) VALUES ('A', 1, 2, 'LIB-200', 'LIBRO DE TEXTO', 'PIEZA', 1, 200, 0)");
            return B;
        }

        // Deja en Carpeta el certificado <Archivo>.cer y su llave <Archivo>.key, emitidos al RFC dado.
        public static void Csd(string Carpeta, string RfcCertificado, string Archivo)
        {
            string Temporal = Path.Combine(Carpeta, "tmp");
            Process P = Process.Start("bash", Path.Combine(Programa.Raiz, "db", "csd.sh") + " " + Temporal + " " + RfcCertificado + " " + Clave);
            P.WaitForExit();
            Directory.CreateDirectory(Carpeta);
            File.Copy(Path.Combine(Temporal, RfcCertificado + ".cer"), Path.Combine(Carpeta, Archivo + ".cer"), true);
            File.Copy(Path.Combine(Temporal, RfcCertificado + ".key"), Path.Combine(Carpeta, Archivo + ".key"), true);
        }
    }
}

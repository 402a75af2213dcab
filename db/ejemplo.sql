-- Example data for the README's example: a company base whose ERP queued one e-mail.
INSERT INTO SAVVersion (VersionFecha) VALUES ('2026-12-01')
GO
INSERT INTO SAVParam (DirectorioFactElectronica, DirectorioRecElectronica, DirectorioCobroElectronico, DirectorioCPMElectronica,
    MailEmail, MailEmailNombre, MailServer, MailServerPort, MailTLS)
VALUES ('/tmp/sav/Facturas', '/tmp/sav/Recepciones', '/tmp/sav/Cobros', '/tmp/sav/CPM',
    'facturas@example.com', 'SAV Comercial', '127.0.0.1', '2525', 'NO')
GO
INSERT INTO SAVUsuario (UserId, Usuario) VALUES ('ADMIN', 'Administrador')
GO
INSERT INTO SAVTempEmail (Folio, Fecha, Hora, EmailFrom, EmailTo, Subject, Mensaje, Modulo, MailServerHost, MailServerPort, MailCopia)
VALUES (1, GetDate(), '10:00', 'facturas@example.com', 'cliente@example.com; compras@example.com', 'Factura A-1',
    'Estimado cliente:
Le enviamos su factura.', 'FACTURACION', '127.0.0.1', '2525', 'archivo@example.com')
GO
INSERT INTO SAVWebservice (Nombre, URL, Username, Password, Auxiliar1A)
VALUES ('VALE DESCUENTO SAC7', 'http://127.0.0.1:8088/WebServiceVale.asmx', 'sav', 'sav123', 'SAV71')
GO
INSERT INTO SAVWebservice (Nombre, URL, Username, Password, Auxiliar1A)
VALUES ('CATALOGOSAT', 'http://127.0.0.1:8088/WebServiceVale.asmx', 'sav', 'sav123', 'SAV71')
GO
INSERT INTO SAVMoneda (Nombre, ClaveSAT) VALUES ('PESOS', 'MXN')
GO
INSERT INTO SAVMoneda (Nombre, ClaveSAT) VALUES ('DOLARES', 'USD')
GO
INSERT INTO SAVUnidad (Nombre, ClaveSAT) VALUES ('PIEZA', 'H87')
GO
INSERT INTO SAVUnidad (Nombre, ClaveSAT) VALUES ('SERVICIO', 'E48')
GO
INSERT INTO SAVProducto (Codigo, CodigoSAT) VALUES ('LAP-100', '43211503')
GO
INSERT INTO SAVProducto (Codigo, CodigoSAT) VALUES ('LIB-200', '55101500')
GO
INSERT INTO SAVCliente (Clave, Nombre, RFC, Calle, NumExterior, Colonia, CP, Ciudad, Estado, Pais, UsoCFDI)
VALUES ('C001', 'CLIENTE DEMO SA DE CV', 'XAXX010101000', 'REFORMA', '100', 'CENTRO', '06000', 'CIUDAD DE MEXICO', 'CDMX', 'MEXICO', 'G03')
GO
-- The CSD of serie A is made by db/csd.sh /tmp/sav/CSD EKU9003173C9 12345678a
INSERT INTO SAVFactSerie (Serie, SerieC, FolioFacturaC, CFDIFoliador, CFDIFormatoPDF, RFC, Emisor, RegimenFiscalClave, Calle, NumExterior,
    Colonia, Municipio, Ciudad, Estado, Pais, CP, Telefono, CP1, CFDDirectorio, CFDCertificado, CFDLlavePrivada, DirectorioAPI, ValidaXMLTolerancia)
VALUES ('A', 'A', 0, 0, 1, 'EKU9003173C9', 'ESCUELA KEMPER URGATE SA DE CV', '601', 'INSURGENTES', '200', 'DEL VALLE', 'BENITO JUAREZ',
    'CIUDAD DE MEXICO', 'CDMX', 'MEXICO', '03100', '5555555555', '03100', '/tmp/sav/CSD', 'EKU9003173C9.cer', 'EKU9003173C9.key', '/tmp/sav', 1.00)
GO
INSERT INTO SAVFactSerieFolios (Serie, FolioInicial, FolioFinal) VALUES ('A', 1, 100000)
GO
-- Invoice A-1: two lines, one at IVA 16 %, one at tasa 0.
INSERT INTO SAVFactC (Serie, NumFac, Fecha, FechaAltaHora, Cliente, Condiciones, SubTotal1, Iva, Total, FormaDePago, MetodoDePago, UsoCFDI, Vendedor)
VALUES ('A', 1, CURRENT_DATE, GetDate(), 'C001', 'CONTADO', 1200.00, 160.00, 1360.00, '01', 'PUE', 'G03', 'MOSTRADOR')
GO
INSERT INTO SAVFactD (Serie, NumFac, Orden, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva, TipoIva)
VALUES ('A', 1, 1, 'LAP-100', 'COMPUTADORA PORTATIL', 'PIEZA', 2, 500.00, 16, 0)
GO
INSERT INTO SAVFactD (Serie, NumFac, Orden, Producto, Nombre, Unidad, Cantidad, Precio, PorcIva, TipoIva)
VALUES ('A', 1, 2, 'LIB-200', 'LIBRO DE TEXTO', 'PIEZA', 1, 200.00, 0, 0)
GO

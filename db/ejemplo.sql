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

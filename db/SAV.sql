-- The SAV database, as ZalreDex reads and writes it (SQL Server types).
CREATE TABLE SAVVersion (
    VersionFecha varchar(20) NOT NULL
)
GO
CREATE TABLE SAVParam (
    DirectorioFactElectronica varchar(255) NOT NULL DEFAULT '',
    DirectorioFacElectronicaAgeMes bit NOT NULL DEFAULT 0,
    DirectorioRecElectronica varchar(255) NOT NULL DEFAULT '',
    DirectorioCobroElectronico varchar(255) NOT NULL DEFAULT '',
    DirectorioCobroElectronicoAgeM bit NOT NULL DEFAULT 0,
    DirectorioCPMElectronica varchar(255) NOT NULL DEFAULT '',
    DirectorioCPMElectronicaAgeMes bit NOT NULL DEFAULT 0,
    ComercialOrdenPartidas smallint NOT NULL DEFAULT 0,
    FacturaDiariaDesglose bit NOT NULL DEFAULT 0,
    MailServer varchar(100) NOT NULL DEFAULT '',
    MailEmail varchar(100) NOT NULL DEFAULT '',
    MailEmailNombre varchar(100) NOT NULL DEFAULT '',
    MailUsername varchar(100) NOT NULL DEFAULT '',
    MailPassword varchar(100) NOT NULL DEFAULT '',
    MailServerPort varchar(10) NOT NULL DEFAULT '',
    MailCopia varchar(255) NOT NULL DEFAULT '',
    MailTLS varchar(10) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVUsuario (
    UserId varchar(20) NOT NULL PRIMARY KEY,
    Usuario varchar(100) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVTempEmail (
    Folio int NOT NULL PRIMARY KEY,
    Fecha datetime NULL,
    Hora varchar(8) NOT NULL DEFAULT '',
    EmailFrom varchar(255) NOT NULL DEFAULT '',
    EmailTo varchar(1000) NOT NULL DEFAULT '',
    Subject varchar(255) NOT NULL DEFAULT '',
    Mensaje varchar(max) NOT NULL DEFAULT '',
    Envio varchar(20) NOT NULL DEFAULT '',
    Modulo varchar(50) NOT NULL DEFAULT '',
    Attachment01 varchar(255) NOT NULL DEFAULT '',
    Attachment02 varchar(255) NOT NULL DEFAULT '',
    Attachment03 varchar(255) NOT NULL DEFAULT '',
    Attachment04 varchar(255) NOT NULL DEFAULT '',
    Attachment05 varchar(255) NOT NULL DEFAULT '',
    Attachment06 varchar(255) NOT NULL DEFAULT '',
    Attachment07 varchar(255) NOT NULL DEFAULT '',
    Attachment08 varchar(255) NOT NULL DEFAULT '',
    Attachment09 varchar(255) NOT NULL DEFAULT '',
    Attachment10 varchar(255) NOT NULL DEFAULT '',
    MailServerHost varchar(100) NOT NULL DEFAULT '',
    MailUserName varchar(100) NOT NULL DEFAULT '',
    MailPassword varchar(100) NOT NULL DEFAULT '',
    MailServerPort varchar(10) NOT NULL DEFAULT '',
    MailCopia varchar(1000) NOT NULL DEFAULT '',
    Enviado bit NOT NULL DEFAULT 0,
    Error varchar(max) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVWebservice (
    Nombre varchar(50) NOT NULL PRIMARY KEY,
    URL varchar(255) NOT NULL DEFAULT '',
    Username varchar(50) NOT NULL DEFAULT '',
    Password varchar(50) NOT NULL DEFAULT '',
    Auxiliar1A varchar(50) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVValeDescuentoLog (
    Id int IDENTITY(1,1) PRIMARY KEY,
    Transaccion int NOT NULL,
    Sucursal int NOT NULL,
    Folio int NOT NULL,
    Estatus varchar(20) NOT NULL DEFAULT '',
    Aplicado bit NOT NULL DEFAULT 0,
    AplicadoSucursal int NOT NULL DEFAULT 0,
    ValidoSucursal bit NOT NULL DEFAULT 0,
    Error bit NOT NULL DEFAULT 0,
    Mensaje varchar(255) NOT NULL DEFAULT '',
    Monto decimal(18,2) NOT NULL DEFAULT 0,
    UserId varchar(20) NOT NULL DEFAULT '',
    AplicadoMonto decimal(18,2) NOT NULL DEFAULT 0,
    Fecha datetime NULL,
    Hora varchar(5) NOT NULL DEFAULT ''
)
GO

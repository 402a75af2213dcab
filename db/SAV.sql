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
    MailTLS varchar(10) NOT NULL DEFAULT '',
    FTPHost varchar(100) NOT NULL DEFAULT '',
    FTPUsername varchar(50) NOT NULL DEFAULT '',
    FTPPassword varchar(50) NOT NULL DEFAULT '',
    FTPDirectorioEnviados varchar(255) NOT NULL DEFAULT ''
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
CREATE TABLE SAVMoneda (
    Nombre varchar(20) NOT NULL PRIMARY KEY,
    ClaveSAT varchar(3) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVUnidad (
    Nombre varchar(20) NOT NULL PRIMARY KEY,
    ClaveSAT varchar(3) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVProducto (
    Codigo varchar(30) NOT NULL PRIMARY KEY,
    Modelo varchar(30) NOT NULL DEFAULT '',
    CodigoSAT varchar(8) NOT NULL DEFAULT '',
    Unidad2Valor varchar(20) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVProductoE (
    Codigo varchar(30) NOT NULL,
    CodigoEquivalente varchar(30) NOT NULL,
    Equivalencia int NOT NULL DEFAULT 0
)
GO
CREATE TABLE SAVCliente (
    Clave varchar(20) NOT NULL PRIMARY KEY,
    Nombre varchar(150) NOT NULL DEFAULT '',
    RFC varchar(15) NOT NULL DEFAULT '',
    Calle varchar(100) NOT NULL DEFAULT '',
    NumExterior varchar(20) NOT NULL DEFAULT '',
    NumInterior varchar(20) NOT NULL DEFAULT '',
    Colonia varchar(60) NOT NULL DEFAULT '',
    CP varchar(10) NOT NULL DEFAULT '',
    Ciudad varchar(60) NOT NULL DEFAULT '',
    Estado varchar(60) NOT NULL DEFAULT '',
    Pais varchar(60) NOT NULL DEFAULT '',
    UsoCFDI varchar(3) NOT NULL DEFAULT '',
    TipoCliente varchar(20) NOT NULL DEFAULT '',
    ClasificacionCliente varchar(20) NOT NULL DEFAULT '',
    Addenda varchar(2) NOT NULL DEFAULT '0',
    Contrato varchar(30) NOT NULL DEFAULT '',
    CodigoModelo bit NOT NULL DEFAULT 0,
    IEPSDesglose bit NOT NULL DEFAULT 0,
    Auxiliar1A varchar(50) NOT NULL DEFAULT '',
    Auxiliar2A varchar(50) NOT NULL DEFAULT '',
    Auxiliar3A varchar(50) NOT NULL DEFAULT '',
    RadioBeep varchar(100) NOT NULL DEFAULT '',
    CredencialElector varchar(100) NOT NULL DEFAULT '',
    CURP varchar(20) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVFactSerie (
    Serie varchar(10) NOT NULL PRIMARY KEY,
    SerieC varchar(10) NOT NULL DEFAULT '',
    FolioFacturaC int NOT NULL DEFAULT 0,
    CFDIFoliador int NOT NULL DEFAULT 0,
    CFDIFormatoPDF int NOT NULL DEFAULT 1,
    RFC varchar(15) NOT NULL DEFAULT '',
    Emisor varchar(150) NOT NULL DEFAULT '',
    RegimenFiscalClave varchar(3) NOT NULL DEFAULT '',
    Calle varchar(100) NOT NULL DEFAULT '',
    NumExterior varchar(20) NOT NULL DEFAULT '',
    NumInterior varchar(20) NOT NULL DEFAULT '',
    Colonia varchar(60) NOT NULL DEFAULT '',
    Municipio varchar(60) NOT NULL DEFAULT '',
    Ciudad varchar(60) NOT NULL DEFAULT '',
    Estado varchar(60) NOT NULL DEFAULT '',
    Pais varchar(60) NOT NULL DEFAULT '',
    CP varchar(10) NOT NULL DEFAULT '',
    Telefono varchar(30) NOT NULL DEFAULT '',
    Expedido varchar(100) NOT NULL DEFAULT '',
    Calle1 varchar(100) NOT NULL DEFAULT '',
    NumExterior1 varchar(20) NOT NULL DEFAULT '',
    NumInterior1 varchar(20) NOT NULL DEFAULT '',
    Colonia1 varchar(60) NOT NULL DEFAULT '',
    Municipio1 varchar(60) NOT NULL DEFAULT '',
    Ciudad1 varchar(60) NOT NULL DEFAULT '',
    Estado1 varchar(60) NOT NULL DEFAULT '',
    Pais1 varchar(60) NOT NULL DEFAULT '',
    CP1 varchar(10) NOT NULL DEFAULT '',
    Telefono1 varchar(30) NOT NULL DEFAULT '',
    CFDDirectorio varchar(255) NOT NULL DEFAULT '',
    CFDCertificado varchar(100) NOT NULL DEFAULT '',
    CFDLlavePrivada varchar(100) NOT NULL DEFAULT '',
    DirectorioAPI varchar(255) NOT NULL DEFAULT '',
    UsernameWS varchar(50) NOT NULL DEFAULT '',
    PasswordWS2 varchar(50) NOT NULL DEFAULT '',
    ValidaXMLTolerancia decimal(18,2) NOT NULL DEFAULT 0
)
GO
CREATE TABLE SAVFactSerieFolios (
    Serie varchar(10) NOT NULL,
    FolioInicial int NOT NULL,
    FolioFinal int NOT NULL,
    Llave varchar(255) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVFactSerieAddenda (
    Serie varchar(10) NOT NULL,
    Addenda varchar(2) NOT NULL,
    AuxiliarA01 varchar(50) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVFactC (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    Fecha datetime NOT NULL,
    FechaAltaHora datetime NOT NULL,
    Cliente varchar(20) NOT NULL DEFAULT '',
    Condiciones varchar(50) NOT NULL DEFAULT '',
    SubTotal1 decimal(18,4) NOT NULL DEFAULT 0,
    DescuentoIncluido decimal(18,4) NOT NULL DEFAULT 0,
    Iva decimal(18,4) NOT NULL DEFAULT 0,
    Ieps decimal(18,4) NOT NULL DEFAULT 0,
    RetencionIva decimal(18,4) NOT NULL DEFAULT 0,
    RetencionISR decimal(18,4) NOT NULL DEFAULT 0,
    ImpMillar decimal(18,4) NOT NULL DEFAULT 0,
    Total decimal(18,4) NOT NULL DEFAULT 0,
    Saldo decimal(18,4) NOT NULL DEFAULT 0,
    TotalLetra varchar(255) NOT NULL DEFAULT '',
    Moneda varchar(20) NOT NULL DEFAULT 'PESOS',
    Paridad decimal(18,4) NOT NULL DEFAULT 1,
    FormaDePago varchar(2) NOT NULL DEFAULT '',
    MetodoDePago varchar(3) NOT NULL DEFAULT '',
    UsoCFDI varchar(3) NOT NULL DEFAULT '',
    NumCtaPago varchar(30) NOT NULL DEFAULT '',
    Vendedor varchar(50) NOT NULL DEFAULT '',
    Comentario varchar(255) NOT NULL DEFAULT '',
    Referencia varchar(100) NOT NULL DEFAULT '',
    OrdCompra varchar(50) NOT NULL DEFAULT '',
    Requisicion varchar(50) NOT NULL DEFAULT '',
    Doctor varchar(100) NOT NULL DEFAULT '',
    Paciente varchar(100) NOT NULL DEFAULT '',
    TipoFactura varchar(10) NOT NULL DEFAULT '',
    SerieSustituye varchar(10) NOT NULL DEFAULT '',
    NumFacSustituye varchar(10) NOT NULL DEFAULT '',
    SerieAnticipo varchar(10) NOT NULL DEFAULT '',
    NumFacAnticipo varchar(10) NOT NULL DEFAULT '',
    UUID varchar(40) NOT NULL DEFAULT '',
    NumFacFolio varchar(20) NOT NULL DEFAULT '',
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    FacturaCFD varchar(20) NOT NULL DEFAULT '',
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDICanceladoFecha datetime NULL,
    SolicitudCancelacionSAT varchar(255) NOT NULL DEFAULT '',
    EstatusCancelacionSAT varchar(50) NOT NULL DEFAULT '',
    PRIMARY KEY (Serie, NumFac)
)
GO
CREATE TABLE SAVFactD (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    Orden int NOT NULL DEFAULT 0,
    Producto varchar(30) NOT NULL DEFAULT '',
    Talla varchar(10) NOT NULL DEFAULT '',
    Nombre varchar(255) NOT NULL DEFAULT '',
    Comentario varchar(255) NOT NULL DEFAULT '',
    Unidad varchar(20) NOT NULL DEFAULT '',
    Cantidad decimal(18,4) NOT NULL DEFAULT 0,
    Precio decimal(18,4) NOT NULL DEFAULT 0,
    PorcDesc decimal(9,4) NOT NULL DEFAULT 0,
    PorcDesc2 decimal(9,4) NOT NULL DEFAULT 0,
    IepsPorc decimal(9,4) NOT NULL DEFAULT 0,
    PorcIva decimal(9,4) NOT NULL DEFAULT 0,
    TipoIva smallint NOT NULL DEFAULT 0,
    PorcIvaRetencion decimal(9,4) NOT NULL DEFAULT 0,
    PorcISRRetencion decimal(9,4) NOT NULL DEFAULT 0,
    ImpMillar decimal(9,4) NOT NULL DEFAULT 0,
    Servicio bit NOT NULL DEFAULT 0,
    Pedimento bit NOT NULL DEFAULT 0,
    OrdCompra varchar(50) NULL
)
GO
CREATE TABLE SAVFactDPedimento (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    Producto varchar(30) NOT NULL,
    Pedimento varchar(30) NOT NULL DEFAULT '',
    PedimentoFecha datetime NULL,
    AgenciaAduanal varchar(100) NOT NULL DEFAULT '',
    Aduana varchar(100) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVFactDR (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    Producto varchar(30) NOT NULL DEFAULT '',
    Nombre varchar(255) NOT NULL DEFAULT '',
    Cantidad decimal(18,4) NOT NULL DEFAULT 0
)
GO
CREATE TABLE SAVFactCA (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    UUID varchar(40) NOT NULL
)
GO
CREATE TABLE SAVFactCLF (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    Orden int NOT NULL DEFAULT 0,
    DisposicionFiscal varchar(100) NOT NULL DEFAULT '',
    Norma varchar(100) NOT NULL DEFAULT '',
    TextoLeyenda varchar(1000) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVFactCCE (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    TipoOperacion varchar(2) NOT NULL DEFAULT '2',
    ClaveDePedimento varchar(2) NOT NULL DEFAULT 'A1',
    CertificadoOrigen int NOT NULL DEFAULT 0,
    NumCertificadoOrigen varchar(40) NOT NULL DEFAULT '',
    Incoterm varchar(3) NOT NULL DEFAULT '',
    Subdivision int NOT NULL DEFAULT 0,
    TotalUSD decimal(18,2) NOT NULL DEFAULT 0,
    EmisorCalle varchar(100) NOT NULL DEFAULT '',
    EmisorLocalidad varchar(10) NOT NULL DEFAULT '',
    EmisorMunicipio varchar(10) NOT NULL DEFAULT '',
    EmisorEstado varchar(10) NOT NULL DEFAULT '',
    EmisorPais varchar(3) NOT NULL DEFAULT 'MEX',
    EmisorCP varchar(10) NOT NULL DEFAULT '',
    ReceptorCalle varchar(100) NOT NULL DEFAULT '',
    ReceptorLocalidad varchar(30) NOT NULL DEFAULT '',
    ReceptorMunicipio varchar(30) NOT NULL DEFAULT '',
    ReceptorEstado varchar(30) NOT NULL DEFAULT '',
    ReceptorPais varchar(3) NOT NULL DEFAULT '',
    ReceptorCP varchar(10) NOT NULL DEFAULT '',
    NumRegIdTrib varchar(40) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVFactDCE (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    NoIdentificacion varchar(30) NOT NULL DEFAULT '',
    FraccionArancelaria varchar(10) NOT NULL DEFAULT '',
    CantidadAduana decimal(18,3) NOT NULL DEFAULT 0,
    UnidadAduana varchar(2) NOT NULL DEFAULT '',
    ValorUnitarioAduana decimal(18,2) NOT NULL DEFAULT 0,
    ValorDolares decimal(18,2) NOT NULL DEFAULT 0
)
GO
CREATE TABLE SAVFactCFD (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    FacturaCFD int NOT NULL DEFAULT 0,
    NombreCFD varchar(255) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDSelloDigital varchar(max) NOT NULL DEFAULT '',
    CFDXML varchar(max) NOT NULL DEFAULT '',
    CFDCadenaOriginal varchar(max) NOT NULL DEFAULT '',
    CFDCertificado varchar(max) NOT NULL DEFAULT '',
    AprobacionNumero int NOT NULL DEFAULT 0,
    AprobacionAge int NOT NULL DEFAULT 0,
    Capturo varchar(100) NOT NULL DEFAULT '',
    FechaAlta datetime NULL,
    FechaAltaHora datetime NULL,
    FacturaTotal decimal(18,4) NOT NULL DEFAULT 0,
    FacturaSubTotal decimal(18,4) NOT NULL DEFAULT 0,
    FacturaIva decimal(18,4) NOT NULL DEFAULT 0,
    FacturaIEPS decimal(18,4) NOT NULL DEFAULT 0,
    FacturaIvaRetencion decimal(18,4) NOT NULL DEFAULT 0,
    FacturaISRRetencion decimal(18,4) NOT NULL DEFAULT 0,
    TotalLetra varchar(255) NOT NULL DEFAULT '',
    TimbradoFolioFiscal varchar(40) NOT NULL DEFAULT '',
    TimbradoFechaHora varchar(30) NOT NULL DEFAULT '',
    CFDCertificadoSAT varchar(30) NOT NULL DEFAULT '',
    CFDSelloDigitalSAT varchar(max) NOT NULL DEFAULT '',
    TimbradoCodigoQR image NULL,
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    SolicitudCancelacionSAT varchar(255) NOT NULL DEFAULT '',
    SolicitudCancelacionSATFechaH datetime NULL,
    EstatusCancelacionSAT varchar(50) NOT NULL DEFAULT '',
    EstatusCancelacionSATFechaH datetime NULL
)
GO
CREATE TABLE SAVVtaC (
    Sucursal int NOT NULL,
    Caja int NOT NULL,
    CorteD int NOT NULL,
    CorteT int NOT NULL,
    Venta int NOT NULL,
    NumFac int NOT NULL DEFAULT 0,
    FacturadoFecha datetime NOT NULL,
    FacturadoFechaHora datetime NOT NULL,
    Cliente varchar(100) NOT NULL DEFAULT '',
    Moneda varchar(100) NOT NULL DEFAULT '',
    TotalLetra varchar(100) NOT NULL DEFAULT '',
    Vendedor varchar(100) NOT NULL DEFAULT '',
    NumCtaPago varchar(100) NOT NULL DEFAULT '',
    FormaDePago varchar(100) NOT NULL DEFAULT '',
    UsoCFDI varchar(100) NOT NULL DEFAULT '',
    FacturaCFD varchar(100) NOT NULL DEFAULT '',
    Total decimal(18,4) NOT NULL DEFAULT 0,
    IvaIncluido decimal(18,4) NOT NULL DEFAULT 0,
    IepsIncluido decimal(18,4) NOT NULL DEFAULT 0,
    DescuentoIncluido decimal(18,4) NOT NULL DEFAULT 0,
    Paridad decimal(18,4) NOT NULL DEFAULT 1,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDICanceladoFecha datetime NULL,
    PRIMARY KEY (Sucursal, Caja, CorteD, CorteT, Venta)
)
GO
CREATE TABLE SAVVtaD (
    Sucursal int NOT NULL,
    Caja int NOT NULL,
    CorteD int NOT NULL,
    CorteT int NOT NULL,
    Venta int NOT NULL,
    Producto varchar(100) NOT NULL DEFAULT '',
    ProductoNombre varchar(100) NOT NULL DEFAULT '',
    Unidad varchar(100) NOT NULL DEFAULT '',
    Cantidad decimal(18,4) NOT NULL DEFAULT 0,
    CantidadDevuelta decimal(18,4) NOT NULL DEFAULT 0,
    Precio decimal(18,4) NOT NULL DEFAULT 0,
    PorcDesc decimal(9,4) NOT NULL DEFAULT 0,
    IepsPorc decimal(9,4) NOT NULL DEFAULT 0,
    PorcIva decimal(9,4) NOT NULL DEFAULT 0,
    TipoIva smallint NOT NULL DEFAULT 0
)
GO
CREATE TABLE SAVVtaCFD (
    Sucursal int NOT NULL,
    Caja int NOT NULL,
    CorteD int NOT NULL,
    CorteT int NOT NULL,
    Venta int NOT NULL,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    FacturaCFD int NOT NULL DEFAULT 0,
    NombreCFD varchar(255) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDSelloDigital varchar(max) NOT NULL DEFAULT '',
    CFDXML varchar(max) NOT NULL DEFAULT '',
    CFDCadenaOriginal varchar(max) NOT NULL DEFAULT '',
    CFDCertificado varchar(max) NOT NULL DEFAULT '',
    AprobacionNumero int NOT NULL DEFAULT 0,
    AprobacionAge int NOT NULL DEFAULT 0,
    Capturo varchar(100) NOT NULL DEFAULT '',
    FechaAlta datetime NULL,
    FechaAltaHora datetime NULL,
    FacturaTotal decimal(18,4) NOT NULL DEFAULT 0,
    FacturaSubTotal decimal(18,4) NOT NULL DEFAULT 0,
    FacturaIva decimal(18,4) NOT NULL DEFAULT 0,
    FacturaIEPS decimal(18,4) NOT NULL DEFAULT 0,
    TotalLetra varchar(255) NOT NULL DEFAULT '',
    TimbradoFolioFiscal varchar(40) NOT NULL DEFAULT '',
    TimbradoFechaHora varchar(30) NOT NULL DEFAULT '',
    CFDCertificadoSAT varchar(30) NOT NULL DEFAULT '',
    CFDSelloDigitalSAT varchar(max) NOT NULL DEFAULT '',
    TimbradoCodigoQR image NULL,
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    SolicitudCancelacionSAT varchar(255) NOT NULL DEFAULT '',
    SolicitudCancelacionSATFechaH datetime NULL,
    EstatusCancelacionSAT varchar(50) NOT NULL DEFAULT '',
    EstatusCancelacionSATFechaH datetime NULL
)
GO
CREATE TABLE SAVFactC1 (
    NumFac int NOT NULL PRIMARY KEY,
    Fecha datetime NOT NULL,
    FechaAltaHora datetime NOT NULL,
    Tipo varchar(10) NOT NULL DEFAULT 'Ingreso',
    Cliente varchar(100) NOT NULL DEFAULT '',
    Concepto varchar(100) NOT NULL DEFAULT '',
    Moneda varchar(100) NOT NULL DEFAULT '',
    TotalLetra varchar(100) NOT NULL DEFAULT '',
    Vendedor varchar(100) NOT NULL DEFAULT '',
    Comentario varchar(100) NOT NULL DEFAULT '',
    Referencia varchar(100) NOT NULL DEFAULT '',
    NumCtaPago varchar(100) NOT NULL DEFAULT '',
    FormaDePago varchar(100) NOT NULL DEFAULT '',
    UsoCFDI varchar(100) NOT NULL DEFAULT '',
    FacturaCFD varchar(100) NOT NULL DEFAULT '',
    UUID varchar(100) NOT NULL DEFAULT '',
    SubTotal decimal(18,4) NOT NULL DEFAULT 0,
    Iva decimal(18,4) NOT NULL DEFAULT 0,
    IEPS decimal(18,4) NOT NULL DEFAULT 0,
    Total decimal(18,4) NOT NULL DEFAULT 0,
    TotalUUID decimal(18,4) NOT NULL DEFAULT 0,
    AjusteUUID decimal(18,4) NOT NULL DEFAULT 0,
    Paridad decimal(18,4) NOT NULL DEFAULT 1,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDICanceladoFecha datetime NULL
)
GO
CREATE TABLE SAVFactC1D (
    NumFac int NOT NULL,
    Producto varchar(100) NOT NULL DEFAULT '',
    Nombre varchar(100) NOT NULL DEFAULT '',
    Unidad varchar(100) NOT NULL DEFAULT '',
    Cantidad decimal(18,4) NOT NULL DEFAULT 0,
    Precio decimal(18,4) NOT NULL DEFAULT 0,
    PorcDesc decimal(9,4) NOT NULL DEFAULT 0,
    PorcDesc2 decimal(9,4) NOT NULL DEFAULT 0,
    IepsPorc decimal(9,4) NOT NULL DEFAULT 0,
    PorcIva decimal(9,4) NOT NULL DEFAULT 0,
    PorcIeps01 decimal(9,4) NOT NULL DEFAULT 0,
    PorcIeps02 decimal(9,4) NOT NULL DEFAULT 0,
    PorcIeps03 decimal(9,4) NOT NULL DEFAULT 0,
    PorcIeps04 decimal(9,4) NOT NULL DEFAULT 0,
    PorcIeps05 decimal(9,4) NOT NULL DEFAULT 0,
    SubTotalIEPS01 decimal(18,4) NOT NULL DEFAULT 0,
    SubTotalIEPS02 decimal(18,4) NOT NULL DEFAULT 0,
    SubTotalIEPS03 decimal(18,4) NOT NULL DEFAULT 0,
    SubTotalIEPS04 decimal(18,4) NOT NULL DEFAULT 0,
    SubTotalIEPS05 decimal(18,4) NOT NULL DEFAULT 0,
    SubTotalIva0 decimal(18,4) NOT NULL DEFAULT 0,
    SubTotalIva16 decimal(18,4) NOT NULL DEFAULT 0,
    SubTotalIvaExento decimal(18,4) NOT NULL DEFAULT 0
)
GO
CREATE TABLE SAVFactC1CFD (
    NumFac int NOT NULL,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    FacturaCFD int NOT NULL DEFAULT 0,
    NombreCFD varchar(255) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDSelloDigital varchar(max) NOT NULL DEFAULT '',
    CFDXML varchar(max) NOT NULL DEFAULT '',
    CFDCadenaOriginal varchar(max) NOT NULL DEFAULT '',
    CFDCertificado varchar(max) NOT NULL DEFAULT '',
    AprobacionNumero int NOT NULL DEFAULT 0,
    AprobacionAge int NOT NULL DEFAULT 0,
    Capturo varchar(100) NOT NULL DEFAULT '',
    FechaAlta datetime NULL,
    FechaAltaHora datetime NULL,
    FacturaTotal decimal(18,4) NOT NULL DEFAULT 0,
    FacturaSubTotal decimal(18,4) NOT NULL DEFAULT 0,
    FacturaIva decimal(18,4) NOT NULL DEFAULT 0,
    FacturaIEPS decimal(18,4) NOT NULL DEFAULT 0,
    TotalLetra varchar(255) NOT NULL DEFAULT '',
    TimbradoFolioFiscal varchar(40) NOT NULL DEFAULT '',
    TimbradoFechaHora varchar(30) NOT NULL DEFAULT '',
    CFDCertificadoSAT varchar(30) NOT NULL DEFAULT '',
    CFDSelloDigitalSAT varchar(max) NOT NULL DEFAULT '',
    TimbradoCodigoQR image NULL,
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    SolicitudCancelacionSAT varchar(255) NOT NULL DEFAULT '',
    SolicitudCancelacionSATFechaH datetime NULL,
    EstatusCancelacionSAT varchar(50) NOT NULL DEFAULT '',
    EstatusCancelacionSATFechaH datetime NULL
)
GO
CREATE TABLE SAVNCred (
    Serie varchar(10) NOT NULL,
    NCredito int NOT NULL,
    Fecha datetime NOT NULL,
    FechaAltaHora datetime NOT NULL,
    Cliente varchar(100) NOT NULL DEFAULT '',
    Moneda varchar(100) NOT NULL DEFAULT '',
    TotalLetra varchar(100) NOT NULL DEFAULT '',
    Vendedor varchar(100) NOT NULL DEFAULT '',
    Comentario varchar(100) NOT NULL DEFAULT '',
    Referencia varchar(100) NOT NULL DEFAULT '',
    NumCtaPago varchar(100) NOT NULL DEFAULT '',
    FormaDePago varchar(100) NOT NULL DEFAULT '',
    MetododePago varchar(100) NOT NULL DEFAULT '',
    UsoCFDI varchar(100) NOT NULL DEFAULT '',
    TipoNCredito varchar(100) NOT NULL DEFAULT '',
    SerieSustituye varchar(100) NOT NULL DEFAULT '',
    NCreditoSustituye varchar(100) NOT NULL DEFAULT '',
    UUID varchar(100) NOT NULL DEFAULT '',
    NCreditoFolio varchar(100) NOT NULL DEFAULT '',
    NCreditoCFD varchar(100) NOT NULL DEFAULT '',
    SubTotal decimal(18,4) NOT NULL DEFAULT 0,
    Iva decimal(18,4) NOT NULL DEFAULT 0,
    Ieps decimal(18,4) NOT NULL DEFAULT 0,
    Total decimal(18,4) NOT NULL DEFAULT 0,
    RetencionIva decimal(18,4) NOT NULL DEFAULT 0,
    RetencionISR decimal(18,4) NOT NULL DEFAULT 0,
    ImpMillar decimal(18,4) NOT NULL DEFAULT 0,
    Paridad decimal(18,4) NOT NULL DEFAULT 1,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDICanceladoFecha datetime NULL,
    PRIMARY KEY (Serie, NCredito)
)
GO
CREATE TABLE SAVNCredDet (
    Serie varchar(10) NOT NULL,
    NCredito int NOT NULL,
    Producto varchar(100) NOT NULL DEFAULT '',
    Nombre varchar(100) NOT NULL DEFAULT '',
    Unidad varchar(100) NOT NULL DEFAULT '',
    Cantidad decimal(18,4) NOT NULL DEFAULT 0,
    Precio decimal(18,4) NOT NULL DEFAULT 0,
    PorcDesc decimal(9,4) NOT NULL DEFAULT 0,
    PorcDesc2 decimal(9,4) NOT NULL DEFAULT 0,
    IepsPorc decimal(9,4) NOT NULL DEFAULT 0,
    PorcIva decimal(9,4) NOT NULL DEFAULT 0,
    PorcIvaRetencion decimal(9,4) NOT NULL DEFAULT 0,
    PorcISRRetencion decimal(9,4) NOT NULL DEFAULT 0,
    ImpMillar decimal(9,4) NOT NULL DEFAULT 0,
    TipoIva smallint NOT NULL DEFAULT 0
)
GO
CREATE TABLE SAVNCredFac (
    Serie varchar(10) NOT NULL,
    NCredito int NOT NULL,
    FacUUID varchar(40) NOT NULL
)
GO
CREATE TABLE SAVNCredTipo (
    Nombre varchar(50) NOT NULL PRIMARY KEY,
    TipoRelacion varchar(2) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVNCredCFD (
    Serie varchar(10) NOT NULL,
    NCredito int NOT NULL,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    NCreditoCFD int NOT NULL DEFAULT 0,
    NombreCFD varchar(255) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDSelloDigital varchar(max) NOT NULL DEFAULT '',
    CFDXML varchar(max) NOT NULL DEFAULT '',
    CFDCadenaOriginal varchar(max) NOT NULL DEFAULT '',
    CFDCertificado varchar(max) NOT NULL DEFAULT '',
    AprobacionNumero int NOT NULL DEFAULT 0,
    AprobacionAge int NOT NULL DEFAULT 0,
    Capturo varchar(100) NOT NULL DEFAULT '',
    FechaAlta datetime NULL,
    FechaAltaHora datetime NULL,
    NCreditoTotal decimal(18,4) NOT NULL DEFAULT 0,
    NCreditoSubtotal decimal(18,4) NOT NULL DEFAULT 0,
    NCreditoIva decimal(18,4) NOT NULL DEFAULT 0,
    NCreditoIEPS decimal(18,4) NOT NULL DEFAULT 0,
    NCreditoIvaRetencion decimal(18,4) NOT NULL DEFAULT 0,
    NCreditoISRRetencion decimal(18,4) NOT NULL DEFAULT 0,
    TimbradoFolioFiscal varchar(40) NOT NULL DEFAULT '',
    TimbradoFechaHora varchar(30) NOT NULL DEFAULT '',
    CFDCertificadoSAT varchar(30) NOT NULL DEFAULT '',
    CFDSelloDigitalSAT varchar(max) NOT NULL DEFAULT '',
    TimbradoCodigoQR image NULL,
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    SolicitudCancelacionSAT varchar(255) NOT NULL DEFAULT '',
    SolicitudCancelacionSATFechaH datetime NULL,
    EstatusCancelacionSAT varchar(50) NOT NULL DEFAULT '',
    EstatusCancelacionSATFechaH datetime NULL
)
GO
CREATE TABLE SAVDevC (
    Sucursal int NOT NULL,
    Caja int NOT NULL,
    CorteD int NOT NULL,
    CorteT int NOT NULL,
    Devolucion int NOT NULL,
    Fecha datetime NOT NULL,
    Hora datetime NOT NULL,
    Cliente varchar(100) NOT NULL DEFAULT '',
    ClienteNombre varchar(100) NOT NULL DEFAULT '',
    Moneda varchar(100) NOT NULL DEFAULT '',
    TotalLetra varchar(100) NOT NULL DEFAULT '',
    Vendedor varchar(100) NOT NULL DEFAULT '',
    FormaDePago varchar(100) NOT NULL DEFAULT '',
    MetodoDePago varchar(100) NOT NULL DEFAULT '',
    UsoCFDI varchar(100) NOT NULL DEFAULT '',
    VentaUUID varchar(100) NOT NULL DEFAULT '',
    NCreditoCFD varchar(100) NOT NULL DEFAULT '',
    Total decimal(18,4) NOT NULL DEFAULT 0,
    IvaIncluido decimal(18,4) NOT NULL DEFAULT 0,
    IepsIncluido decimal(18,4) NOT NULL DEFAULT 0,
    DescuentoIncluido decimal(18,4) NOT NULL DEFAULT 0,
    Paridad decimal(18,4) NOT NULL DEFAULT 1,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDICanceladoFecha datetime NULL,
    PRIMARY KEY (Sucursal, Caja, CorteD, CorteT, Devolucion)
)
GO
CREATE TABLE SAVDevD (
    Sucursal int NOT NULL,
    Caja int NOT NULL,
    CorteD int NOT NULL,
    CorteT int NOT NULL,
    Devolucion int NOT NULL,
    Producto varchar(100) NOT NULL DEFAULT '',
    Nombre varchar(100) NOT NULL DEFAULT '',
    Unidad varchar(100) NOT NULL DEFAULT '',
    Cantidad decimal(18,4) NOT NULL DEFAULT 0,
    Precio decimal(18,4) NOT NULL DEFAULT 0,
    PorcDesc decimal(9,4) NOT NULL DEFAULT 0,
    IepsPorc decimal(9,4) NOT NULL DEFAULT 0,
    PorcIva decimal(9,4) NOT NULL DEFAULT 0,
    TipoIva smallint NOT NULL DEFAULT 0
)
GO
CREATE TABLE SAVDevCFD (
    Sucursal int NOT NULL,
    Caja int NOT NULL,
    CorteD int NOT NULL,
    CorteT int NOT NULL,
    Devolucion int NOT NULL,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    NCreditoCFD int NOT NULL DEFAULT 0,
    NombreCFD varchar(255) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDSelloDigital varchar(max) NOT NULL DEFAULT '',
    CFDXML varchar(max) NOT NULL DEFAULT '',
    CFDCadenaOriginal varchar(max) NOT NULL DEFAULT '',
    CFDCertificado varchar(max) NOT NULL DEFAULT '',
    AprobacionNumero int NOT NULL DEFAULT 0,
    AprobacionAge int NOT NULL DEFAULT 0,
    Capturo varchar(100) NOT NULL DEFAULT '',
    FechaAlta datetime NULL,
    FechaAltaHora datetime NULL,
    NCreditoTotal decimal(18,4) NOT NULL DEFAULT 0,
    NCreditoSubtotal decimal(18,4) NOT NULL DEFAULT 0,
    NCreditoIva decimal(18,4) NOT NULL DEFAULT 0,
    NCreditoIEPS decimal(18,4) NOT NULL DEFAULT 0,
    TimbradoFolioFiscal varchar(40) NOT NULL DEFAULT '',
    TimbradoFechaHora varchar(30) NOT NULL DEFAULT '',
    CFDCertificadoSAT varchar(30) NOT NULL DEFAULT '',
    CFDSelloDigitalSAT varchar(max) NOT NULL DEFAULT '',
    TimbradoCodigoQR image NULL,
    CFDIVersion varchar(10) NOT NULL DEFAULT '',
    SolicitudCancelacionSAT varchar(255) NOT NULL DEFAULT '',
    SolicitudCancelacionSATFechaH datetime NULL,
    EstatusCancelacionSAT varchar(50) NOT NULL DEFAULT '',
    EstatusCancelacionSATFechaH datetime NULL
)
GO
CREATE TABLE SAVFactCobM (
    Serie varchar(10) NOT NULL DEFAULT '',
    CobroMultiple int NOT NULL PRIMARY KEY,
    Cliente varchar(20) NOT NULL DEFAULT '',
    Fecha datetime NOT NULL,
    FechaAlta datetime NOT NULL,
    Hora datetime NOT NULL,
    Capturo varchar(100) NOT NULL DEFAULT '',
    FormadePago varchar(2) NOT NULL DEFAULT '',
    Moneda varchar(20) NOT NULL DEFAULT 'PESOS',
    TipoCambio decimal(18,4) NOT NULL DEFAULT 1,
    Monto decimal(18,4) NOT NULL DEFAULT 0,
    IVA decimal(18,4) NOT NULL DEFAULT 0,
    Compensacion decimal(18,4) NOT NULL DEFAULT 0,
    UsoCFDI varchar(3) NOT NULL DEFAULT 'P01',
    NumOperacion varchar(100) NOT NULL DEFAULT '',
    RfcEmisorCtaOrd varchar(15) NOT NULL DEFAULT '',
    NomBancoOrdExt varchar(100) NOT NULL DEFAULT '',
    RfcEmisorCtaBen varchar(15) NOT NULL DEFAULT '',
    CtaBeneficiario varchar(50) NOT NULL DEFAULT '',
    CobroMultipleSustituye varchar(20) NOT NULL DEFAULT '',
    RFC2 varchar(15) NOT NULL DEFAULT '',
    RFC2Nombre varchar(150) NOT NULL DEFAULT '',
    UUID varchar(40) NOT NULL DEFAULT '',
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    CobroCFD varchar(20) NOT NULL DEFAULT '',
    CFDIVersion varchar(10) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVFactCob (
    Serie varchar(10) NOT NULL,
    NumFac int NOT NULL,
    Cobro int NOT NULL,
    CobroMultiple int NOT NULL,
    Cliente varchar(20) NOT NULL DEFAULT '',
    Fecha datetime NULL,
    Monto decimal(18,4) NOT NULL DEFAULT 0,
    Parcialidad int NOT NULL DEFAULT 1,
    Moneda varchar(20) NOT NULL DEFAULT 'PESOS',
    Paridad decimal(18,4) NOT NULL DEFAULT 1,
    SaldoAnterior decimal(18,4) NULL,
    SaldoPendiente decimal(18,4) NULL
)
GO
CREATE TABLE SAVFactCobMCFD (
    Serie varchar(10) NOT NULL,
    CobroMultiple int NOT NULL,
    SerieCFD varchar(10) NOT NULL DEFAULT '',
    CobroCFD int NOT NULL DEFAULT 0,
    NombreCFD varchar(255) NOT NULL DEFAULT '',
    CFDCancelado bit NOT NULL DEFAULT 0,
    CFDSelloDigital varchar(max) NOT NULL DEFAULT '',
    CFDXML varchar(max) NOT NULL DEFAULT '',
    CFDCadenaOriginal varchar(max) NOT NULL DEFAULT '',
    CFDCertificado varchar(max) NOT NULL DEFAULT '',
    AprobacionNumero int NOT NULL DEFAULT 0,
    AprobacionAge int NOT NULL DEFAULT 0,
    Capturo varchar(100) NOT NULL DEFAULT '',
    FechaAlta datetime NULL,
    FechaAltaHora datetime NULL,
    CobroTotal decimal(18,4) NOT NULL DEFAULT 0,
    CobroIva decimal(18,4) NOT NULL DEFAULT 0,
    TimbradoFolioFiscal varchar(40) NOT NULL DEFAULT '',
    TimbradoFechaHora varchar(30) NOT NULL DEFAULT '',
    CFDCertificadoSAT varchar(30) NOT NULL DEFAULT '',
    CFDSelloDigitalSAT varchar(max) NOT NULL DEFAULT '',
    TimbradoCodigoQR image NULL,
    CFDIVersion varchar(10) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVSucursal (
    Sucursal varchar(10) NOT NULL PRIMARY KEY,
    RFC varchar(15) NOT NULL DEFAULT ''
)
GO
CREATE TABLE SAVProveedor (
    Clave varchar(20) NOT NULL PRIMARY KEY,
    RecepOCAjustes bit NOT NULL DEFAULT 0,
    NCDescuentosAut bit NOT NULL DEFAULT 0
)
GO
CREATE TABLE SAVRecC (
    Serie varchar(10) NOT NULL,
    NumRec int NOT NULL,
    Proveedor varchar(20) NOT NULL DEFAULT '',
    RFC varchar(15) NOT NULL DEFAULT '',
    Sucursal varchar(10) NOT NULL DEFAULT '',
    Total decimal(18,4) NOT NULL DEFAULT 0,
    NCredito decimal(18,4) NOT NULL DEFAULT 0,
    DescuentoIncluidoCImp decimal(18,4) NOT NULL DEFAULT 0,
    FacturaElectronica varchar(255) NOT NULL DEFAULT '',
    FacturaElectronicaValida int NOT NULL DEFAULT 0,
    FacturaElectronicaEstatus varchar(50) NOT NULL DEFAULT '',
    FacturaElectronicaEstatusFecha datetime NULL,
    TimbradoFolioFiscal varchar(40) NOT NULL DEFAULT '',
    FacturaElectronicaTotal float NOT NULL DEFAULT 0,
    PRIMARY KEY (Serie, NumRec)
)
GO
CREATE TABLE SAVNCredP (
    Serie varchar(10) NOT NULL,
    NCredito int NOT NULL,
    Proveedor varchar(20) NOT NULL DEFAULT '',
    RFC varchar(15) NOT NULL DEFAULT '',
    Total decimal(18,4) NOT NULL DEFAULT 0,
    NCreditoElectronica varchar(255) NOT NULL DEFAULT '',
    NCreditoElectronicaValida int NOT NULL DEFAULT 0,
    NCreditoElectronicaEstatus varchar(50) NOT NULL DEFAULT '',
    NCreditoElectronicaEstatusFech datetime NULL,
    TimbradoFolioFiscal varchar(40) NOT NULL DEFAULT '',
    PRIMARY KEY (Serie, NCredito)
)
GO
CREATE TABLE SAVCheqPM (
    Proveedor varchar(20) NOT NULL,
    Banco varchar(10) NOT NULL,
    Chequera varchar(20) NOT NULL,
    CCH varchar(20) NOT NULL,
    Fecha datetime NOT NULL,
    RFC varchar(15) NOT NULL DEFAULT '',
    Total decimal(18,4) NOT NULL DEFAULT 0,
    FacturaElectronica varchar(255) NOT NULL DEFAULT '',
    FacturaElectronicaValida int NOT NULL DEFAULT 0,
    FacturaElectronicaEstatus varchar(50) NOT NULL DEFAULT '',
    FacturaElectronicaEstatusFecha datetime NULL,
    TimbradoFolioFiscal varchar(40) NOT NULL DEFAULT '',
    FacturaElectronicaTotal float NOT NULL DEFAULT 0,
    PRIMARY KEY (Proveedor, Banco, Chequera, CCH)
)
GO

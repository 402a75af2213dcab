/*
 * Requests cancellation of a stamped CFDI document through the eFact SDK3 and records each step in
 * a log file. GeneraSolicitudCancelacion first copies its arguments into fields and opens database
 * connections. It then reads the serie and emitter settings and the document record through
 * Globales and dbSAV objects, and builds the path of the document's stored XML from the record's
 * file name and date. Next it loads the folio range and PAC credentials into a Licencia, loads the
 * certificate and private key, sends the request, and saves the acknowledgment next to the XML;
 * for type 401 it also updates the invoice record with "Cancelado". Each step reads fields set by
 * earlier steps, so their order matters, and a failure either returns false or ends the process
 * with exit code 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using System.Data.Sql;
using System.Data.SqlClient;
using Scisa.eFact;
using Scisa.eFact.SDK;

using Scisa.eFact.SDK3;
using ZalreDex.dbSAV;
using System.Drawing.Imaging;
using Scisa.eFact.SDK.Comun;

namespace ZalreDex
{
    /// <summary>
    /// Most fields hold state for one request and are not cleared when GeneraSolicitudCancelacion
    /// starts. On a reused instance, values such as Factura or CobroMultiple from an earlier call
    /// are still there when a later call uses a different Tipo.
    /// </summary>
    class SolicitudCancelacion
    {
        StrWrite Str = new StrWrite();
        public string Error = "";
        /// <summary>
        /// This is the log file path passed to every Str.WriteStr call. It is copied from
        /// Globales.R when the instance is created.
        /// </summary>
        string R = Globales.R;

        Globales globales = new Globales();
        /// <summary>
        /// The value is captured at construction and copied into the SDK's static TestMode just
        /// before the cancellation request is sent.
        /// </summary>
        bool TestMode = ControlVersion.TestMode;
      
        string Base = ""; string Serie = ""; string Factura = ""; string NotaCredito = ""; string Devolucion = ""; string UserId = ""; string CFDCertificadoPass = "";
        string CFDDirectorio = "";  string CFDDirectorioAPI = "";
        string FacturaC = ""; string ClienteC = ""; string FolioFacturaArchivo = "";
        string Sucursal = ""; string Caja = ""; string CorteD = ""; string CorteT = ""; string Venta = ""; string FolioDevolucion = "";
        string y = ""; string m = ""; string d = "";
        string RFC = ""; string SerieC = "";
        string CFDCertificado = ""; string Capturo = ""; string CFDLlavePrivada = ""; int CFDIFormatoPDF = 1;
        string SelloDigital = ""; string CadenaOriginal = ""; string Xml = "";
        string Certificado = ""; string FolioXml = ""; string UUID = ""; string NoCertificadoSAT = "";
        string SelloSAT = ""; string FechaTimbrado = "";
        string LeyendaProceso = ""; string RutaArchivo = ""; string NombreArchivo = "";
        string NombreXsl = ""; string TipoDocumento = ""; string TotalLetra = ""; string Vendedor = "";
        string Referencia = ""; string Comentario = "";
        string Telefono = ""; string Telefono1 = ""; string FolioDocumento = "";
        string Descuento = "";
        string Regalos = ""; string OrdCompra = ""; string Tabla = ""; string Where = ""; string TipoCliente = "";
        string RequestXml = "";
        string CobroMultiple = "";

        int TipoFactura; 
        /// <summary>
        /// This default ODBC name is used unless args[0] carries a second part after a '|'.
        /// </summary>
        String ODBC = "BDSAV7-1";
        int Tipo; int Folio, FolioFacturaC, Z;
        int CFDIFoliador;
        DateTime FechaEmision;
        byte[] CodigoQRb;
        bool ExisteFolio;

        /// <summary>
        /// Expected args: [0] base name, optionally "base|odbc"; [1] serie; [2] document folio,
        /// whose format depends on the type; [3] user id; [4] certificate password; [5] numeric
        /// type code. The method returns true only when the SAT acknowledgment contains status 201
        /// or 202. Several failures call Environment.Exit(1) instead of returning, so the caller
        /// gets no result in those cases.
        /// </summary>
        public bool GeneraSolicitudCancelacion(string[] args)
        {
            Error = "";
            try
            {
                // A missing argument throws IndexOutOfRangeException, and a non-numeric args[5]
                // makes Convert.ToInt32 throw. Both land in the catch below, which sets Error and
                // returns false. For example, passing only five arguments fails when args[5] is
                // read.
                try
                {
                    // With args[1]="A" and args[2]="125", FolioDocumento becomes "A-125". It is
                    // used only to build RequestXml.
                    FolioDocumento = args[1].ToString() + "-" + args[2].ToString();
                    Base = args[0].ToString();
                    Serie = args[1].ToString();
                    UserId = args[3].ToString();
                    CFDCertificadoPass = args[4].ToString();
                    Tipo = Convert.ToInt32(args[5]);
                    CFDDirectorio = "";

                    // "Empresa|ODBC2" gives Base "Empresa" and ODBC "ODBC2". Any parts after the
                    // second are ignored, and without a '|' the default ODBC stays.
                    if (Base.Contains("|"))
                    {
                        string[] DatosBase = Base.Split('|');
                        Base = DatosBase[0];
                        ODBC = DatosBase[1];
                    }
                    // A type code not listed here matches no case. The document fields,
                    // LeyendaProceso, NombreXsl and RequestXml then keep their earlier values, and
                    // no error is raised at this point.
                    switch (Tipo)
                    {
                        case 401:// Factura normal
                        case 402:// Recargo Cargos
                        case 403:// Factura1
                            Factura = args[2].ToString();
                            LeyendaProceso = " Factura: " + Factura;
                            NombreXsl = "SAV71-CFDI.xsl";
                            RequestXml = "FAC_" + FolioDocumento + "requestSC.xml";
                            break;
                        case 404://Nota de Credito
                            NotaCredito = args[2].ToString();
                            LeyendaProceso = " Nota de Crédito: " + NotaCredito;
                            NombreXsl = "SAV71-CFDI-NC.xsl";
                            RequestXml = "NCred_" + FolioDocumento + "requestSC.xml";
                            break;
                        case 405://Devolucion
                            Devolucion = args[2].ToString();
                            LeyendaProceso = " Devolución: " + Devolucion;
                            NombreXsl = "SAV71-CFDI-NC.xsl";
                            RequestXml = "Dev_ " + FolioDocumento + "requestSC.xml";
                            break;
                        case 203://Cobro Multiple CFD
                            CobroMultiple = args[2].ToString();
                            LeyendaProceso = " Cobro Múltiple: " + Serie + " " + CobroMultiple;
                            NombreXsl = "SAV71-CFDI-CM.xsl";
                            RequestXml = "CM_" + FolioDocumento + "requestSC.xml";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Error = "No se tienen los parametros necesarios para el proceso." + ex.Message;
                    return(false);
                }
                // The result comes back on c. A non-empty c.Error counts as failure; otherwise
                // c.MiConeccionS2 becomes the connection string for both connections.
                dbSAV.Conexion c = new dbSAV.Conexion();
                c.LeeBaseDeDatos(Globales.MiConeccionS, Base, ODBC);

                // The placeholders give both variables a value on every path the compiler sees.
                // Environment.Exit is an ordinary call to the compiler, so without these lines the
                // later Close and Dispose calls would not compile.
                SqlConnection connection = new SqlConnection("");
                SqlConnection connectionP = new SqlConnection("");
                if (c.Error != "")
                {
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".No se ha podido establecer el ODBC de la Base." + c.Error, R);
                    // Environment.Exit ends the whole process with code 1. The method neither
                    // returns nor sets Error, and the outer catch is never reached.
                    Environment.Exit(1);
                }
                else
                {
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + "." + c.BaseValor, R);
                    connection = new SqlConnection(c.MiConeccionS2); connectionP = new SqlConnection(c.MiConeccionS2);
                    // Both connections use the same string. If either Open throws, both are closed
                    // and disposed before exiting; closing a connection that never opened does not
                    // throw.
                    try
                    {
                        connection.ConnectionString = c.MiConeccionS2; connection.Open();
                        connectionP.ConnectionString = c.MiConeccionS2; connectionP.Open();
                    }
                    catch (Exception ex)
                    {
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".No se ha podido establecer la conexión con el servidor." + ex.Message, R);
                        connection.Close(); connection.Dispose();
                        connectionP.Close(); connectionP.Dispose();
                        Environment.Exit(1);
                    }
                }
                // csd and response start as empty objects and are replaced later by the results of
                // CargarDesdeArchivo and SolicitudCancelacion.
                Licencia l = new Licencia();
                CertificadoSelloDigital csd = new CertificadoSelloDigital();
                Scisa.eFact.SDK3.eFact eFact = new Scisa.eFact.SDK3.eFact();
                Scisa.eFact.SDK3.CFDI.Comprobante cfd = new Scisa.eFact.SDK3.CFDI.Comprobante();
                Scisa.eFact.SDK3.CFDI.ComprobanteEmisor emisor = new Scisa.eFact.SDK3.CFDI.ComprobanteEmisor();
                
                Scisa.eFact.SDK3.CancelcionServiceResponse response = new Scisa.eFact.SDK3.CancelcionServiceResponse();
                dbSAV.SAVParam pa = new dbSAV.SAVParam();
                dbSAV.SAVFactCFD fc = new dbSAV.SAVFactCFD();
                dbSAV.SAVFactC fcc = new dbSAV.SAVFactC();
                dbSAV.SAVFactC1 fcc1 = new dbSAV.SAVFactC1();
                dbSAV.SAVNCred me = new dbSAV.SAVNCred();
                dbSAV.SAVDevC de = new dbSAV.SAVDevC();
                dbSAV.SAVVtaC vc = new dbSAV.SAVVtaC();
                dbSAV.SAVFactCobM cm = new dbSAV.SAVFactCobM();
                dbSAV.SAVFactCobMCFD cmc = new dbSAV.SAVFactCobMCFD();
               
                // x.LeeXml is called inside the lookup try below, so any exception it throws takes
                // that block's logging and exit path.
                Xml x = new Xml();

                // The log line after this call reports Globales.VersionBD next to the program's
                // version date.
                globales.LeeVersionBD(connection);
                Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".VersionAPI:" + ControlVersion.VersionFecha + " DBVersionFecha:" + Globales.VersionBD, R); 
                Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Lee Series de SCISA/ Emisor / Expedido en",R);
                // LeeSeries gets every document id, whichever type applies. Its results are read
                // from globales fields, and an empty globales.Error is treated as success.
                globales.LeeSeries(Serie, Tipo, Factura, NotaCredito, 0, CobroMultiple, connection);
                if (globales.Error == "")
                {
                    SerieC = globales.SerieC;
                    emisor.Rfc = globales.RFC;
                    // A backslash is appended so file names can be joined directly: a directory
                    // "Certs" becomes "Certs\", and the certificate path becomes "Certs\" plus
                    // CFDCertificado.
                    CFDDirectorio = globales.CFDDirectorio+"\\"; CFDCertificado = globales.CFDCertificado;
                    CFDLlavePrivada = globales.CFDLlavePrivada;
                    CFDIFoliador = globales.CFDIFoliador;
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".RFC: " + globales.RFC + " Serie:" + SerieC, R);
                }
                else
                {
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Error al Leer la serie." + globales.Error, R);
                    connection.Close(); connection.Dispose();
                    connectionP.Close(); connectionP.Dispose();
                    return(false);
                }
                // The log line writes the literal "Ok" for the certificate password, not its
                // value.
                Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ". Base:" + Base + " .TipoComprobante:" + 
                    Serie  + " ." + LeyendaProceso + " .UserId:" + UserId + " .CFDICertificadoPass: Ok  .Tipo: " + Tipo.ToString() + "  .CFDIFoliador: " + CFDIFoliador.ToString() , R);
                pa.LeeParametros(connection);
                // RutaArchivos is the base folder of the stored XML files. Type 203 replaces it
                // with RutaArchivosCobro below.
                RutaArchivo = pa.RutaArchivos+"\\";
                try
                {                                  
                    // Each case fills fc with the fields used next: ExisteFolio, FolioC, FechaAlta
                    // and NombreCFD. An unlisted type reads nothing.
                    switch (Tipo)
                    {
                        case 401://Factura normal 
                            fc.LeeFactCFD(Serie, Factura, connection);
                            break;
                        case 402://Recargos CXC  
                            // The folio must have at least five dash-separated parts. For
                            // "3-1-15-2-870" the values are Sucursal "3", Caja "1", CorteD "15",
                            // CorteT "2" and Venta "870". Fewer parts throw into the catch below,
                            // which exits; extra parts are ignored.
                            string[] rec = Factura.Split('-');
                            Sucursal = rec[0].ToString(); Caja = rec[1].ToString();
                            CorteD = rec[2].ToString(); CorteT = rec[3].ToString(); Venta = rec[4].ToString();
                            fc.LeeVtaCFD(Sucursal, Caja, CorteD, CorteT, Venta, connection);
                            break;
                        case 403://Factura1 normal
                            fc.LeeFactC1CFD(Factura, connection);
                            break;
                        case 404://Nota de Credito
                            fc.LeeNCredCFD(Serie, NotaCredito, connection);
                            break;
                        case 405://Devolucion
                            // The split works as in the 402 case, but Devolucion is overwritten
                            // with its fifth part. LeyendaProceso, built earlier, keeps the full
                            // dashed string.
                            string[] dev = Devolucion.Split('-');
                            Sucursal = dev[0]; Caja = dev[1]; CorteD = dev[2]; CorteT = dev[3]; Devolucion = dev[4];
                            fc.LeeDevCFD(Sucursal, Caja, CorteD, CorteT, Devolucion, connection);
                            break;
                        case 203://Cobro CFD
                            fc.LeeCobroCFD(Serie, CobroMultiple, connection);
                            RutaArchivo = pa.RutaArchivosCobro + "\\";
                            break;
                    }
                    // FolioC goes through ToString and int.Parse. A non-numeric value, or one
                    // outside the int range, throws into the catch below.
                    ExisteFolio = fc.ExisteFolio; FolioFacturaC = int.Parse(fc.FolioC.ToString());
                    // Month and day are zero-padded to two digits, so March 7 gives m "03" and d
                    // "07". Only y and m are used to build the folder name.
                    y = fc.FechaAlta.Year.ToString(); m = fc.FechaAlta.Month.ToString(); if (m.Length == 1) { m = "0" + m; }
                    d = fc.FechaAlta.Day.ToString(); if (d.Length == 1) { d = "0" + d; }
                    switch (Tipo)
                    {
                        case 203:
                            if (pa.DirectorioCobroElectronicoAgeM == true)
                            {
                                // With the month-folder flag set, NombreCFD "FAC_A-125.pdf" dated
                                // in March becomes "<year>-03\FAC_A-125.xml". Replace is
                                // case-sensitive and changes every ".pdf", and a name without
                                // ".pdf" stays as it is.
                                NombreArchivo = y.ToString() + "-" + m.ToString() + "\\" + fc.NombreCFD.Replace(".pdf", ".xml");
                            }
                            else
                            {
                                NombreArchivo = fc.NombreCFD.Replace(".pdf", ".xml");
                            }
                            break;
                        case 401:
                        case 402:
                        case 403:
                        case 404:
                        case 405:
                            // Invoices, notes and returns use DirectorioFacElectronicaAgeMes,
                            // while payments use DirectorioCobroElectronicoAgeM. An unlisted type
                            // leaves NombreArchivo unchanged.
                            if (pa.DirectorioFacElectronicaAgeMes == true)
                            {
                                NombreArchivo = y.ToString() + "-" + m.ToString() + "\\" + fc.NombreCFD.Replace(".pdf", ".xml");
                            }
                            else
                            {
                                NombreArchivo = fc.NombreCFD.Replace(".pdf", ".xml");
                            }
                            break;
                    }
                    x.LeeXml(RutaArchivo + NombreArchivo);
                }
                catch (Exception ex)
                {
                    // The log records the exception, the computed file name and fc.Error, so a
                    // failed lookup can be traced from the log alone.
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Error al Buscar el Folio a cancelar." + ex.Message, R);
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".NombreArchivo:" + NombreArchivo, R);
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + "." + fc.Error, R);
                    connection.Close(); connection.Dispose();
                    connectionP.Close(); connectionP.Dispose();
                    Environment.Exit(1);
                }
                
                Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".CFDIFoliador:" + CFDIFoliador.ToString() + ",Serie:" + Serie + ",FolioFacturaC:" +FolioFacturaC.ToString(), R);
                // When CFDIFoliador is 1, folios are read by serie only; otherwise the document's
                // folio is passed as well. In both cases the code then reads RFC, folio range, key
                // and PAC credentials from globales.
                if (CFDIFoliador == 1 )
                {
                    globales.LeeFoliosC(Serie, connection);
                }
                else
                {
                    globales.LeeFolios(Serie, FolioFacturaC.ToString(), connection);
                }
                if (globales.Error == "")
                {
                    l.RFC = globales.RFC;
                    l.Serie = SerieC;
                    // The folio range is cast to long because Licencia stores long values.
                    l.FolioInicial = (long)globales.FolioInicial;
                    l.FolioFinal = (long)globales.FolioFinal; 
                    l.ClaveLicenciaSDK = globales.Llave.Trim(); l.PACUsuario = globales.PACUsuario; l.PACContraseña = globales.PACContraseña;
 
                    // License validity is only logged. An invalid license does not stop the
                    // process here.
                    if (!l.EsValida())
                    {
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Licencia inválida.", R);
                    }
                    else
                    {
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Licencia válida.", R);
                    }
                    bool eDirectorio = Directory.Exists(CFDDirectorio);
                    if (!eDirectorio)
                    {
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".No existen la Ruta:" + CFDDirectorio, R);
                    }
                        // A backslash was appended earlier, so CFDDirectorio is never empty at
                        // this point. Whether the directory exists decides between loading the
                        // certificate and exiting.
                        if (CFDDirectorio != "" & eDirectorio )
                    {
                        try
                        {
                            // The certificate and private key are loaded from CFDDirectorio using
                            // the password from args[4]. If loading throws, the error is logged
                            // and the process exits.
                            csd = CertificadoSelloDigital.CargarDesdeArchivo(CFDDirectorio + CFDCertificado, CFDDirectorio + CFDLlavePrivada, CFDCertificadoPass);
                        }
                        catch (Exception ex)
                        {
                            Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Error al Leer el Certificado." + ex.Message, R);
                            connection.Close(); connection.Dispose();
                            connectionP.Close(); connectionP.Dispose();
                            Environment.Exit(1);
                        }
                    }
                    else
                    {
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".No existen los datos del Certificado para generar El Sello Digital", R);
                        connection.Close(); connection.Dispose();
                        connectionP.Close(); connectionP.Dispose();
                        Environment.Exit(1);
                    }
                }
                else
                {
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Error. Error al Leer Los Folios.", R);
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + "." + globales.Error, R);
                    connection.Close(); connection.Dispose();
                    connectionP.Close(); connectionP.Dispose();
                    return (false);
                }

                cfd.Version = Globales.CFDIVersion;
                cfd.Serie = SerieC; cfd.Folio = FolioFacturaC.ToString();
                // ExisteFolio comes from the document read above. When it is false, the method
                // returns false without contacting the service.
                if (ExisteFolio)
                {
                    try
                    {
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".", R);
                        // TestMode is a static SDK setting, so it applies to every later SDK call
                        // in this process.
                        if (TestMode == true) { Scisa.eFact.SDK3.eFact.TestMode = true; } else { Scisa.eFact.SDK3.eFact.TestMode = false; }
                        // RutaArchivo already ends in a backslash, so Path.Combine joins the two
                        // parts without adding another. This is the same file that x.LeeXml read.
                        Scisa.eFact.SDK3.CFDI.Comprobante cfdI2 = Scisa.eFact.SDK3.CFDI.Comprobante.CargarArchivo(
                            Path.Combine(RutaArchivo, NombreArchivo));
                        response = Scisa.eFact.SDK3.eFact.SolicitudCancelacion(l, csd, cfdI2, null);                            
                        // The acknowledgment is saved before any status check, so rejection
                        // replies are kept too. "FAC_A-125.xml" becomes "FAC_A-125SCanc.xml";
                        // Replace changes every ".xml" in the name.
                        File.WriteAllText(RutaArchivo + NombreArchivo.Replace(".xml", "SCanc.xml"), response.XmlAcuseSAT);
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Respuesta:CodigoError: " + response.CodigoError, R);
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Respuesta:Mensaje: " + response.Mensaje, R);
                        // Status codes are found by exact substring match on the EstatusUUID tag.
                        // Each code present is logged with its own message.
                        if (response.XmlAcuseSAT.IndexOf("<EstatusUUID>201</EstatusUUID>") != -1 )
                        {
                            Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".201-El folio se ha cancelado con éxito. Esperar estatus.", R);
                        }
                        if (response.XmlAcuseSAT.IndexOf("<EstatusUUID>202</EstatusUUID>") != -1)
                        {
                            Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".202-El CFDI ya había sido cancelado previamente. Esperar estatus.", R);
                        }
                        if (response.XmlAcuseSAT.IndexOf("<EstatusUUID>203</EstatusUUID>") != -1)
                        {
                            Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".203-UUID no corresponde al emisor.", R);
                        }
                        if (response.XmlAcuseSAT.IndexOf("<EstatusUUID>204</EstatusUUID>") != -1)
                        {
                            Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".204-El CFDI no aplica para cancelación.", R);
                        }
                        if (response.XmlAcuseSAT.IndexOf("<EstatusUUID>205</EstatusUUID>") != -1)
                        {
                            Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".205-El UUID no existe o no ha sido procesado por el SAT.", R);
                        }
                        if (response.XmlAcuseSAT.IndexOf("<EstatusUUID>211</EstatusUUID>") != -1)
                        {
                            Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".211-La cancelación está en proceso.", R);
                        }
                        if (response.XmlAcuseSAT.IndexOf("<EstatusUUID>213</EstatusUUID>") != -1)
                        {
                            Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".213-La cancelación fue rechazada.", R);
                        }
                        if (response.XmlAcuseSAT.IndexOf("<EstatusUUID>402</EstatusUUID>") != -1)
                        {
                            Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".402-El Contribuyente no se encuentra el la LCO o la validez de obligaciones se reporta como negativa.", R);
                        } 
                        if (!String.IsNullOrEmpty(response.XmlAcuseSAT))
                        {
                            // Only 201 or 202 count as success. Type 401 updates the invoice
                            // record with the response message and "Cancelado"; the other types
                            // update nothing but still return true. A failed update is only logged
                            // and does not change the result.
                            if (response.XmlAcuseSAT.IndexOf("<EstatusUUID>201</EstatusUUID>") != -1 || response.XmlAcuseSAT.IndexOf("<EstatusUUID>202</EstatusUUID>") != -1)
                            {
                                switch (Tipo)
                                {
                                    case 401:// Factura normal
                                        fc.ActualizaFactCFDSolCancelacion(Serie, Factura, response.Mensaje, "Cancelado", connection);
                                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Factura: " + SerieC + "-" + FolioFacturaC.ToString(), R);
                                            break;
                                    case 402://Recargos CXCs
                                    case 403://Factura1 normal
                                    case 404://Nota de Credito
                                    case 405://Devolucion
                                    case 203://CFD Cobro
                                        break;
                                }
                                if (fc.Error != "")
                                {
                                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Error al actualizar CFD: " + fc.Error, R);
                                }
                                connection.Close(); connection.Dispose();
                                connectionP.Close(); connectionP.Dispose();
                                return (true);
                            }
                        }
                        // This line is reached when the acknowledgment is empty or contains
                        // neither 201 nor 202, for example 205 or 211.
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".La respuesta fue nula o no cancelable, verificar...", R);
                        connection.Close(); connection.Dispose();
                        connectionP.Close(); connectionP.Dispose();
                        return(false);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from loading the XML, calling the SDK or writing the file are
                        // logged here, and the method returns false without setting Error.
                        Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".Error al solicitar la cancelación del Cfdi." + ex.Message, R);
                        connection.Close(); connection.Dispose();
                        connectionP.Close(); connectionP.Dispose();
                        return (false);
                    }
                    
                }
                else
                {
                    Str.WriteStr("Solicitud Cancelación. Tipo:" + Tipo.ToString() + ".No existe el Folio del Documento a cancelar", R);
                    connection.Close(); connection.Dispose();
                    connectionP.Close(); connectionP.Dispose();
                    return(false);
                } 
            }
            catch (Exception ex)
            {
                // Only this catch and the argument catch fill Error. Other failures leave Error
                // empty and report only to the log.
                Error = (ex.Message);
                return(false);
            }
        }
    }
}

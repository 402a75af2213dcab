/*
 * Checks a stored fiscal document against its XML file and the SAT status service, then writes the
 * result back to the database. ValidaDocumento opens a SQL connection from the first argument and
 * picks a flow by Tipo: 100 for payment receptions, 101 for supplier credit notes and 102 for
 * payment complements on chequebook movements. Each flow reads the database record to get the XML
 * file name, parses the file with Xml or XmlCobro, and checks RFCs and the total against the
 * record. It then queries the service and stores Valida and Estado. Progress and failures are
 * written to the log through Str, and the class fields carry values from one step to the next
 * within a call.
 */
using System;
using System.Net;
using System.Xml;
using ZalreDex.wsSAT;
using System.Configuration;
using System.Web.Services.Protocols;

namespace ZalreDex
{
    /// <summary>
    /// The fields below are filled during ValidaDocumento and read by later steps of the same call;
    /// they are instance state, not locals.
    /// </summary>
    class ValidacionSAT
    {
        StrWrite Str = new StrWrite();
        string R = Globales.R;
        Globales globales = new Globales();
        string Base;
        string Serie;
        /// <summary>
        /// Validation flag written to the database; it stays "0" unless the service answers
        /// "Vigente", which sets it to "1".
        /// </summary>
        string Valida = "0";
        string NumRec;
        string NombreArchivoXml = "";
        string RutaArchivo = "";
        string Estado = "";
        /// <summary>
        /// Default data source name; it is replaced when the first argument has the form
        /// base|source.
        /// </summary>
        string ODBC = "BDSAV7-1";
        string RFCEmisor;
        string RFCReceptor;
        /// <summary>
        /// Total2 keeps the raw total text from the XML and is parsed as a float when the record is
        /// saved; Total below holds the same amount in fixed 10.6 form for comparisons and the
        /// service query.
        /// </summary>
        string Total2;
        string Total;
        string UUID;
        string Sucursal = "";
        string NCredito = "";
        char Cero = '0';
        /// <summary>
        /// Amount allowed in the tolerance comparison: the series tolerance, plus the reception's
        /// included discount for some suppliers.
        /// </summary>
        decimal Tolerancia = 0;
        public string Error = "";
        /// <summary>
        /// Set true when the receptor RFC matched the branch RFC, so the series-level receptor
        /// check can be skipped.
        /// </summary>
        bool RFCReceptorEncontrado = false;

        /// <summary>
        /// Returns the appSettings value under the key ServicioDiverza; ConfigurationManager
        /// returns null when that key is absent.
        /// </summary>
        public static string GetwsUrl()
        {
            return ConfigurationManager.AppSettings["ServicioDiverza"];
        }

        /// <summary>
        /// Returns true only when the chosen flow gets through the status query and its update call
        /// without an exception. A document that is not "Vigente" still returns true, with Valida
        /// stored as "0". args[0] is the database name and args[1] the series (the supplier in type
        /// 102); the other arguments depend on Tipo. A connection failure, or a credit note read or
        /// validation failure, ends the process with exit code 1 instead of returning.
        /// </summary>
        public Boolean ValidaDocumento(string[] args, int Tipo)
        {
            Error = "";
            Str.WriteStr("VersionAPI: " + ControlVersion.VersionFecha, R);
            try
            {
                Base = args[0].ToString();
                Serie = args[1].ToString();

                // Example: "Empresa|DSN2" gives Base "Empresa" and ODBC "DSN2"; anything after a
                // second pipe is ignored.
                if (Base.Contains("|"))
                {
                    string[] s = Base.Split('|');
                    Base = s[0];
                    ODBC = s[1];
                }

                Str.WriteStr("Base:" + Base + ",ODBC:" + ODBC, R);

                // LeeBaseDeDatos resolves the connection string for the named base. A non-empty
                // Error means there is no usable string, and the process exits with code 1 because
                // no step below can run without the database.
                dbSAV.Conexion conexion = new dbSAV.Conexion();
                conexion.LeeBaseDeDatos(Globales.MiConeccionS, Base, ODBC);
                System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection();
                if (conexion.Error != "")
                {
                    Str.WriteStr("No se ha podido establecer el ODBC de la Base." + conexion.Error, R);
                    Environment.Exit(1);
                }
                else
                {
                    Str.WriteStr(conexion.BaseValor, R);
                    con = new System.Data.SqlClient.SqlConnection(conexion.MiConeccionS2);
                    try
                    {
                        con.ConnectionString = conexion.MiConeccionS2;
                        // If the connection cannot be opened, the process exits with code 1 after
                        // closing and disposing the connection.
                        con.Open();
                    }
                    catch (Exception ex)
                    {
                        Str.WriteStr("No se ha podido establecer la conexión con el servidor." + ex.Message, R);
                        con.Close();
                        con.Dispose();
                        Environment.Exit(1);
                    }
                }

                // TLS 1.2 is set for the process before any status query in the cases below.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;


                switch (Tipo)
                {
                    /*VALIDA Y ACTUALIZA RECEPCIÓN DE PAGO*/
                    case 100:
                        try
                        {
                            // For type 100, args[2] is the reception number within the series.
                            NumRec = args[2].ToString();

                            Str.WriteStr("Recepción: " + Serie + " - " + NumRec, R);

                            ConsultaCFDIService WCFDI = new ConsultaCFDIService();
                            Acuse acuse = new Acuse();

                            dbSAV.SAVRecC SAVRecC = new dbSAV.SAVRecC();
                            dbSAV.SAVFactSerie SAVFactSerie = new dbSAV.SAVFactSerie();
                            dbSAV.SAVProveedor SAVProveedor = new dbSAV.SAVProveedor();
                            dbSAV.SAVSucursal SAVSucursal = new dbSAV.SAVSucursal();

                            // The reception record gives the XML file name (without extension) and
                            // the branch. If it cannot be read, the connection is closed and the
                            // method returns false.
                            SAVRecC.LeeRecC(Serie, NumRec, con);
                            if (SAVRecC.Error == "")
                            {
                                NombreArchivoXml = SAVRecC.NombreArchivo + ".xml";
                                Sucursal = SAVRecC.Sucursal;
                            }
                            else
                            {
                                Str.WriteStr("Error al leer la Recepción de Pago.savrecc.LeeRecC." + SAVRecC.Error, R);
                                con.Close();
                                con.Dispose();
                                return false;
                            }

                            try
                            {
                                Xml LeeFactura = new Xml();
                                dbSAV.SAVParam SAVParam = new dbSAV.SAVParam();
                                SAVParam.LeeParametros(con);

                                // The XML is looked up in the receptions folder from the
                                // parameters table, so the file name from the record is joined to
                                // that folder.
                                RutaArchivo = SAVParam.RutaArchivosRec + @"\";

                                LeeFactura.LeeXml(RutaArchivo + NombreArchivoXml);
                                RFCEmisor = LeeFactura.RFCEmisor;
                                RFCReceptor = LeeFactura.RFCReceptor;
                                Total2 = LeeFactura.Total;
                                // An integer total gets ".00" added so that the split on the dot
                                // below always yields two parts; for example "1500" becomes
                                // "1500.00".
                                if (LeeFactura.Total.IndexOf(".") == -1)
                                {
                                    LeeFactura.Total = LeeFactura.Total + ".00";
                                }
                                // String.Format applies no numeric pattern to a string argument,
                                // so the padding on the next lines builds the fixed form. For
                                // example "1234.5" becomes "0000001234.500000", and an empty total
                                // becomes "0000000000.000000".
                                Total = string.Format("{0:0000000000.000000}", LeeFactura.Total);
                                string[] x = Total.Split('.');
                                Total = x[0].ToString().PadLeft(10, Cero) + "." + x[1].ToString().PadRight(6, Cero);
                                UUID = LeeFactura.UUID;
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("Archivo xml no encontrado." + ex.Message, R);
                                return false;
                            }

                            // Hyphens are removed from the branch RFC before it is logged and
                            // compared, because the XML RFC is compared without them.
                            Str.WriteStr("Xml - RFCEmisor: " + RFCEmisor + ", RFCReceptor: " + RFCReceptor + ", Total: " + Total2 + ", NCredito: " + SAVRecC.NCredito + ", UUID: " + UUID + ", Sucursal: " + Sucursal + ", RCFSucursal:" + SAVSucursal.LeeRFCSucursal(Sucursal, con).Replace("-", ""), R);

                            try
                            {
                                // The check runs only when the reception has a branch and that
                                // branch has an RFC. A mismatch rejects the document at once. If
                                // there is no branch RFC, the flag stays false and the series
                                // check below decides.
                                if (Sucursal != "" && SAVSucursal.LeeRFCSucursal(Sucursal, con) != "")
                                {
                                    RFCReceptorEncontrado = SAVSucursal.LeeRFCSucursal(Sucursal, con).Replace("-", "") == RFCReceptor;
                                    if (!RFCReceptorEncontrado)
                                    {
                                        Str.WriteStr("El archivo xml no corresponde con la Recepción - validación en sucursal. RFCReceptor Xml : " + RFCReceptor, R);
                                        con.Close();
                                        con.Dispose();
                                        return false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("Error al validar la Recepción." + ex.Message, R);
                                con.Close();
                                con.Dispose();
                                return false;
                            }

                            try
                            {
                                // Fallback when the branch did not confirm the receptor: the RFC
                                // must be accepted by ValidaRFCReceptor against the configured
                                // series.
                                if (!RFCReceptorEncontrado)
                                {
                                    if (!SAVFactSerie.ValidaRFCReceptor(RFCReceptor, con))
                                    {
                                        Str.WriteStr("El archivo xml no corresponde con la Recepción - validación en series. RFCReceptor Xml : " + RFCReceptor, R);
                                        con.Close();
                                        con.Dispose();
                                        return false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("Error al validar la Recepción." + ex.Message, R);
                                con.Close();
                                con.Dispose();
                                return false;
                            }

                            try
                            {
                                // RecepcionValida compares the padded XML total and the emisor RFC
                                // with the reception record; on failure the stored total and RFC
                                // are logged for comparison.
                                if (!SAVRecC.RecepcionValida(Serie, NumRec, Total, RFCEmisor, con))
                                {
                                    Str.WriteStr("El archivo xml no corresponde con la Recepción. Rec. Total : " + SAVRecC.TotalRecepcion.ToString() + ", RFC: " + SAVRecC.RFCRecepcion + "." + SAVRecC.Error, R);
                                    con.Close();
                                    con.Dispose();
                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("Error al validar la Recepción." + ex.Message, R);
                                con.Close();
                                con.Dispose();
                                return false;
                            }
                            //Tolerancia
                            try
                            {
                                // Series lookup for the tolerance. If the exact series is not
                                // found, the lookup is retried with digits and hyphens removed, so
                                // "AB-12" is retried as "AB".
                                SAVFactSerie.LeeFactSerie(Serie, con);

                                if (SAVFactSerie.Error != "")
                                {
                                    string s = System.Text.RegularExpressions.Regex.Replace(Serie, @"[\d-]", string.Empty);
                                    SAVFactSerie.LeeFactSerie(s, con);
                                }

                                SAVProveedor.LeeProveedor(SAVRecC.Proveedor, con);
                                Tolerancia = SAVFactSerie.ValidaXMLTolerancia;
                                // The reception's included discount is added to the tolerance only
                                // when the supplier has both RecepOCAjustes and NCDescuentosAut
                                // set.
                                if (SAVProveedor.RecepOCAjustes && SAVProveedor.NCDescuentosAut)
                                {
                                    Tolerancia = Tolerancia + SAVRecC.DescuentoIncluidoCImp;
                                }

                                // Second check of the same document, this time allowing the total
                                // to differ by up to Tolerancia.
                                if (!SAVRecC.RecepcionValidaTolerancia(Serie, NumRec, Total, RFCEmisor, Tolerancia, con))
                                {
                                    Str.WriteStr("El archivo xml no corresponde con la Recepción-Tolerancia. Rec. Total : " + SAVRecC.TotalRecepcion.ToString() + ", Tolerancia: " + Tolerancia.ToString() + "." + SAVRecC.Error, R);
                                    con.Close();
                                    con.Dispose();
                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("Error al validar la Recepción Tolerancia." + ex.Message, R);
                                con.Close();
                                con.Dispose();
                                return false;
                            }
                            //Tolerancia
                            if (RFCEmisor != "" && RFCReceptor != "" && UUID != "")
                            {
                                try
                                {
                                    // The query expression joins emisor RFC (re), receptor RFC
                                    // (rr), the padded 10.6 total (tt) and the UUID (id).
                                    acuse = WCFDI.Consulta("?re=" + RFCEmisor + "&rr=" + RFCReceptor + "&tt=" + Total + "&id=" + UUID);
                                    Estado = acuse.Estado;

                                    Str.WriteStr("Estado: " + Estado, R);
                                    if (acuse.Estado == "Vigente")
                                    {
                                        Valida = "1";
                                    }
                                    // The status is saved whether or not it is "Vigente". An
                                    // update error is only logged, so the call can still return
                                    // true.
                                    SAVRecC.ActualizaRecC(Serie, NumRec, Valida, Estado, UUID, float.Parse(Total2), con);
                                    if (SAVRecC.Error != "")
                                    {
                                        Str.WriteStr(" Error: " + SAVRecC.Error, R);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Str.WriteStr(ex.Message, R);
                                    // If the query or update throws, the current Valida and Estado
                                    // are still written (Estado may be empty), and false is
                                    // returned.
                                    SAVRecC.ActualizaRecC(Serie, NumRec, Valida, Estado, UUID, float.Parse(Total2), con);
                                    return false;
                                }
                            }
                            else
                            {
                                Str.WriteStr("Datos del archivo xml no encontrados.", R);
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            Str.WriteStr(ex.Message, R);
                            return false;
                        }
                        // Leaving the switch with break is the only path to the final close and
                        // the true result.
                        break;
                    /*VALIDA Y ACTUALIZA NOTA DE CRÉDITO DE PROVEEDORES*/
                    case 101:
                        try
                        {
                            // For type 101, args[2] is the credit note number within the series.
                            NCredito = args[2].ToString();
                            Str.WriteStr("NCredito: " + Serie + " - " + NCredito, R);

                            dbSAV.SAVNCredP SAVNCredP = new dbSAV.SAVNCredP();

                            // Unlike the reception flow, a failed read here ends the process with
                            // exit code 1 and does not return.
                            SAVNCredP.LeeNCredito(Serie, NCredito, con);
                            if (SAVNCredP.Error == "")
                            {
                                NombreArchivoXml = SAVNCredP.NombreArchivo + ".xml";
                            }
                            else
                            {
                                Str.WriteStr("Error.savncredp.LeeNCredito." + SAVNCredP.Error, R);
                                con.Close();
                                con.Dispose();
                                Environment.Exit(1);
                            }

                            try
                            {
                                Xml LeeFactura = new Xml();
                                dbSAV.SAVParam SAVParam = new dbSAV.SAVParam();
                                SAVParam.LeeParametros(con);

                                RutaArchivo = SAVParam.RutaArchivosRec + @"\";

                                // The credit note XML is read from the same receptions folder and
                                // normalized to the 10.6 total form as in type 100.
                                LeeFactura.LeeXml(RutaArchivo + NombreArchivoXml);                                
                                RFCEmisor = LeeFactura.RFCEmisor;
                                RFCReceptor = LeeFactura.RFCReceptor;
                                Total2 = LeeFactura.Total;
                                if (LeeFactura.Total.IndexOf(".") == -1)
                                {
                                    LeeFactura.Total = LeeFactura.Total + ".00";
                                }

                                Total = string.Format("{0:0000000000.000000}", LeeFactura.Total);
                                string[] x = Total.Split('.');
                                Total = x[0].ToString().PadLeft(10, Cero) + "." + x[1].ToString().PadRight(6, Cero);
                                UUID = LeeFactura.UUID;
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("Archivo xml no encontrado." + ex.Message, R);
                                return false;
                            }

                            Str.WriteStr("Xml - RFCEmisor: " + RFCEmisor + " RFCReceptor: " + RFCReceptor + " Total: " + Total2 + " UUID: " + UUID, R);

                            try
                            {
                                // NCreditoValida compares the padded total and the emisor RFC with
                                // the credit note record. A mismatch or an exception ends the
                                // process with exit code 1.
                                if (!SAVNCredP.NCreditoValida(Serie, NCredito, Total, RFCEmisor, con))
                                {
                                    Str.WriteStr("El archivo xml no corresponde con la Nota de Cédito. Total : " + SAVNCredP.TotalNCredito.ToString() + ", RFC: " + SAVNCredP.RFCNCredito + "." + SAVNCredP.Error, R);
                                    con.Close();
                                    con.Dispose();
                                    Environment.Exit(1);
                                }
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("Error al validar la Nota de Crédito." + ex.Message, R);
                                con.Close();
                                con.Dispose();
                                Environment.Exit(1);
                            }

                            if (RFCEmisor != "" && RFCReceptor != "" && UUID != "")
                            {
                                try
                                {
                                    ConsultaCFDIService WCFDI = new ConsultaCFDIService();
                                    Acuse acuse = new Acuse();
                                    acuse = WCFDI.Consulta("?re=" + RFCEmisor + "&rr=" + RFCReceptor + "&tt=" + Total + "&id=" + UUID);
                                    Estado = acuse.Estado;

                                    Str.WriteStr("Estado: " + Estado, R);
                                    if (acuse.Estado == "Vigente")
                                    {
                                        Valida = "1";
                                    }
                                    // The credit note update stores Valida, Estado and UUID but
                                    // not the total.
                                    SAVNCredP.ActualizaNCredP(Serie, NCredito, Valida, Estado, UUID, con);
                                    if (SAVNCredP.Error != "")
                                    {
                                        Str.WriteStr(" Error: " + SAVNCredP.Error, R);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Str.WriteStr(ex.Message, R);
                                    SAVNCredP.ActualizaNCredP(Serie, NCredito, Valida, Estado, UUID, con);
                                    return false;
                                }
                            }
                            else
                            {
                                Str.WriteStr("Datos del archivo xml no encontrados.", R);
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            Str.WriteStr(ex.Message, R);
                            return false;
                        }
                        break;
                    /*VALIDA Y ACTUALIZA COMPLEMENTO DE PAGO*/
                    case 102:
                        try
                        {
                            // For type 102 the arguments are supplier, bank, chequebook and
                            // movement key in args[1] to args[4], and the user id in args[6],
                            // which is only used in log lines.
                            string Prov = args[1].ToString();
                            string Banco = args[2].ToString();
                            string Chequera = args[3].ToString();
                            string CCH = args[4].ToString();
                            string UserId = args[6].ToString();
                            string Anio = "";
                            string Mes = "";

                            Str.WriteStr("UserId: " + UserId + ". Valida Complemento de Pago." + Prov + "," + Banco + "," + Chequera + "," + CCH, R);

                            ConsultaCFDIService WCFDI = new ConsultaCFDIService();
                            Acuse acuse = new Acuse();                            
                            dbSAV.SAVCheqPM SAVCheqPM = new dbSAV.SAVCheqPM();

                            // These four keys identify the movement record, which gives the XML
                            // file name and the year and month used in its folder path.
                            SAVCheqPM.LeeCheqPM(Prov, Banco, Chequera, CCH, con);
                            if (SAVCheqPM.Error == "")
                            {
                                NombreArchivoXml = SAVCheqPM.NombreArchivo + ".xml";
                                Anio = SAVCheqPM.Anio;
                                Mes = SAVCheqPM.Mes;
                            }
                            else
                            {
                                Str.WriteStr("Error al leer el Movimiento de Chequera.savcheqpm.LeeCheqPM." + SAVCheqPM.Error, R);
                                con.Close();
                                con.Dispose();
                                return false;
                            }

                            try
                            {                            
                                XmlCobro LeeFactura = new XmlCobro();
                                dbSAV.SAVParam SAVParam = new dbSAV.SAVParam();
                                SAVParam.LeeParametros(con);

                                // When DirectorioCPMElectronicaAgeMes is set, the file is looked
                                // for under DirectorioCPMElectronica\Anio\Mes\ instead of directly
                                // in the folder.
                                RutaArchivo = SAVParam.DirectorioCPMElectronica + @"\";
                                if (SAVParam.DirectorioCPMElectronicaAgeMes)
                                {
                                    RutaArchivo = RutaArchivo + Anio + @"\" + Mes + @"\";
                                }

                                LeeFactura.LeeXml(RutaArchivo + NombreArchivoXml);
                                RFCEmisor = LeeFactura.EmisorRfc;
                                RFCReceptor = LeeFactura.ReceptorRfc;
                                // Total2 takes the payment complement's Monto, while the padded
                                // Total comes from the comprobante's Total attribute; the padded
                                // value is compared and queried, and the Monto is saved.
                                Total2 = LeeFactura.Monto;
                                if (LeeFactura.Total.IndexOf(".") == -1)
                                {
                                    LeeFactura.Total = LeeFactura.Total + ".00";
                                }
                                Total = string.Format("{0:0000000000.000000}", LeeFactura.Total);
                                string[] x = Total.Split('.');
                                Total = x[0].ToString().PadLeft(10, Cero) + "." + x[1].ToString().PadRight(6, Cero);
                                UUID = LeeFactura.UUID;
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("Archivo xml no encontrado." + ex.Message, R);
                                return false;
                            }

                            Str.WriteStr("UserId: " + UserId + ".Xml - RFCEmisor: " + RFCEmisor + " RFCReceptor: " + RFCReceptor + " Total: " + Total2 + " UUID: " + UUID, R);

                            try
                            {
                                dbSAV.SAVFactSerie SAVFactSerie = new dbSAV.SAVFactSerie();

                                // Only the series-level receptor check applies here; there is no
                                // branch check for movements.
                                if (!SAVFactSerie.ValidaRFCReceptor(RFCReceptor, con))
                                {
                                    Str.WriteStr("UserId: " + UserId + ".El archivo xml no corresponde con el Mov. de Chequera. RFCReceptor Xml : " + RFCReceptor, R);
                                    con.Close();
                                    con.Dispose();
                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("UserId: " + UserId + ".Error al validar el RFC." + ex.Message, R);
                                con.Close();
                                con.Dispose();
                                return false;
                            }

                            try
                            {
                                // MovChequeraValida compares the padded total and emisor RFC with
                                // the movement; on a mismatch, its SQL text is logged too.
                                if (!SAVCheqPM.MovChequeraValida(Prov, Banco, Chequera, CCH, Total, RFCEmisor, con))
                                {
                                    Str.WriteStr("UserId: " + UserId + ".El archivo xml no corresponde con el Movimiento de Chequera. Total : " + SAVCheqPM.Total.ToString() + ", RFC: " + SAVCheqPM.RFC + "." + SAVCheqPM.Error, R);
                                    Str.WriteStr("UserId: " + UserId + ".Sql:" + SAVCheqPM.Sql, R);
                                    con.Close();
                                    con.Dispose();
                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Str.WriteStr("UserId: " + UserId + ".Error al validar el Movimiento de Chequera." + ex.Message, R);
                                con.Close();
                                con.Dispose();
                                return false;
                            }

                            if (RFCEmisor != "" && RFCReceptor != "" && UUID != "")
                            {
                                try
                                {
                                    acuse = WCFDI.Consulta("?re=" + RFCEmisor + "&rr=" + RFCReceptor + "&tt=" + Total + "&id=" + UUID);
                                    Estado = acuse.Estado;

                                    Str.WriteStr("Estado: " + Estado, R);
                                    if (acuse.Estado == "Vigente")
                                    {
                                        Valida = "1";
                                    }
                                    // The movement is updated with the status and the Monto as a
                                    // float; an update error is only logged.
                                    SAVCheqPM.ActualizaCheqPM(Prov, Banco, Chequera, CCH, Valida, Estado, UUID, float.Parse(Total2), con);
                                    if (SAVCheqPM.Error != "")
                                    {
                                        Str.WriteStr(" Error: " + SAVCheqPM.Error, R);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Str.WriteStr("UserId: " + UserId + ".Error." + ex.Message, R);
                                    SAVCheqPM.ActualizaCheqPM(Prov, Banco, Chequera, CCH, Valida, Estado, UUID, float.Parse(Total2), con);
                                    return false;
                                }
                            }
                            else
                            {
                                Str.WriteStr("Datos del archivo xml no encontrados.", R);
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            Str.WriteStr("Valida Complemento de Pago.Error." + ex.Message, R);
                            return false;
                        }
                        break;
                    // An unknown Tipo returns false without running any flow.
                    default:
                        return false;
                }
                con.Close();
                con.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception not handled inside a case, such as too few arguments, is logged
                // and turns into false.
                Str.WriteStr(ex.Message, R);
                return false;
            }
        }
    }
}

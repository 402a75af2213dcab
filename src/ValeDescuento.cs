/*
 * Handles one discount-voucher request that arrives as an argument array. It opens database
 * connections through Conexion and reads the web service URL and credentials with SAVWebservice.
 * It then queries the voucher (code 600) or applies it (code 601) through WebServiceVale. Each
 * reply is an XML string that is written to a temporary file, loaded into an XmlDocument, read
 * node by node and then deleted. The result is recorded through SAVValeDescuentoLog on the first
 * connection, and each step is appended to the log at Globales.RVale.
 */
namespace ZalreDex
{
    using ZalreDex.dbSAV;
    using System;
    using System.Data.SqlClient;
    using System.Text;
    using System.Xml;
    using webservicevale;
    using System.IO;


    /// <summary>
    /// Runs one voucher request per ProcesoVale call; the only state kept between calls is the
    /// Error field.
    /// </summary>
    class ValeDescuento
    {
        /// <summary>
        /// Holds the message of the last argument, connection or configuration failure; it is
        /// cleared at the start of each ProcesoVale call.
        /// </summary>
        public string Error = "";        
        /// <summary>
        /// Expects args as [0] database, optionally written "name|odbc", [1] transaction, [2]
        /// voucher, [3] branch, [4] agent and [5] operation code; code 601 also reads [6] document
        /// folio and [7] advance amount. Returns true once the chosen branch finishes. An operation
        /// code other than 600 or 601 skips both branches, logs completion and also returns true.
        /// </summary>
        public bool ProcesoVale(string[] args)
        {
            StrWrite Str = new StrWrite();
            String Ruta = Globales.RVale;
            Globales globales = new Globales();
            Error = "";

            int T = 0;
            string BD = "";
            string TD = "";
            string VALE = "";
            string SUCURSAL = "";
            string AGENTE = "";
            string ESTATUS = "";
            string OBSERVACIONES = "";
            string RESPUESTA = "";
            string URL = "";
            // Stays "0" unless a query reply carries a non-empty AplicadoSucursal element.
            string APLICADOSUCURSAL = "0";
            string PALABRA = "";
            string FOLIODOC = "";
            string USERNAME = "";
            string PASSWORD = "";
            string PASSWORDEN = "";
            string SUCURSALES = "";
            string ERROR_MSJ = "";
            // Default data source name, replaced when args[0] contains a pipe.
            string ODBC = "BDSAV7-1";
            bool Aplicado = false;
            bool Error_Usuario = false;
            bool ValidoSucursal = false;
            // Both validity bounds default to today, so a reply without dates passes both date
            // checks (today < today and today > today are both false).
            DateTime VigenteHasta = DateTime.Today;
            DateTime VigenteDesde = DateTime.Today;
            decimal ANTICIPO = 0;
            decimal Descuento = 0;

            SAVWebservice WS = new SAVWebservice();
            try
            {
                //Lee argumentos
                try
                {
                    // A missing argument among the first six throws IndexOutOfRangeException, and
                    // a non-numeric args[5] throws FormatException; both are caught below and end
                    // the call with false.
                    BD = args[0].ToString();
                    TD = args[1].ToString();
                    VALE = args[2].ToString();
                    SUCURSAL = args[3].ToString();
                    AGENTE = args[4].ToString();
                    T = Convert.ToInt32(args[5]);
                    // Only the first two pipe-separated parts are used; for example "A|B" gives BD
                    // "A" and ODBC "B".
                    if (BD.Contains("|")) { String[] SplitBD = BD.Split('|'); BD = SplitBD[0]; ODBC = SplitBD[1];}
                }
                catch (Exception Exc)
                {
                    // TD, VALE and AGENTE may still be empty here if an earlier argument failed.
                    Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + ".Usuario:" + AGENTE + ".No se tienen los parametros necesarios para el proceso." + Exc.Message, Ruta);
                    this.Error = "No se tienen los parametros necesarios para el proceso." + Exc.Message;
                    return false;
                }

                Str.WriteStr("Transaccion:" + TD + ", Vale: " + VALE + ".VersionAPI: " + ControlVersion.VersionFecha, Ruta);
                Str.WriteStr("Transaccion:" + TD + ", Vale: " + VALE + ".Usuario:" + AGENTE, Ruta);
                Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + ".Sucursal:" + SUCURSAL, Ruta);

                //Establece Conexión con la BD
                Conexion con = new Conexion();
                // Failure is reported through con.Error rather than by the call's result, so it is
                // checked before any connection is built; MiConeccionS2 then supplies the
                // connection string.
                con.LeeBaseDeDatos(Globales.MiConeccionS, BD, ODBC);
                SqlConnection Cnn = new SqlConnection("");
                SqlConnection Cnn1 = new SqlConnection("");

                if (con.Error != "")
                {
                    Str.WriteStr(TD + "," + VALE + ".No se ha podido establecer el ODBC de la Base." + con.Error, Ruta);
                    this.Error = "No se ha podido establecer el ODBC de la Base." + con.Error;
                    return false;
                }
                else
                {
                    Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + "." + con.BaseValor, Ruta);
                    // Both connections are created before either is opened, so the catch can Close
                    // and Dispose both no matter which Open threw; Close on an unopened
                    // SqlConnection does nothing.
                    Cnn = new SqlConnection(con.MiConeccionS2);
                    Cnn1 = new SqlConnection(con.MiConeccionS2);
                    try
                    {
                        Cnn.ConnectionString = con.MiConeccionS2;
                        Cnn.Open();
                        Cnn1.ConnectionString = con.MiConeccionS2;
                        Cnn1.Open();
                    }
                    catch (Exception ex)
                    {
                        Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + ".No se ha podido establecer la conexión con el servidor." + ex.Message, Ruta);
                        Cnn.Close();
                        Cnn.Dispose();
                        Cnn1.Close();
                        Cnn1.Dispose();
                        this.Error = "No se ha podido establecer la conexión con el servidor." + ex.Message;
                        return false;
                    }
                }

                //Lee los parámetros de configuración del WebService.
                try
                {
                    // Reads the service configuration over Cnn; Auxiliar1A becomes PALABRA, which
                    // is sent as the first argument of every service call below.
                    WS.LeeWebservice(Cnn);
                    if (WS.Error == "")
                    {
                        PALABRA = WS.Auxiliar1A;
                        USERNAME = WS.Username;
                        PASSWORD = WS.Password;
                        URL = WS.Url;
                    }
                    else
                    {
                        Str.WriteStr(TD + "," + VALE + ".Error al leer los parámetros del WebService." + WS.Error, Ruta);
                        Cnn.Close();
                        Cnn.Dispose();
                        Cnn1.Close();
                        Cnn1.Dispose();
                        this.Error = "Error al leer los parámetros del WebService." + WS.Error;
                        return false;
                    }
                }
                catch (Exception Exc)
                {
                    Str.WriteStr(TD + "," + VALE + ".Error al leer los parámetros del WebService." + Exc.Message, Ruta);
                    Cnn.Close();
                    Cnn.Dispose();
                    Cnn1.Close();
                    Cnn1.Dispose();
                    this.Error = "Error al leer los parámetros del WebService." + Exc.Message;
                    return false;
                }


                //Elige proceso
                switch (T)
                {

                    // Query path: calls ConsultaVale, copies the reply fields into locals, derives
                    // observations and a final status, and logs the result with an advance of 0.
                    case 600:
                        Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + ".Consulta Vale", Ruta);
                        //Consulta el Vale enviado
                        try
                        {
                            WebServiceVale myService = new WebServiceVale();
                            myService.Url = URL;
                            XmlDocument doc = new XmlDocument();
                            // With a null resolver, loading the reply does not fetch external DTDs
                            // or entities it may reference.
                            doc.XmlResolver = null;
                            OBSERVACIONES = "";
                            ERROR_MSJ = "";
                            // The stored password is encrypted with Globales.StringKey before each
                            // call and only the encrypted form is sent.
                            PASSWORDEN = StringCipher.Encrypt(Globales.StringKey, PASSWORD);
                            RESPUESTA = myService.ConsultaVale(PALABRA, VALE, USERNAME, PASSWORDEN);
                            // The file name combines TD and VALE, and the deletion after the loop
                            // runs only if parsing does not throw.
                            File.WriteAllText("TempConsultaVale" + TD + VALE + ".xml", RESPUESTA, Encoding.ASCII);
                            doc.Load("TempConsultaVale" + TD + VALE + ".xml");
                            // Every ValeDescuento row overwrites the same locals, so with several
                            // rows the last one wins. Estatus, Aplicado and Monto are read without
                            // a null check, so a reply missing one of them throws and is caught
                            // below.
                            foreach (XmlNode node in doc.SelectNodes("/NewDataSet/ValeDescuento"))
                            {
                                if (node["Sucursales"] != null && node["Sucursales"].InnerText != "")
                                {
                                    SUCURSALES = node["Sucursales"].InnerText;
                                }
                                ESTATUS = node["Estatus"].InnerText;
                                // Only the exact lowercase text "true" sets the flag.
                                Aplicado = (node["Aplicado"].InnerText == "true");
                                // decimal.Parse uses the current culture, so the decimal separator
                                // in Monto must match it.
                                Descuento = decimal.Parse(node["Monto"].InnerText);
                                if (node["VigenteDesde"] != null && node["VigenteDesde"].InnerText != "")
                                {
                                    VigenteDesde = DateTime.Parse(node["VigenteDesde"].InnerText);
                                }
                                if (node["VigenteHasta"] != null && node["VigenteHasta"].InnerText != "")
                                {
                                    VigenteHasta = DateTime.Parse(node["VigenteHasta"].InnerText);
                                }
                                if (node["AplicadoSucursal"] != null && node["AplicadoSucursal"].InnerText != "")
                                {
                                    APLICADOSUCURSAL = node["AplicadoSucursal"].InnerText;
                                }
                                if (node["ErrorUsuario"] != null && node["ErrorUsuario"].InnerText != "")
                                {
                                    Error_Usuario = (node["ErrorUsuario"].InnerText == "true");
                                }
                                if (node["ErrorUsuarioMsj"] != null && node["ErrorUsuarioMsj"].InnerText != "")
                                {
                                    ERROR_MSJ = node["ErrorUsuarioMsj"].InnerText;
                                }
                            }
                            File.Delete("TempConsultaVale" + TD + VALE + ".xml");

                            // A user error from the service ends the call with false and writes
                            // nothing to the voucher log.
                            if (Error_Usuario)
                            {
                                Str.WriteStr(TD + "," + VALE + ".Error. Usuario no válido." + ERROR_MSJ, Ruta);
                                Cnn.Close();
                                Cnn.Dispose();
                                Cnn1.Close();
                                Cnn1.Dispose();
                                return false;
                            }
                        }
                        catch (Exception Exc)
                        {
                            Str.WriteStr(TD + "," + VALE + ".Error. Error al Leer Los datos del Vale." + Exc.Message, Ruta);
                            Cnn.Close();
                            Cnn.Dispose();
                            Cnn1.Close();
                            Cnn1.Dispose();
                            return false;
                        }

                        //Valida el Vale enviado
                        try
                        {

                            // A blank Sucursales list makes the voucher valid for every branch;
                            // otherwise the list is split on commas and entries are compared with
                            // SUCURSAL without trimming, so " 2" does not match "2".
                            if (SUCURSALES.Trim() != "")
                            {
                                String[] Suc = SUCURSALES.Split(',');
                                for (int i = 0; i < Suc.Length - 1; i++)
                                {
                                    if (SUCURSAL == Suc[i]) { ValidoSucursal = true; break; }
                                }
                            }
                            else { ValidoSucursal = true; }

                            // Observations build up as a comma-separated list in this fixed order:
                            // applied, branch, cancelled, not yet valid, expired. For example, an
                            // applied and expired voucher yields "Vale aplicado,Vale vencido".
                            if (Aplicado)
                            {
                                OBSERVACIONES = "Vale aplicado";
                            }
                            if (!ValidoSucursal)
                            {
                                if (OBSERVACIONES == "") { OBSERVACIONES = "Vale no válido para la sucursal:" + SUCURSAL; }
                                else { OBSERVACIONES = OBSERVACIONES + ",Vale no válido para la sucursal:" + SUCURSAL; }
                            }
                            if (ESTATUS == "CANCELADO")
                            {
                                if (OBSERVACIONES == "") { OBSERVACIONES = "Vale cancelado"; }
                                else { OBSERVACIONES = OBSERVACIONES + ",Vale cancelado"; }
                            }
                            // Only status ACTIVO is rewritten, to INACTIVO or VENCIDO, so a
                            // CANCELADO voucher keeps its status. A voucher whose VigenteHasta is
                            // today still passes.
                            if (System.DateTime.Today < VigenteDesde)
                            {
                                if (OBSERVACIONES == "") { OBSERVACIONES = "Vale inactivo"; }
                                else { OBSERVACIONES = OBSERVACIONES + ",Vale inactivo"; }
                                if (ESTATUS == "ACTIVO") { ESTATUS = "INACTIVO"; }
                            }
                            if (System.DateTime.Today > VigenteHasta)
                            {
                                if (OBSERVACIONES == "") { OBSERVACIONES = "Vale vencido"; }
                                else { OBSERVACIONES = OBSERVACIONES + ",Vale vencido"; }
                                if (ESTATUS == "ACTIVO") { ESTATUS = "VENCIDO"; }
                            }

                            Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + ".Estatus:" + ESTATUS, Ruta);
                            Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + ".ValidoSucursal:" + ValidoSucursal.ToString(), Ruta);

                        }
                        catch (Exception Exc)
                        {
                            Str.WriteStr(TD + "," + VALE + ".Error. Error al validar el Vale." + Exc.Message, Ruta);
                            Cnn.Close();
                            Cnn.Dispose();
                            Cnn1.Close();
                            Cnn1.Dispose();
                            return false;
                        }

                        try
                        {
                            SAVValeDescuentoLog VD = new SAVValeDescuentoLog();
                            // The flag argument is true whenever any observation was collected;
                            // the reply's APLICADOSUCURSAL and an advance of 0 are passed with it.
                            VD.InsertaValeDescuentoLog(TD, SUCURSAL, VALE, ESTATUS, Aplicado, APLICADOSUCURSAL, ValidoSucursal, OBSERVACIONES != "", OBSERVACIONES, Descuento, AGENTE, 0, Cnn);
                        }
                        catch (Exception Exc)
                        {
                            Str.WriteStr(TD + "," + VALE + ".Error. Error al actualizar ValeLog." + Exc.Message, Ruta);
                            Cnn.Close();
                            Cnn.Dispose();
                            Cnn1.Close();
                            Cnn1.Dispose();
                            return false;
                        }
                        break;
                    // Apply path: reads the folio and the advance from args[6] and args[7]; if
                    // either is missing or the advance is not a number, the exception is caught
                    // below.
                    case 601:
                        Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + ".Aplica Vale", Ruta);
                        //Aplica el Vale enviado
                        try
                        {
                            FOLIODOC = args[6].ToString();
                            ANTICIPO = decimal.Parse(args[7]);
                            WebServiceVale myService = new WebServiceVale();
                            myService.Url = URL;
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            OBSERVACIONES = "";
                            PASSWORDEN = StringCipher.Encrypt(Globales.StringKey, PASSWORD);
                            RESPUESTA = myService.ActualizaVale(PALABRA, TD, VALE, FOLIODOC, AGENTE, USERNAME, PASSWORDEN, Descuento);
                            File.WriteAllText("TempActualizaVale" + TD + VALE + ".xml", RESPUESTA, Encoding.ASCII);
                            doc.Load("TempActualizaVale" + TD + VALE + ".xml");
                            // The apply reply is read from a root ValeDescuento element, not from
                            // the NewDataSet wrapper used by the query reply.
                            foreach (XmlNode node in doc.SelectNodes("/ValeDescuento"))
                            {
                                ESTATUS = node["Estatus"].InnerText;
                                Aplicado = (node["Aplicado"].InnerText == "true");
                                // OBSERVACIONES is reused as a flag, "0" for no error and "1" when
                                // the reply has a non-empty Error element. If no node matches, it
                                // stays "", and the log call below then counts that as an error
                                // because "" differs from "0".
                                OBSERVACIONES = "0";
                                if (node["Error"] != null && node["Error"].InnerText != "")
                                {
                                    OBSERVACIONES = "1";
                                }
                                if (node["ErrorUsuario"] != null && node["ErrorUsuario"].InnerText != "")
                                {
                                    Error_Usuario = (node["ErrorUsuario"].InnerText == "true");
                                }
                                if (node["ErrorUsuarioMsj"] != null && node["ErrorUsuarioMsj"].InnerText != "")
                                {
                                    ERROR_MSJ = node["ErrorUsuarioMsj"].InnerText;
                                }
                                if (node["Monto"] != null && node["Monto"].InnerText != "")
                                {
                                    // When present, the amount in the reply replaces Descuento
                                    // before it is logged.
                                    Descuento = decimal.Parse(node["Monto"].InnerText);
                                }
                            }
                            File.Delete("TempActualizaVale" + TD + VALE + ".xml");
                            Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + ".Estatus:" + ESTATUS, Ruta);
                            Str.WriteStr(TD + "," + VALE + ".Usuario:" + AGENTE + ".Aplicado:" + Aplicado.ToString(), Ruta);
                            if (Error_Usuario)
                            {
                                Str.WriteStr(TD + "," + VALE + ".Error. Usuario no válido." + ERROR_MSJ, Ruta);
                                Cnn.Close();
                                Cnn.Dispose();
                                Cnn1.Close();
                                Cnn1.Dispose();
                                return false;
                            }
                        }
                        catch (Exception Exc)
                        {
                            Str.WriteStr(TD + "," + VALE + ".Error. Error al Leer resultado actualización  del Vale." + Exc.Message, Ruta);
                            Cnn.Close();
                            Cnn.Dispose();
                            Cnn1.Close();
                            Cnn1.Dispose();
                            return false;
                        }

                        try
                        {
                            SAVValeDescuentoLog VD = new SAVValeDescuentoLog();
                            // Branch validity is passed as true, the current SUCURSAL goes where
                            // the query path passes APLICADOSUCURSAL, ESTATUS fills the
                            // observations argument, and ANTICIPO from args[7] is recorded.
                            VD.InsertaValeDescuentoLog(TD, SUCURSAL, VALE, ESTATUS, Aplicado, SUCURSAL, true, OBSERVACIONES != "0", ESTATUS, Descuento, AGENTE, ANTICIPO, Cnn);
                        }
                        catch (Exception Exc)
                        {
                            Str.WriteStr(TD + "," + VALE + ".Error. Error al actualizar ValeLog." + Exc.Message, Ruta);
                            Cnn.Close();
                            Cnn.Dispose();
                            Cnn1.Close();
                            Cnn1.Dispose();
                            return false;
                        }
                        break;
                }
                // Reached after 600, after 601, and after any other operation code.
                Str.WriteStr(TD + "," + VALE + ".Proceso finalizado", Ruta);
                Cnn.Close();
                Cnn.Dispose();
                Cnn1.Close();
                Cnn1.Dispose();
                return true;
            }
            catch (Exception e)
            {
                // Catches any exception not handled by an inner catch; its message becomes Error.
                Error = e.Message;
                return false;
            }

        }

    }
}

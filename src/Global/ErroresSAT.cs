/*
 * Turns a SAT rejection message into readable text by querying a web service. LeeError loads the
 * service URL and login through SAVWebservice and encrypts the password with StringCipher and
 * Globales.StringKey. When the message mentions c_ClaveProdServ, it reads the product keys from
 * the invoice XML and checks each one, adding a line for every key not confirmed as valid. It then
 * always queries ConsultaErrorSAT with the full message. The text gathered in ErrorSAT is
 * returned; service failures go to Error and, in one case, set ErrorOtros.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using ZalreDex.dbSAV;
using ZalreDex.webservicevale;
using System.Xml;
using System.Net.Mail;

namespace ZalreDex.Global
{
    class ErroresSAT
    {
        /// <summary>
        /// Never cleared here, so repeated calls on one instance keep adding to the earlier text.
        /// </summary>
        public string ErrorSAT = "";
        public string Error = "";
        public bool ErrorOtros = false;
        /// <summary>
        /// Returns "" with Error set when the service parameters cannot be read. Otherwise it
        /// returns ErrorSAT, which may also be empty.
        /// </summary>
        public string LeeError(string FolioDocumento,string MessageError,string archivoXml, SqlConnection Coneccion)
        {
            
            StrWrite str = new StrWrite();
            string r = Globales.R;
            //Leer parámetros del webservice.

            string Auxiliar1A = "";
            string Username = "";
            string Password = "";
            string Url = "";
            string ReqStream = "";
            string PasswordEncriptado = "";

            
            SAVWebservice SAVWebservice = new SAVWebservice();
            webservicevale.WebServiceVale WS = new webservicevale.WebServiceVale();

            try
            {
                SAVWebservice.LeeWebserviceCatalogoSAT(Coneccion);
                if (SAVWebservice.Error == "")
                {
                    Auxiliar1A = SAVWebservice.Auxiliar1A;
                    Username = SAVWebservice.Username;
                    Password = SAVWebservice.Password;
                    Url = SAVWebservice.Url;
                    WS.Url = Url;
                    // The service receives the password encrypted with Globales.StringKey, never
                    // in plain form.
                    PasswordEncriptado = StringCipher.Encrypt(Globales.StringKey, Password);
                }
                else
                {
                    str.WriteStr(FolioDocumento + ".Error al leer los parámetros del WebService." + SAVWebservice.Error, r);
                    Error = "Error al leer los parámetros del WebService." + SAVWebservice.Error;
                    return "";
                }
            }
            catch (Exception ex)
            {
                Error = "Error al leer los parámetros del WebService." + ex.Message;
                return "";
            }

            //Identifica si es un error de la clase ClaveProdServ. Lee el Xml por los conceptos de la factura y luego Valida cada uno de las ClaveProdServ.
            //Solo se agrega el error si no es valida en el SAT.
            if (MessageError.Contains("c_ClaveProdServ")){
                try
                {
                    // The explanation for the generic "c_ClaveProdServ" code starts ErrorSAT,
                    // unless the reply is flagged as a user error.
                    ReqStream = WS.ConsultaErrorSAT(Auxiliar1A,"c_ClaveProdServ",Username,PasswordEncriptado);
                    if (!ReqStream.Contains("<ErrorUsuario>true</ErrorUsuario>"))
                    {
                        ErrorSAT = ReqStream;
                    }
                    Xml LeeXml = new Xml();
                    List<ClassConceptos> BuscarClaveProdServ = LeeXml.LeeXmlClaveProdServ(archivoXml);
                    if(LeeXml.Error != "")
                    {
                        str.WriteStr(FolioDocumento + ".Error, leexml.LeeXmlClaveProdServ:" + LeeXml.Error, r);
                    }
                    foreach (ClassConceptos ClaveProdServ in BuscarClaveProdServ)
                    {
                       ReqStream = WS.ConsultaClaveProdServ(Auxiliar1A, ClaveProdServ.ClaveProdServ, Username, PasswordEncriptado);
                        // A key counts as accepted only when the reply has both
                        // <Valido>true</Valido> and <ErrorUsuario>false</ErrorUsuario>. Otherwise
                        // a line is added with the product code, description and key, ending in
                        // "|No se pudo validar" when the service reports a database connection
                        // failure, or "|Revisar" in any other case.
                        if (!ReqStream.Contains("<Valido>true</Valido>") || !ReqStream.Contains("<ErrorUsuario>false</ErrorUsuario>"))
                        {
                            if (ReqStream.Contains("<ErrorUsuarioMsj>Error: Conexion Base de Datos</ErrorUsuarioMsj>"))
                            {
                                ErrorSAT = ErrorSAT + Environment.NewLine + 
                                    "Código: " + ClaveProdServ.NoIdentificacion + 
                                    " Descripcion: " + ClaveProdServ.Descripcion + 
                                    " CódigoSAT:" + ClaveProdServ.ClaveProdServ + "|No se pudo validar";
                            }
                            else
                            {
                                ErrorSAT = ErrorSAT + Environment.NewLine +
                                    "Código: " + ClaveProdServ.NoIdentificacion +
                                    " Descripcion: " + ClaveProdServ.Descripcion +
                                    " CódigoSAT:" + ClaveProdServ.ClaveProdServ + "|Revisar";
                            }
                        }

                    }
                }
                catch(Exception ex)
                {
                    // On an exception, everything gathered so far is replaced by just
                    // "c_ClaveProdServ", but the general query below still runs.
                    ErrorSAT = "c_ClaveProdServ";
                    Error = "Error al consultar el WebService ConsultaClaveProdServ." + ex.Message;
                }
            }
            try
            {
                // This query always runs. A successful reply is appended after a newline, so
                // ErrorSAT starts with a newline when nothing came before it.
                ReqStream = WS.ConsultaErrorSAT(Auxiliar1A, MessageError, Username, PasswordEncriptado);
                if (!ReqStream.Contains("<ErrorUsuario>true</ErrorUsuario>"))
                {
                    ErrorSAT = ErrorSAT + Environment.NewLine + ReqStream;
                }
                else
                {
                    // A reply flagged as a user error adds a fixed line instead of its text and
                    // sets ErrorOtros.
                    if (ReqStream != "")
                    {
                        ErrorSAT = ErrorSAT + Environment.NewLine + "Error en consulta de errores SAV7-1";
                        ErrorOtros = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, ErrorSAT is replaced by "Otros", discarding all earlier text.
                ErrorSAT = "Otros";
                Error = "Error al consultar el WebService ConsultaErrorSAT." + ex.Message;
            }
            return ErrorSAT;
        }
    }
}

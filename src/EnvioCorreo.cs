/*
 * Sends one queued email identified by a folio. It reads the database, folio, user and type from
 * the argument array and opens a SQL connection through dbSAV.Conexion. It then loads the sender
 * name and TLS mode with SAVParam, and loads the message row (recipients, body, attachments, SMTP
 * host, port and login) with SAVTempEmail. It builds a MailMessage, sends it through SmtpClient,
 * and writes the outcome back to the row with ActualizaTempEmail. Each stage logs to the file
 * named by Globales.RCorreo and, if it fails, closes the connection and returns false.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Linq;
using System.Data.SqlClient;
using ZalreDex.dbSAV;
using ZalreDex.webservicevale;

/// <summary>
/// Clase de utileria para el envio de correos eletronicos
/// </summary>
/// 
namespace ZalreDex
{
    /// <summary>
    /// Create an instance, call EnviaCorreo, and on a false result read Error. A failed send
    /// returns false with Error left empty: its message goes only to the log and to the queued row.
    /// </summary>
    class EnvioCorreo
    {
        StrWrite Str = new StrWrite();
        /// <summary>
        /// Log file path, read from Globales.RCorreo once, when the instance is created.
        /// </summary>
        string R = Globales.RCorreo;
        Globales globales = new Globales();
        public string Error = "";
        
        /// <summary>
        /// Filled from the argument array on every call.
        /// </summary>
        string Base = "";
        string Folio = "";
        string UserId = "";
        string Tipo = "";

        /// <summary>
        /// Sender address and display name come from SAVParam; server, port, login and the Bcc list
        /// come from the queued row itself.
        /// </summary>
        string MailServer = "";
        string MailEmail = "";
        string MailEmailNombre = "";
        string MailUsername = "";
        string MailPassword = "";
        string MailServerPort = "";
        string MailCopia = "";

        string Fecha = "";
        string Hora = "";
        string EmailFrom = "";
        string EmailTo = "";
        string Subject = "";
        string Mensaje = "";
        string Envio = "";
        string Modulo = "";
        /// <summary>
        /// Up to ten attachment file paths. An empty string means the slot has no file.
        /// </summary>
        string Attachment01 = "";
        string Attachment02 = "";
        string Attachment03 = "";
        string Attachment04 = "";
        string Attachment05 = "";
        string Attachment06 = "";
        string Attachment07 = "";
        string Attachment08 = "";
        string Attachment09 = "";
        string Attachment10 = "";
        /// <summary>
        /// Stage marker inside the send block, from "1" to "10", written to the log when sending
        /// throws. For example, "6" means the SmtpClient was created but parsing the port failed.
        /// </summary>
        string LineaError = "0";
        /// <summary>
        /// Default data source name. It is replaced when Base carries a "|" and is not reset
        /// between calls, so a later call without "|" reuses the previous value.
        /// </summary>
        string ODBC = "BDSAV7-1";
        /// <summary>
        /// Only the text "SSL", in any case, turns on EnableSsl.
        /// </summary>
        string MailTLS = "";
        /// <summary>
        /// Reads args[0], args[1], args[2] and args[5]; indexes 3 and 4 are not used. An array with
        /// fewer than six entries fails the parameter step and returns false.
        /// </summary>
        public Boolean EnviaCorreo(string[] args){
            Error = "";
            try
            {
                try
                {
                    Base = args[0].ToString();
                    Folio = args[1].ToString();
                    UserId = args[2].ToString();
                    Tipo = args[5].ToString();

                    // Example: Base "DB1|DSN2" becomes Base "DB1" with ODBC "DSN2". Any text after
                    // a second "|" is ignored.
                    if (Base.Contains("|"))
                    {
                        string[] separar = Base.Split('|');
                        Base = separar[0];
                        ODBC = separar[1];
                    }
                    Str.WriteStr("Folio Correo:" + Folio + " Base:" + Base + " UserId:" + UserId + " Tipo: " + Tipo.ToString(), R);
                }
                catch (Exception ex)
                {
                    Error = "Error al leer los parámetros." + ex.Message;
                    return false;
                }

                //Establece coneccion a base de datos.
                dbSAV.Conexion dBSAV = new dbSAV.Conexion();
                // The result of this lookup is read back from dBSAV.Error and dBSAV.MiConeccionS2.
                dBSAV.LeeBaseDeDatos(Globales.MiConeccionS, Base, ODBC);
                // Starts with an empty connection so that the Close and Dispose calls on the error
                // paths always have an object to act on.
                SqlConnection MiConeccion = new SqlConnection("");
                if (dBSAV.Error != "")
                {
                    Str.WriteStr("Folio Correo:" + Folio + ".No se ha podido establecer el ODBC de la Base." + dBSAV.Error, R);
                    // A failed lookup ends the whole process with exit code 1 instead of returning
                    // false, so the caller never gets control back.
                    System.Environment.Exit(1);
                }
                else
                {
                    Str.WriteStr("Folio Correo:" + Folio + "." + dBSAV.BaseValor, R);
                    MiConeccion = new SqlConnection(dBSAV.MiConeccionS2);
                    try
                    {
                        MiConeccion.ConnectionString = dBSAV.MiConeccionS2;
                        MiConeccion.Open();
                    }
                    catch (Exception ex)
                    {
                        Str.WriteStr("Folio Correo:" + Folio + ".No se ha podido establecer la conexión con el servidor." + ex.Message, R);
                        Error = "No se ha podido establecer la conexión con el servidor." + ex.Message;
                        // Closes and releases the connection that failed to open before reporting
                        // the error.
                        MiConeccion.Close();
                        MiConeccion.Dispose();
                        return false;
                    }
                }

                SAVTempEmail TempEmails = new SAVTempEmail();
                SAVParam Parametros = new SAVParam();
                //Leer los parámetros del correo electrónico
                try { 

                    // Of the SAVParam values, only the display name and the TLS mode are used for
                    // sending. The From address itself comes from the queued row.
                    Parametros.LeeParametros(MiConeccion);
                    if (Parametros.Error == "")
                    {
                        MailEmail = Parametros.MailEmail;
                        MailEmailNombre = Parametros.MailEmailNombre;
                        MailTLS = Parametros.MailTLS;
                    }
                    else
                    {
                        Str.WriteStr("Folio Correo:"+Folio+".Error al Leer SAVParam." + Parametros.Error, R);
                        MiConeccion.Close();
                        MiConeccion.Dispose();
                        Error = Parametros.Error;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Str.WriteStr("Folio Correo:" + Folio + ".Error al Leer SAVParam." + ex.Message, R);
                    Error = "Error al Leer SAVParam." + ex.Message;
                    MiConeccion.Close();
                    MiConeccion.Dispose();
                    return false;

                }

                try
                {
                    //Leer los parámetros del correo electrónico específico
                    TempEmails.LeeTempEmail(Folio, MiConeccion);
                    // LeeTempEmail reports problems through its Error field, so failure is checked
                    // both there and by catching exceptions.
                    if (TempEmails.Error == "")
                    {
                        Fecha = TempEmails.Fecha;
                        Hora = TempEmails.Hora;
                        EmailFrom = TempEmails.EmailFrom;
                        EmailTo = TempEmails.EmailTo;
                        Subject = TempEmails.Subject;
                        Mensaje = TempEmails.Mensaje;
                        Envio = TempEmails.Envio;
                        Modulo = TempEmails.Modulo;
                        Attachment01 = TempEmails.Attachment01;
                        Attachment02 = TempEmails.Attachment02;
                        Attachment03 = TempEmails.Attachment03;
                        Attachment04 = TempEmails.Attachment04;
                        Attachment05 = TempEmails.Attachment05;
                        Attachment06 = TempEmails.Attachment06;
                        Attachment07 = TempEmails.Attachment07;
                        Attachment08 = TempEmails.Attachment08;
                        Attachment09 = TempEmails.Attachment09;
                        Attachment10 = TempEmails.Attachment10;
                        MailServer = TempEmails.MailServer;
                        MailUsername = TempEmails.MailUsername;
                        MailPassword = TempEmails.MailPassword;
                        MailServerPort = TempEmails.MailServerPort;
                        MailCopia = TempEmails.MailCopia;
                        Str.WriteStr("Folio Correo:" + Folio + ".EmailTo:" + EmailTo, R);
                    }
                    else
                    {
                        Str.WriteStr("Folio Correo:" + Folio + ".Error al Leer SAVTempEmail." + TempEmails.Error, R);
                        MiConeccion.Close();
                        MiConeccion.Dispose();
                        Error = TempEmails.Error;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Str.WriteStr("Folio Correo:" + Folio + ".Error al Leer SAVTempEmail." + ex.Message, R);
                    Error = "Error al Leer SAVTempEmail." + ex.Message;
                    MiConeccion.Close();
                    MiConeccion.Dispose();
                    return false;
                }
                try
                {
                    //Enviar el correo electrónico.
                    Str.WriteStr("Envia correo. ", R);

                    LineaError = "1";

                    MailMessage mail = new MailMessage();
                    // MailAddress throws on an empty or malformed EmailFrom. That exception is
                    // caught below with stage "1".
                    MailAddress remitente = new MailAddress(EmailFrom, MailEmailNombre);
                    mail.From = remitente;
                    LineaError = "2";
                    if (EmailTo != "")
                    {
                        foreach (var EmailTo1 in EmailTo.Split(';'))
                        {
                            if (EmailTo1.Replace(" ", "") != "")
                            {
                                MailAddress destinatario = new MailAddress(EmailTo1.Replace(" ", ""));
                                mail.To.Add(destinatario);
                            }
                        }
                    }
                    LineaError = "3";
                    if (MailCopia != "")
                    {
                        // Copy addresses go to Bcc, so they never appear in the visible recipient
                        // list.
                        foreach (var EmailTo1 in MailCopia.Split(';'))
                        {
                            if (EmailTo1.Replace(" ", "") != "")
                            {
                                MailAddress destinatario = new MailAddress(EmailTo1.Replace(" ", ""));
                                mail.Bcc.Add(destinatario);
                            }
                        }
                    }
                    LineaError = "4";

                    mail.Subject = Subject;
                    // The body is sent as HTML, so line breaks must be turned into <br/>. Only the
                    // exact Environment.NewLine sequence is converted; a lone "\n" on a system
                    // whose newline is "\r\n" stays as is.
                    mail.Body = Mensaje.Replace(System.Environment.NewLine, "<br/>");
                    mail.IsBodyHtml = true;

                    LineaError = "5";
                    // Each non-empty slot is checked in order 01 to 10, so an empty slot does not
                    // stop later ones. A path that cannot be opened throws here, at stage "5".
                    if (Attachment01 != "")
                    {
                        mail.Attachments.Add(new Attachment(Attachment01));
                    }
                    if (Attachment02 != "")
                    {
                       mail.Attachments.Add(new Attachment(Attachment02));
                    }
                    if (Attachment03 != "")
                    {
                       mail.Attachments.Add(new Attachment(Attachment03));
                    }

                    if (Attachment04 != "")
                    {
                        mail.Attachments.Add(new Attachment(Attachment04));
                    }

                    if (Attachment05 != "")
                    {
                        mail.Attachments.Add(new Attachment(Attachment05));
                    }

                    if (Attachment06 != "")
                    {
                        mail.Attachments.Add(new Attachment(Attachment06));
                    }
                    if (Attachment07 != "")
                    {
                        mail.Attachments.Add(new Attachment(Attachment07));
                    }
                    if (Attachment08 != "")
                    {
                        mail.Attachments.Add(new Attachment(Attachment08));
                    }
                    if (Attachment09 != "")
                    {
                        mail.Attachments.Add(new Attachment(Attachment09));
                    }
                    if (Attachment10 != "")
                    {
                        mail.Attachments.Add(new Attachment(Attachment10));
                    }

                    LineaError = "6";
                    SmtpClient smtp = new SmtpClient();
                    smtp.Host = MailServer;
                    // int.Parse throws on an empty or non-numeric port, which is logged at stage
                    // "6".
                    smtp.Port = int.Parse(MailServerPort);
                    LineaError = "7";
                    smtp.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    smtp.UseDefaultCredentials = false;
                    // SecurityProtocol is process-wide. Setting it to TLS 1.2 affects every later
                    // network connection in the process, not just this client.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    // Any other value, including "TLS" or an empty string, leaves SSL off.
                    if (MailTLS.ToUpper() == "SSL")
                    {
                        smtp.EnableSsl = true;
                    }
                    else
                    {
                        smtp.EnableSsl = false;
                    }
                    smtp.Credentials = new NetworkCredential(MailUsername, MailPassword);
                    // Timeout is in milliseconds: 1000000 ms is about 16.7 minutes.
                    smtp.Timeout = 1000000;
                    LineaError = "8";
                    // The callback is process-wide too. It accepts a server certificate only when
                    // sslPolicyErrors is None, and it is installed before Send so it covers this
                    // connection.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback =
                   delegate (object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                            System.Security.Cryptography.X509Certificates.X509Chain chain,
                            System.Net.Security.SslPolicyErrors sslPolicyErrors)
                   { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
                    LineaError = "9";
                    smtp.Send(mail);
                    LineaError = "10";
                }
                catch (Exception ex)
                {
                    // Logs the stage marker and the main settings, then marks the row as failed
                    // with the exception text. Error is not set on this path.
                    Str.WriteStr("", R);
                    Str.WriteStr("Folio Correo:" + Folio + ".Error al enviar el correo." + ex.Message, R);
                    Str.WriteStr("", R);
                    Str.WriteStr("LineaError:" + LineaError, R);
                    Str.WriteStr("MailServer:"+MailServer, R);
                    Str.WriteStr("smtp.Port:" + MailServerPort.ToString(), R);
                    Str.WriteStr("EmailFrom:"+EmailFrom, R);
                    Str.WriteStr("EmailTo:"+EmailTo, R);
                    Str.WriteStr("MailUsername:"+MailUsername, R);
                    Str.WriteStr("Attachment01: " + Attachment01, R);
                    Str.WriteStr("", R);
                    TempEmails.ActualizaTempEmail(Folio, true, ex.Message, MiConeccion);
                    MiConeccion.Close();
                    MiConeccion.Dispose();
                    return false;
                }

                //Actualiza la base de datos, marca como enviado el correo.
                try { 
                // Passing false with an empty message records the email as sent. A failed update
                // is only logged and the method still returns true, because the mail has already
                // gone out.
                TempEmails.ActualizaTempEmail(Folio,false,"",MiConeccion);
                if (TempEmails.Error != "")
                {
                    Str.WriteStr("Folio Correo:" + Folio + ".Error al actualizar las tablas." + TempEmails.Error, R);
                }
                }
                catch (Exception ex)
                {
                    Str.WriteStr("Folio Correo:" + Folio + ".Error al actualizar las tablas." + ex.Message, R);
                }
                MiConeccion.Close();
                MiConeccion.Dispose();
                return true;
            }
                catch(Exception ex)
                {
                // Catches exceptions raised outside the inner blocks, such as from dbSAV.Conexion,
                // and returns their message in Error.
                Error = ex.Message;
                return false;
                }
        }
    }
}

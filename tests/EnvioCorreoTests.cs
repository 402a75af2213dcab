/*
 * Checks the mail-sending run of ZalreDex.exe. Each test seeds a fresh database with one queued
 * message for folio 7 and runs the program with 700 as the last argument. It then inspects the
 * delivered message in the mailbox folder, the queue row and the log. A reachable port gives exit
 * code 0 and a sent row; port 2599 gives exit code 1 with the error stored.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZalreDex.Tests
{
    public class EnvioCorreoTests
    {
        /// <summary>
        /// Every run shares this folder, so the success test finds its own message by a subject
        /// made unique with a new Guid.
        /// </summary>
        const string Buzon = "/tmp/zalredex/correo/new";

        /// <summary>
        /// Builds the queue row with two semicolon-separated recipients, a copy address, a body
        /// with a line break and host 127.0.0.1. Port and attachment path vary per test, and
        /// SAVParam supplies the sender's display name.
        /// </summary>
        static Base BaseConCorreo(string Nombre, string Asunto, string Puerto, string Adjunto)
        {
            Base B = new Base(Nombre);
            B.Ejecuta("INSERT INTO SAVParam (MailEmailNombre, MailTLS) VALUES ('SAV Comercial', 'NO')");
            B.Ejecuta("INSERT INTO SAVTempEmail (Folio, EmailFrom, EmailTo, Subject, Mensaje, Attachment01, MailServerHost, MailServerPort, MailCopia) " +
                "VALUES (7, 'facturas@sav.example', 'uno@cliente.example; dos@cliente.example', @p0, @p1, @p2, '127.0.0.1', @p3, 'archivo@sav.example')",
                Asunto, "Estimado cliente:\nSu factura.", Adjunto, Puerto);
            return B;
        }

        [Fact]
        public void EnviaElCorreoDeLaColaYLoMarcaEnviado()
        {
            string Carpeta = Programa.NuevaCarpeta();
            string Adjunto = Path.Combine(Carpeta, "A-1.xml");
            File.WriteAllText(Adjunto, "<cfdi:Comprobante/>");
            string Asunto = "Factura " + Guid.NewGuid();
            Base B = BaseConCorreo("savcorreo", Asunto, "2525", Adjunto);

            string Salida;
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "7", "ADMIN", "", "", "700"));

            string Mensaje = Directory.GetFiles(Buzon).Select(File.ReadAllText).Single(m => m.Contains("Subject: " + Asunto));
            Assert.Contains("From: \"SAV Comercial\" <facturas@sav.example>", Mensaje);
            Assert.Contains("To: uno@cliente.example, dos@cliente.example", Mensaje);
            // The copy address is delivered as an extra recipient but is never written as a
            // header: it appears only in X-RcptTo, and no Bcc line exists.
            Assert.Contains("X-RcptTo: uno@cliente.example, dos@cliente.example, archivo@sav.example", Mensaje);
            Assert.DoesNotContain("Bcc:", Mensaje);
            Assert.Contains("text/html", Mensaje);
            // The plain line break in Mensaje must come out as an HTML break in the text/html
            // body.
            Assert.Contains("Estimado cliente:<br/>Su factura.", Mensaje);
            Assert.Contains("A-1.xml", Mensaje);
            Assert.Equal(true, B.Consulta("SELECT Enviado FROM SAVTempEmail WHERE Folio = 7")[0][0]);
        }

        [Fact]
        public void ServidorInalcanzableGuardaElErrorYTerminaConUno()
        {
            string Carpeta = Programa.NuevaCarpeta();
            Base B = BaseConCorreo("savcorreoerror", "Factura", "2599", "");

            string Salida;
            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "7", "ADMIN", "", "", "700"));

            object[] Fila = B.Consulta("SELECT Enviado, Error FROM SAVTempEmail WHERE Folio = 7")[0];
            Assert.Equal(false, Fila[0]);
            Assert.NotEqual("", (string)Fila[1]);
            Assert.Contains("Error al enviar el correo", File.ReadAllText(Path.Combine(Carpeta, "ZalreDexCorreo.log")));
        }
    }
}

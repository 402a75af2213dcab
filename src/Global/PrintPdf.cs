/*
 * Builds the printed form of a stamped document in three chained steps, each run only if the
 * previous one returned true: fill the XSL template, produce the QR image at UUID.jpg in
 * Directorio, then render the PDF. The first failure sets Error to a message naming that step and
 * skips the rest. Exceptions also land in Error, so callers check Error after the call.
 */
using System;
using System.IO;

namespace ZalreDex.Global
{
    //Representación impresa del CFDI: llena la plantilla XSL, genera el código QR y el PDF.
    class PrintPdf
    {
        public string Error = "";

        public void ConstruirPdf(string FolioDocumento, string Directorio, string NombreArchivo, string RFCEmisor, string RFCReceptor,
            decimal Total, int Tipo, string NombreXsl, string UUID, string TipoDocumento, string TotalLetra, string Vendedor,
            string Referencia, string Comentario, string Telefono, string Telefono1, string CFDDirectorioAPI, string Regalos,
            string Cliente, string Base, string Descuento, string OrdCompra, string TipoCliente, string ClasificacionCliente,
            string Sello, bool Imprime)
        {
            Error = "";
            EspecialesPdf Especiales = new EspecialesPdf();
            // A Temp.xml next to the document is rendered when it exists; otherwise the plain .xml
            // is used.
            string ArchivoXml = Directorio + NombreArchivo + "Temp.xml";
            try
            {
                if (!EspecialesPdf.ActualizaXsl(Directorio, UUID, Tipo, NombreXsl, TipoDocumento, TotalLetra, Vendedor, Referencia, Comentario,
                    Telefono, Telefono1, CFDDirectorioAPI, Regalos, Cliente, FolioDocumento, Descuento, OrdCompra, TipoCliente, ClasificacionCliente))
                    Error = "No se pudo llenar la plantilla " + NombreXsl + ".";
                else if (!Especiales.GeneraCBBJPEGv2(RFCEmisor, RFCReceptor, (double)Total, UUID, Path.Combine(Directorio, UUID + ".jpg").Replace('\\', Path.DirectorySeparatorChar), Sello))
                    Error = "No se pudo generar el código QR.";
                else if (!EspecialesPdf.GeneraPDF(File.Exists(ArchivoXml) ? ArchivoXml : Directorio + NombreArchivo + ".xml", "Temp" + NombreXsl, Directorio, NombreArchivo))
                    Error = "No se pudo generar el PDF " + NombreArchivo + ".pdf.";
                // Both temporary files are removed whether or not a step failed, and File.Delete
                // does nothing for an absent file; the template is deleted by a bare relative
                // name, so it resolves against the current working directory.
                File.Delete("Temp" + NombreXsl);
                File.Delete(ArchivoXml);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
            }
        }
    }
}

/*
 * Produces parts of the printable form of a CFDI. The QR helpers encode a verification query built
 * from the UUID, both RFCs, the total and the seal, then write it as a 275-pixel JPEG.
 * ActualizaXsl copies an XSL template with its placeholders filled in. GeneraPDF applies an XSL to
 * the CFDI and lays the resulting text onto Letter pages. It places <UUID>.jpg from the output
 * folder at the top right only if that file already exists, so the QR must be written first under
 * that name. Errors are logged to CFDILog.txt or turned into a false or null result.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using QRCoder;
using System.Xml;
using System.Xml.Xsl;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace ZalreDex.Global
{
    class EspecialesPdf
    {
        public static bool GeneraCBB(string RFCEmisor, string RFCReceptor, double Total, string UUID, string generationDirectory, string Sello)
        {
           return false;
        }

        public static bool GeneraCBBbmp(string RFCEmisor, string RFCReceptor, double Total, string UUID, string generationDirectory, string Sello)
        {
            return false;
        }

       public Boolean GeneraCBBjpeg(string RFCEmisor, string RFCReceptor, double Total, string UUID, string generationDirectory, string Sello)
        {
            return false;
        }

        /// <summary>
        /// Reads NombreXsl line by line and writes the filled copy to "Temp" + NombreXsl. A null
        /// value removes its placeholder.
        /// </summary>
        public static bool ActualizaXsl(string ubicacionArchivoXSL, string UUID, int Tipo, string NombreXsl, string TipoDocumento,
            string TotalLetra,string Vendedor,string Referencia,string Comentario,string Telefono,string Telefono1,string CFDDirectorioAPI,
            string Regalos,string Cliente,string FolioDocumento,string Descuento,string OrdCompra,string TipoCliente,string ClasificacionCliente)
        {
            StrWrite str = new StrWrite();
            System.IO.StreamReader file = new StreamReader(NombreXsl);
            // The prefix goes in front of the whole string, so "dir\a.xsl" becomes
            // "Tempdir\a.xsl", not "dir\Tempa.xsl".
            System.IO.StreamWriter tempFile = new StreamWriter("Temp" + NombreXsl);
            try {
                while (file.EndOfStream != true)
                {
                    string lineaLeida = file.ReadLine();
                        lineaLeida = lineaLeida.Replace("UUID_REPLACE", UUID);

                    lineaLeida = lineaLeida.Replace("TIPODOCUMENTO_REPLACE", TipoDocumento);
                    lineaLeida = lineaLeida.Replace("TOTALLETRA_REPLACE", TotalLetra);
                    lineaLeida = lineaLeida.Replace("VENDEDOR_REPLACE", Vendedor);
                    lineaLeida = lineaLeida.Replace("REFERENCIA_REPLACE", Referencia);
                    lineaLeida = lineaLeida.Replace("COMENTARIO_REPLACE", Comentario);
                    lineaLeida = lineaLeida.Replace("TELEFONO_REPLACE", Telefono);
                    lineaLeida = lineaLeida.Replace("TELEFONO1_REPLACE", Telefono1);
                    lineaLeida = lineaLeida.Replace("LOGO_PATH_REPLACE", CFDDirectorioAPI);
                    // These two must run before CLIENTE_REPLACE, because "CLIENTE_REPLACE" is part
                    // of both. In the other order, "TIPOCLIENTE_REPLACE" would become "TIPO"
                    // followed by the client name.
                    lineaLeida = lineaLeida.Replace("TIPOCLIENTE_REPLACE", TipoCliente);
                    lineaLeida = lineaLeida.Replace("CLASIFICACIONCLIENTE_REPLACE", ClasificacionCliente);
                    lineaLeida = lineaLeida.Replace("CLIENTE_REPLACE", Cliente);
                    lineaLeida = lineaLeida.Replace("FOLIO_REPLACE", FolioDocumento);
                    lineaLeida = lineaLeida.Replace("DESCUENTO_REPLACE", Descuento);
                    lineaLeida = lineaLeida.Replace("REGALOS_REPLACE", Regalos);
                    lineaLeida = lineaLeida.Replace("OCC_REPLACE", OrdCompra);

                    tempFile.WriteLine(lineaLeida);
                }
                file.Close();
                tempFile.Close();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static bool GeneraPDF(string ubicacionArchivoCFD, string ubicacionArchivoXSL, string ubicacionDestinoPDF, string nombrePDF)
        {
            try
            {
                //El XSL convierte el CFDI en las líneas de texto de la representación impresa.
                XslCompiledTransform xsl = new XslCompiledTransform();
                // The stylesheet turns the CFDI into plain text lines that become the PDF content.
                xsl.Load(ubicacionArchivoXSL);
                XmlDocument cfdi = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading the
                // CFDI.
                cfdi.XmlResolver = null;
                cfdi.Load(ubicacionArchivoCFD);
                StringWriter texto = new StringWriter();
                xsl.Transform(cfdi, null, texto);

                PdfDocumentBuilder pdf = new PdfDocumentBuilder();
                // A standard-14 font needs nothing embedded, but it can only draw basic
                // characters. That is why the text is reduced to ASCII below.
                PdfDocumentBuilder.AddedFont fuente = pdf.AddStandard14Font(Standard14Font.Helvetica);
                PdfPageBuilder pagina = pdf.AddPage(PageSize.Letter);
                // GetElementsByTagName matches the qualified name literally, so the stamp must use
                // the "tfd" prefix. Without a stamp, qr is "", and File.Exists("") is false.
                XmlNode timbre = cfdi.GetElementsByTagName("tfd:TimbreFiscalDigital").Item(0);
                string qr = timbre == null ? "" : Path.Combine(ubicacionDestinoPDF, timbre.Attributes["UUID"].Value + ".jpg");
                if (File.Exists(qr))
                    pagina.AddJpeg(File.ReadAllBytes(qr), new PdfRectangle(470, 650, 580, 760));
                // Lines start at y 760 and drop 11 points each. A new page starts below 40, so
                // each page holds 66 lines, from 760 down to 45.
                double y = 760;
                foreach (string linea in texto.ToString().Split('\n'))
                {
                    //La fuente estándar del PDF no tiene acentos: se escriben sin ellos.
                    string l = new string(linea.TrimEnd('\r').Normalize(System.Text.NormalizationForm.FormD)
                        .Where(c => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                        .Select(c => c < 127 ? c : '?').ToArray());
                    // Wraps at 110 characters. The i == 0 test makes an empty line still use one
                    // row. Example: a 250-character line prints as 110, 110 and 30 characters.
                    for (int i = 0; i == 0 || i < l.Length; i += 110)
                    {
                        if (y < 40)
                        {
                            pagina = pdf.AddPage(PageSize.Letter);
                            y = 760;
                        }
                        pagina.AddText(l.Substring(i, Math.Min(110, l.Length - i)), 8, new PdfPoint(30, y), fuente);
                        y -= 11;
                    }
                }
                // Writes the built PDF to <ubicacionDestinoPDF>/<nombrePDF>.pdf, replacing any
                // file already there.
                File.WriteAllBytes(Path.Combine(ubicacionDestinoPDF, nombrePDF + ".pdf"), pdf.Build());
                return true;
            }
            catch (Exception ex)
            {
                new StrWrite().WriteStr("GeneraPDF." + ex.Message, "CFDILog.txt");
                return false;
            }
        }

        /// <summary>
        /// Encodes the image as GIF into a byte array; the next two helpers do the same as BMP and
        /// as JPEG.
        /// </summary>
        public byte[] imageToByteArray(System.Drawing.Image imageIn)
        {
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
            return ms.ToArray();
        }

        public byte[] imageToByteArraybmp(System.Drawing.Image imageIn)
        {
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            return ms.ToArray();
        }

        public byte[] imageToByteArrayjpeg(System.Drawing.Image imageIn)
        {
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            return ms.ToArray();
        }

        /// <summary>
        /// Writes the QR as a JPEG at generationDirectory, which is a file path, and again with
        /// "2.jpg" in place of ".jpg". Example: "a.jpg" also produces "a2.jpg". Total.ToString()
        /// follows the current culture's number format.
        /// </summary>
        public Boolean GeneraCBBJPEGv2(string RFCEmisor, string RFCReceptor, double Total, string UUID, string generationDirectory, string Sello)
        {
            StrWrite str = new StrWrite();
            string logArchivo = "CFDILog.txt";
            string cbbText = string.Format(@"https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?&id=" +
                UUID + "&re=" + RFCEmisor + "&rr=" + RFCReceptor + "&tt=" + Total.ToString() + "&fe=" + Sello);
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // Error correction level Q, drawn at 20 pixels per module, then scaled to fit 275 by
            // 275.
            QRCoder.QRCode qrCode = new QRCoder.QRCode(qrGenerator.CreateQrCode(cbbText, QRCodeGenerator.ECCLevel.Q));
            using (Bitmap objBitmap = qrCode.GetGraphic(20))
            {
                try
                {
                    using (MemoryStream memory = new MemoryStream())
                    {
                        objBitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        byte[] bitmapBytes = memory.ToArray();
                        Image img = resizeImage(Image.FromStream(memory), new Size(275, 275));
                        img.Save(generationDirectory, System.Drawing.Imaging.ImageFormat.Jpeg);
                        img.Save(generationDirectory.Replace(".jpg","2.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    str.WriteStr("." + ex.Message, logArchivo);
                    if (ex.InnerException != null)
                        str.WriteStr("." + ex.InnerException.ToString(), logArchivo);
                    str.WriteStr("." + ex.Source, logArchivo);
                    str.WriteStr("." + ex.TargetSite.ToString(), logArchivo);
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the same QR JPEG once, overwriting generationDirectory, and returns the resized
        /// image for the caller to use and dispose. It returns null if the failure happened before
        /// resizing.
        /// </summary>
        public Image GeneraCBBJPEGv3(string RFCEmisor, string RFCReceptor, double Total, string UUID, string generationDirectory, string Sello)
        {
            StrWrite str = new StrWrite();
            string logArchivo = "CFDILog.txt";
            string cbbText = string.Format(@"https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?&id=" +
                UUID + "&re=" + RFCEmisor + "&rr=" + RFCReceptor + "&tt=" + Total.ToString() + "&fe=" + Sello);
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCoder.QRCode qrCode = new QRCoder.QRCode(qrGenerator.CreateQrCode(cbbText, QRCodeGenerator.ECCLevel.Q));
            using (Bitmap objBitmap = qrCode.GetGraphic(20))
            {
                Image img = null;
                try
                {
                    using (MemoryStream memory = new MemoryStream())
                    {
                        objBitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        byte[] bitmapBytes = memory.ToArray();
                        img = resizeImage(Image.FromStream(memory), new Size(275, 275));
                    }
                    using (FileStream archivo = File.Create(generationDirectory))
                        img.Save(archivo, System.Drawing.Imaging.ImageFormat.Jpeg);
                    return img;
                }
                catch (Exception ex)
                {
                    str.WriteStr("." + ex.Message, logArchivo);
                    if (ex.InnerException != null)
                        str.WriteStr("." + ex.InnerException.ToString(), logArchivo);
                    str.WriteStr("." + ex.Source, logArchivo);
                    str.WriteStr("." + ex.TargetSite.ToString(), logArchivo);
                    return img;
                }
            }
        }

        //Metodo para redimencionar la imagen

        static Image resizeImage(Image imgToResize, Size size)
        {
            // Scales by the smaller of the two ratios so the image fits inside size with its
            // aspect kept. Example: 550x1100 into 275x275 uses 0.25 and gives 137x275, because
            // 137.5 is truncated. The new Bitmap belongs to the caller.
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;
            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;
            nPercentW = ((float)size.Width / (float)sourceWidth);
            nPercentH = ((float)size.Height / (float)sourceHeight);
            if (nPercentH < nPercentW)
                nPercent = nPercentH;
            else
                nPercent = nPercentW;
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);
            Bitmap b = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage((Image)b);
            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();
            return b;
        }
    }
}

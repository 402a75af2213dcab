/*
 * Uploads a generated XML file by FTP and reports whether FTP delivery is set up locally. A marker
 * file at Globales.ArchivoEnvioFTP gives the delivery mode. EnvioArchivoFTP reads the host, login
 * and target folder from SAVParam, picks the folder by document type, and sends the file's text as
 * UTF-8. Problems are reported through Error instead of thrown; most paths append to it, and it is
 * never cleared, so messages build up across calls on one instance.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.Global
{
    class EnvioFTP
    {
        public string Error = "";

        public string FTPHost = "";
        public string FTPUsername = "";
        public string FTPPassword = "";
        public string DirectorioFactElectronica = "";
        public string DirectorioCobroElectronico = "";
        /// <summary>
        /// Taken from SAVParam. When true, uploads go into a year-month subfolder.
        /// </summary>
        private Boolean DirectorioFacElectronicaAgeMes = false;
        string ArchivoSubir = "";

        public Boolean ExisteEnvioFTP()
        {

            if (File.Exists(Globales.ArchivoEnvioFTP))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first line of the marker file. If the file is missing or that line is empty,
        /// it returns "FTP".
        /// </summary>
        public string LeeEnvioFTP()
        {
            string EnvioFTP = "FTP";
            if (File.Exists(Globales.ArchivoEnvioFTP))
            {

                //Se lee el Contenido.
                string[] Lineas = File.ReadAllLines(Globales.ArchivoEnvioFTP);
                EnvioFTP = Lineas.Length > 0 ? Lineas[0] : "";
                if (EnvioFTP == "")
                {
                    EnvioFTP = "FTP";
                }
                return EnvioFTP;
            }
            else
            {
                return EnvioFTP;
            }
        }

        /// <summary>
        /// Archivo is a local path without extension, and ".xml" is added before reading.
        /// NombreArchivo is the remote file name. Tipo 1 selects the invoice folder and Tipo 2 the
        /// collection folder.
        /// </summary>
        public void EnvioArchivoFTP(string Archivo,string NombreArchivo,string Y,string M,int Tipo, SqlConnection Coneccion)
        {
            SqlDataReader MyReader2 = null;
            try
            {
                SqlCommand MyComand2 = new SqlCommand("Select FTPHost,FTPUsername,FTPPassword,FTPDirectorioEnviados,FTPDirectorioEnviados,DirectorioFacElectronicaAgeMes From SAVParam ", Coneccion);
                MyReader2 = MyComand2.ExecuteReader();
                // The result of Read is not checked. If SAVParam has no rows, the column reads
                // throw and end in the outer catch.
                MyReader2.Read();
                FTPHost = MyReader2["FTPHost"].ToString();
                FTPUsername = MyReader2["FTPUsername"].ToString();
                FTPPassword = MyReader2["FTPPassword"].ToString();
                DirectorioFactElectronica = MyReader2["FTPDirectorioEnviados"].ToString();
                // Both folders come from the same FTPDirectorioEnviados column, so Tipo 1 and Tipo
                // 2 upload to the same place.
                DirectorioCobroElectronico= MyReader2["FTPDirectorioEnviados"].ToString();


                // The cast throws if the column is DBNull; the outer catch handles it.
                DirectorioFacElectronicaAgeMes = (bool)MyReader2["DirectorioFacElectronicaAgeMes"];

                MyReader2.Close();

                if (DirectorioFacElectronicaAgeMes)
                {
                    // Example: folder "dir/" with Y "2" and M "7" becomes "dir/2-7\", and the
                    // upload target is then "dir/2-7\/" followed by NombreArchivo.
                    DirectorioFactElectronica = DirectorioFactElectronica + Y.ToString() + "-" + M.ToString() + "\\";
                    DirectorioCobroElectronico = DirectorioCobroElectronico + Y.ToString() + "-" + M.ToString() + "\\";
                }

                if (FTPHost != "" && FTPUsername != "" && FTPPassword != ""&& DirectorioFactElectronica != "" && DirectorioCobroElectronico != "")
                {
                    // A Tipo other than 1 or 2 leaves ArchivoSubir as it was: empty on the first
                    // call, or the previous target on later calls.
                    switch (Tipo)
                    {
                        case 1:
                            if(DirectorioFactElectronica != "")
                            {
                                ArchivoSubir = DirectorioFactElectronica + "/" + NombreArchivo;
                            }
                            break;
                        case 2:
                            if (DirectorioCobroElectronico != "")
                            {
                                ArchivoSubir = DirectorioCobroElectronico + "/" + NombreArchivo;
                            }
                            break;
                    }
                    try
                    {
                        FtpWebRequest requestFTP;
                        // The cast needs an ftp URI, so the configured folder must start with that
                        // scheme. Other schemes and an empty path throw exceptions that are not
                        // WebException and are reported by the outer catch.
                        requestFTP = (FtpWebRequest)WebRequest.Create(ArchivoSubir);


                        requestFTP.Credentials = new NetworkCredential(FTPUsername, FTPPassword);
                        requestFTP.Method = WebRequestMethods.Ftp.UploadFile;

                        requestFTP.KeepAlive = false;
                        requestFTP.UseBinary = true;
                        // Active mode is used: the server opens the data connection back to this
                        // machine.
                        requestFTP.UsePassive = false;

                        // The file is read as text and re-encoded as UTF-8, so the uploaded bytes
                        // are the UTF-8 form of the decoded text, with no byte-order mark.
                        StreamReader sourceStream = new StreamReader(Archivo + ".xml");
                        byte[] fileContents = Encoding.UTF8.GetBytes(sourceStream.ReadToEnd());
                        sourceStream.Close();
                        requestFTP.ContentLength = fileContents.Length;

                        Stream requestStream = requestFTP.GetRequestStream();
                        requestStream.Write(fileContents, 0, fileContents.Length);
                        requestStream.Close();

                        FtpWebResponse response = (FtpWebResponse)requestFTP.GetResponse();
                        response.Close();

                    }
                    catch (WebException ex)
                    {
                        // The FTP status line is added when the server sent a response. Unlike the
                        // other paths, this one replaces Error instead of appending to it.
                        string status = ex.Response != null ? ((FtpWebResponse)ex.Response).StatusDescription : "";
                        Error = ".Error, archivo:" + Archivo + ".xml::" + ex.Message + "::Estatus:" + status;
                    }
                }
                else
                {
                    // Reached when any of the host, login or folder values is empty.
                    Error = Error + ".No existe información para el envío del archivo por FTP";
                }
            }
            catch(Exception ex)
            {
                if (MyReader2 != null) MyReader2.Close();
                Error = Error + ".Error: " + ex.Message;
            }
        }
    }
}

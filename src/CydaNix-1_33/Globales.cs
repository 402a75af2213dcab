using System;
using System.Configuration;
using System.Data.SqlClient;

namespace ZalreDex
{
    class Globales
    {
        // Lo que el usuario edita vive en ZalreDex.exe.config (App.config).
        public static string R = Ajuste("ArchivoLog", "ZalreDex.log");
        public static string RVale = Ajuste("ArchivoLogVale", "ZalreDexVale.log");
        public static string RCorreo = Ajuste("ArchivoLogCorreo", "ZalreDexCorreo.log");
        public static string MiConeccionS = Ajuste("MiConeccionS", "");
        public static string CFDIVersion = "3.3";
        public static string StringKey = Ajuste("StringKey", "");
        public static string VersionBD = "";
        public static string ArchivoAjusteFecha = Ajuste("ArchivoAjusteFecha", "AjusteFecha.txt");
        public static string ArchivoReemplazoPago10 = Ajuste("ArchivoReemplazoPago10", "ReemplazoPago10.txt");
        public static string ArchivoEnvioFTP = Ajuste("ArchivoEnvioFTP", "EnvioFTP.txt");
        public static string ArchivoDescripcion = Ajuste("ArchivoDescripcion", "Descripcion.txt");

        public string Error = "";

        public void LeeVersionBD(SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select Max(VersionFecha) As VersionFecha From SAVVersion", Coneccion);
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    VersionBD = vSQLReader["VersionFecha"].ToString();
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error." + ex.Message;
            }
        }

        static string Ajuste(string Nombre, string PorOmision)
        {
            return ConfigurationManager.AppSettings[Nombre] ?? PorOmision;
        }
    }
}

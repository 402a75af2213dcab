/*
 * Builds the SQL Server connection string for one database from a named connection string in the
 * configuration file.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class Conexion
    {
        public string Error = "";
        public string MiConeccionS2 = "";
        public string BaseValor = "";

        // El ODBC (dsn) nombra en ZalreDex.exe.config el SQL Server de las bases.
        public void LeeBaseDeDatos(string MiConeccionS, string Base, string ODBC)
        {
            Error = "";
            try
            {
                ConnectionStringSettings Dsn = ConfigurationManager.ConnectionStrings[ODBC];
                // A missing entry is reported in Error rather than thrown.
                if (Dsn == null)
                {
                    Error = "Error.No está configurado el ODBC: " + ODBC;
                    return;
                }
                // The configured string comes first and MiConeccionS is appended, so a repeated
                // keyword takes the appended value. InitialCatalog is then forced to Base,
                // whatever either string named.
                SqlConnectionStringBuilder Cadena = new SqlConnectionStringBuilder(Dsn.ConnectionString + ";" + MiConeccionS);
                Cadena.InitialCatalog = Base;
                MiConeccionS2 = Cadena.ConnectionString;
                BaseValor = "Base:" + Base + ",ODBC:" + ODBC + ",Servidor:" + Cadena.DataSource;
            }
            catch (Exception ex)
            {
                Error = "Error." + ex.Message;
            }
        }
    }
}

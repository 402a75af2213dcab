/*
 * Loads connection settings for an external web service from table SAVWebservice into public
 * fields. Each of the two methods reads the first row whose Nombre matches a fixed value and
 * copies its Username, Password, Auxiliar1A and URL columns into the same four fields, so
 * whichever method runs last decides their contents. A missing row or a failed query leaves the
 * fields as they were and sets Error.
 */
namespace ZalreDex.dbSAV
{
    using System;
    using System.Data.SqlClient;

    class SAVWebservice
    {
        /// <summary>
        /// Holds a message starting with "Error." when a read finds no row or throws.
        /// </summary>
        public string Error = "";

        /// <summary>
        /// Filled from the matched row; these stay empty until a read succeeds.
        /// </summary>
        public string Username = "";
        public string Password = "";
        public string Auxiliar1A = "";
        public string Url = "";

        /// <summary>
        /// Reads the row named VALE DESCUENTO SAC7; if several rows match, only the first is used.
        /// </summary>
        public void LeeWebservice(SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader DataSetConsulta = null;
                SqlCommand oleConsulta = new SqlCommand("Select * From SAVWebservice Where Nombre = 'VALE DESCUENTO SAC7' ", Coneccion);
                DataSetConsulta = oleConsulta.ExecuteReader();
                if (DataSetConsulta.HasRows == true)
                {
                    DataSetConsulta.Read();

                    Username = DataSetConsulta["Username"].ToString();
                    Password  = DataSetConsulta["Password"].ToString();
                    Auxiliar1A = DataSetConsulta["Auxiliar1A"].ToString();
                    Url = DataSetConsulta["URL"].ToString();
                }
                else
                {
                    Error = "Error.No se encontró la información para el WebService";
                }
                DataSetConsulta.Close();
                
            }

            catch (System.Exception e)
            {
                Error = "Error." + e.Message;
            }
        }

        /// <summary>
        /// Works like LeeWebservice, but for the row named CATALOGOSAT, and overwrites the same
        /// fields.
        /// </summary>
        public void LeeWebserviceCatalogoSAT(SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader DataSetConsulta = null;
                SqlCommand oleConsulta = new SqlCommand("Select * From SAVWebservice Where Nombre = 'CATALOGOSAT'", Coneccion);
                DataSetConsulta = oleConsulta.ExecuteReader();
                if (DataSetConsulta.HasRows == true)
                {
                    DataSetConsulta.Read();

                    Username = DataSetConsulta["Username"].ToString();
                    Password = DataSetConsulta["Password"].ToString();
                    Auxiliar1A = DataSetConsulta["Auxiliar1A"].ToString();
                    Url = DataSetConsulta["URL"].ToString();
                }
                else
                {
                    Error = "Error.No se encontró la información para el WebService";
                }
                DataSetConsulta.Close();

            }

            catch (System.Exception e)
            {
                Error = "Error." + e.Message;
            }
        }
    }
}

using System;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVNCredTipo
    {
        public string TipoRelacion = "";
        public string Error = "";

        public string LeeNCredTipo(string Concepto, SqlConnection ConeccionG)
        {
            try
            {
                Error = "";
                SqlDataReader ConsultaR = null;

                SqlCommand ConsultaC = new SqlCommand("Select * " +
                                                      "From SAVNCredTipo " +
                                                      " Where Nombre = @Nombre", ConeccionG);
                ConsultaC.Parameters.AddWithValue("@Nombre", Concepto ?? "");

                ConsultaR = ConsultaC.ExecuteReader();
                if (ConsultaR.HasRows)
                {
                    ConsultaR.Read();

                    TipoRelacion = ConsultaR["TipoRelacion"].ToString();                    
                }
                else
                {
                    TipoRelacion = "01";
                }
                ConsultaR.Close();
                return TipoRelacion;
            }
            catch (Exception ex)
            {
                Error = "Error."+ex.Message;
                return "01";
            }
        }
    }
}

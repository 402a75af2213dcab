using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Scisa.eFact.SDK3.CFDI;

namespace ZalreDex.dbSAV
{
    /// <summary>
    /// Reads the invoice UUIDs linked to a credit note from table SAVNCredFac, keyed by Serie and
    /// NCredito.
    /// </summary>
    class SAVNCredFac
    {
        #region

        public string Error = "";        

        #endregion 

        /// <summary>
        /// True when at least one linked row exists. Any exception also returns false and leaves
        /// Error untouched, so a failed query looks the same as having no link.
        /// </summary>
        public bool ExisteUUIDRelacionado(string Serie, string NotaCredito, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader Rs = null;
                SqlCommand Cmd = new SqlCommand("Select * " +
                                                "From SAVNCredFac " +
                                                "Where Serie = @Serie " +
                                                "  And NCredito = @NCredito", Coneccion);                                               
                // Null keys become empty strings, which match only rows stored with empty keys.
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@NCredito", NotaCredito ?? "");
                Rs = Cmd.ExecuteReader();
                if (Rs.HasRows)
                {   
                    Rs.Close();
                    return true;
                }
                else
                {
                    Rs.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }         
        }

        /// <summary>
        /// Returns one entry per row, in reader order, with only UUID filled from FacUUID. No
        /// matching rows gives an empty list.
        /// </summary>
        public List<ComprobanteCfdiRelacionadosCfdiRelacionado> LeeUUIDRelacionado(string Serie, string NotaCredito, SqlConnection Coneccion)
        {            
            ComprobanteCfdiRelacionadosCfdiRelacionado Com = new ComprobanteCfdiRelacionadosCfdiRelacionado();
            List<ComprobanteCfdiRelacionadosCfdiRelacionado> Conf = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            
            try
            {
                SqlDataReader Rs = null;
                SqlCommand Cmd = new SqlCommand("Select * " +
                                                "From SAVNCredFac " +
                                                "Where Serie = @Serie " +
                                                "  And NCredito = @NCredito", Coneccion);
                Cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                Cmd.Parameters.AddWithValue("@NCredito", NotaCredito ?? "");
                Rs = Cmd.ExecuteReader();
                if (Rs.HasRows)
                {
                    while (Rs.Read())
                    {
                        Com = new ComprobanteCfdiRelacionadosCfdiRelacionado();

                        Com.UUID = Rs["FacUUID"].ToString();
                       
                        Conf.Add(Com);
                    }
                }
                
                Rs.Close();
                
                return Conf;
            }
            catch (Exception ex)
            {
                // The list returned here keeps whatever rows were read before the failure.
                Error = "Error." + ex.Message;
                return Conf;
            }
        }      
    }
}

/*
 * Reads SAVFactCA, the rows linking one invoice (series plus number) to related CFDI documents.
 * LeeFactCA only tells whether any such row exists, while LeeUUIDFactCA turns each row's UUID into
 * a CfdiRelacionado node. Both run the same query on the connection passed in and close their
 * reader when no exception occurs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Scisa.eFact.SDK3.CFDI;

namespace ZalreDex.dbSAV
{
    class SAVFactCA
    {
        public string Error="";

        /// <summary>
        /// Returns false both when no row matches and when the query throws, so a failure looks the
        /// same as having no related documents; Error is not set.
        /// </summary>
        public bool LeeFactCA(string Serie, string Factura, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader dr = null;

                var cmd = new SqlCommand("Select * From SAVFactCA Where Serie = @Serie   And NumFac = @Factura ", Coneccion);
                cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                cmd.Parameters.AddWithValue("@Factura", Factura ?? "");
                dr = cmd.ExecuteReader();
                if (dr.HasRows == true)
                {
                    dr.Close();
                    return true;
                }

                dr.Close();
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        /// <summary>
        /// Returns null, not an empty list, when no row matches or an exception occurs, so callers
        /// must check for null. Otherwise it returns one node per row, in read order.
        /// </summary>
        public List<ComprobanteCfdiRelacionadosCfdiRelacionado> LeeUUIDFactCA(string Serie, string Factura, SqlConnection Coneccion)
        {
            ComprobanteCfdiRelacionadosCfdiRelacionado Nodo = new ComprobanteCfdiRelacionadosCfdiRelacionado();
            List<ComprobanteCfdiRelacionadosCfdiRelacionado> Relacionado = new List<ComprobanteCfdiRelacionadosCfdiRelacionado>();
            try
            {
                SqlDataReader dr = null;

                var cmd = new SqlCommand("Select * From SAVFactCA Where Serie = @Serie   And NumFac = @Factura ", Coneccion);
                cmd.Parameters.AddWithValue("@Serie", Serie ?? "");
                cmd.Parameters.AddWithValue("@Factura", Factura ?? "");
                dr = cmd.ExecuteReader();
                if (dr.HasRows == true)
                {
                    while (dr.Read())
                    {
                        Nodo = new ComprobanteCfdiRelacionadosCfdiRelacionado();
                        Nodo.UUID = dr["UUID"].ToString();
                        Relacionado.Add(Nodo);
                    }
                    dr.Close();
                    return Relacionado;
                }

                dr.Close();
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }

        }
    }
}

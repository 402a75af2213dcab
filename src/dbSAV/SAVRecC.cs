/*
 * Reads, validates and updates a supplier invoice reception in SAVRecC, keyed by series and
 * reception number. LeeRecC loads the row's totals, provider and file name. RecepcionValida and
 * RecepcionValidaTolerancia answer whether a matching row exists under an RFC or an amount
 * condition, and ActualizaRecC records the electronic invoice status on that row. Failures go to
 * Error and, for the checks, also return false.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVRecC
    {
        public string Error = "";
        public string NombreArchivo = "";
        public string RFCRecepcion = "";
        /// <summary>
        /// Credit note amount of the reception; the tolerance check adds it to the allowed
        /// difference.
        /// </summary>
        public decimal NCredito;
        public decimal TotalRecepcion;
        public string Proveedor = "";
        StrWrite Str = new StrWrite();
        public decimal DescuentoIncluidoCImp;
        public string Sucursal = "";

        public void LeeRecC(string Serie ,string NumRec ,SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVRecC Where Serie = @Serie   And NumRec = @NumRec", Coneccion);
                cmdSelect.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                cmdSelect.Parameters.Add("@NumRec", SqlDbType.VarChar).Value = NumRec ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                // Only the first matching row is read and Error is not cleared beforehand; with no
                // row the fields keep their earlier values.
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.NombreArchivo = vSQLReader["FacturaElectronica"].ToString();
                    this.RFCRecepcion = vSQLReader["RFC"].ToString();
                    // The decimal casts throw when a column is NULL or not decimal, and the catch
                    // turns that into Error after the earlier fields were already assigned.
                    this.TotalRecepcion = (decimal)vSQLReader["Total"];
                    this.NCredito = (decimal)vSQLReader["NCredito"];
                    this.Proveedor =vSQLReader["Proveedor"].ToString();
                    this.DescuentoIncluidoCImp = (decimal)vSQLReader["DescuentoIncluidoCImp"];
                    this.Sucursal = vSQLReader["Sucursal"].ToString();
                }
                else
                {
                    this.Error = "Error.No se encontró la Recepción de la Factura: " + NumRec;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message;
            }
        }

        public Boolean RecepcionValida(string Serie,string NumRec, string Total, string RFC, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                // Dashes and spaces are removed from the stored RFC only, so the caller's RFC must
                // already be compact: a stored "ABC-010101 XY1" matches "ABC010101XY1".
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVRecC Where Serie = @Serie   And NumRec = @NumRec   And Replace(Replace(RFC,'-',''),' ','') = @RFC", Coneccion);
                cmdSelect.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                cmdSelect.Parameters.Add("@NumRec", SqlDbType.VarChar).Value = NumRec ?? "";
                cmdSelect.Parameters.Add("@RFC", SqlDbType.VarChar).Value = RFC ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                // Validity means at least one row exists; the reader is closed on both branches
                // before returning.
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Close();
                    return true;
                }
                else
                {
                    vSQLReader.Close();
                    return false;
                }
            }
            catch(Exception Ex)
            {
                Error = "Error." + Ex.Message;
                return false;
            }
        }

        public Boolean RecepcionValidaTolerancia(string Serie, string NumRec, string Total, string RFC, decimal Tolerancia, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                // A row passes when its total differs from the given one by no more than the
                // tolerance plus its credit notes: stored Total 1000, @Total "1010.00", Tolerancia
                // 1 and NCredito 10 give 10 <= 11, so it is valid.
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVRecC Where Serie = @Serie   And NumRec = @NumRec  And Abs(Total - Convert(decimal(38,6), @Total)) <= @Tolerancia + NCredito",  Coneccion);
                cmdSelect.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                cmdSelect.Parameters.Add("@NumRec", SqlDbType.VarChar).Value = NumRec ?? "";
                // The total travels as text and is converted on the server, so a non-numeric
                // string makes the query fail, which returns false with Error set.
                cmdSelect.Parameters.Add("@Total", SqlDbType.VarChar).Value = Total;
                cmdSelect.Parameters.Add("@Tolerancia", SqlDbType.Decimal).Value = Tolerancia;
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Close();
                    return true;
                }
                else
                {
                    vSQLReader.Close();
                    return false;
                }
            }
            catch (Exception Ex)
            {
                Error = "Error." + Ex.Message;
                return false;
            }
        }

        public void ActualizaRecC(string Serie, string NumRec, string Valida, string Estatus, string UUID, float FacturaElectronicaTotal, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                // Error is cleared first so it reflects only this update; every row with the given
                // series and reception number gets the same status, UUID and total.
                SqlCommand cmdUpdate = new SqlCommand("Update SAVRecC Set FacturaElectronicaValida = @FacturaElectronicaValida, FacturaElectronicaEstatus = @FacturaElectronicaEstatus,FacturaElectronicaEstatusFecha = @FacturaElectronicaEstatusFecha, TimbradoFolioFiscal = @TimbradoFolioFiscal, FacturaElectronicaTotal = @FacturaElectronicaTotal  Where Serie = @Serie   And NumRec = @NumRec", Coneccion);
                cmdUpdate.Parameters.Add("@FacturaElectronicaValida", SqlDbType.Int);
                cmdUpdate.Parameters["@FacturaElectronicaValida"].Value = Valida;
                cmdUpdate.Parameters.Add("@FacturaElectronicaEstatus", SqlDbType.VarChar);
                cmdUpdate.Parameters["@FacturaElectronicaEstatus"].Value = Estatus;
                cmdUpdate.Parameters.Add("@FacturaElectronicaEstatusFecha", SqlDbType.DateTime);
                // The status date is taken from this machine's clock, not from the database
                // server.
                cmdUpdate.Parameters["@FacturaElectronicaEstatusFecha"].Value = DateTime.Now;
                cmdUpdate.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar);
                cmdUpdate.Parameters["@TimbradoFolioFiscal"].Value = UUID;
                cmdUpdate.Parameters.Add("@FacturaElectronicaTotal", SqlDbType.Float);
                cmdUpdate.Parameters["@FacturaElectronicaTotal"].Value = FacturaElectronicaTotal;
                cmdUpdate.Parameters.Add("@Serie", SqlDbType.VarChar).Value = Serie ?? "";
                cmdUpdate.Parameters.Add("@NumRec", SqlDbType.VarChar).Value = NumRec ?? "";
                cmdUpdate.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Error = "Error. " + Ex.Message;
            }
        }
    }
}

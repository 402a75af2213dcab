/*
 * Reads, checks and updates one checkbook movement row of SAVCheqPM, identified by provider, bank,
 * checkbook and CCH. Comando binds those four key values as parameters and the Llave constant
 * supplies the matching Where clause, so every query here filters the same way. Failures are
 * reported through Error rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    //Movimiento de chequera del pago a un proveedor, con el complemento de pago que este emitió.
    class SAVCheqPM
    {
        public string Error = "";
        public string NombreArchivo = "";
        public string Anio = "";
        public string Mes = "";
        public string RFC = "";
        public decimal Total;
        public string Sql = "";

        /// <summary>
        /// A null key value is sent as an empty string, so it matches rows whose column holds an
        /// empty string rather than NULL.
        /// </summary>
        SqlCommand Comando(string Texto, string Proveedor, string Banco, string Chequera, string CCH, SqlConnection Coneccion)
        {
            SqlCommand cmd = new SqlCommand(Texto, Coneccion);
            cmd.Parameters.Add("@Proveedor", SqlDbType.VarChar).Value = Proveedor ?? "";
            cmd.Parameters.Add("@Banco", SqlDbType.VarChar).Value = Banco ?? "";
            cmd.Parameters.Add("@Chequera", SqlDbType.VarChar).Value = Chequera ?? "";
            cmd.Parameters.Add("@CCH", SqlDbType.VarChar).Value = CCH ?? "";
            return cmd;
        }

        /// <summary>
        /// Starts with a space so it can be appended directly after a table name or a Set list.
        /// </summary>
        const string Llave = " Where Proveedor = @Proveedor   And Banco = @Banco   And Chequera = @Chequera   And CCH = @CCH";

        public void LeeCheqPM(string Proveedor, string Banco, string Chequera, string CCH, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = Comando("Select * From SAVCheqPM" + Llave, Proveedor, Banco, Chequera, CCH, Coneccion);
                vSQLReader = cmdSelect.ExecuteReader();
                // Only the first matching row is read. Anio and Mes come from the movement date,
                // with the month zero-padded, so March gives "03". Error is not cleared first, so
                // a message from an earlier call remains after a successful read.
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    this.NombreArchivo = vSQLReader["FacturaElectronica"].ToString();
                    this.RFC = vSQLReader["RFC"].ToString();
                    this.Total = (decimal)vSQLReader["Total"];
                    DateTime Fecha = (DateTime)vSQLReader["Fecha"];
                    this.Anio = Fecha.Year.ToString();
                    this.Mes = Fecha.Month.ToString().PadLeft(2, '0');
                }
                else
                {
                    this.Error = "Error.No se encontró el Movimiento de Chequera: " + Banco + "-" + Chequera + "-" + CCH;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error." + ex.Message;
            }
        }

        public Boolean MovChequeraValida(string Proveedor, string Banco, string Chequera, string CCH, string Total, string RFC, SqlConnection Coneccion)
        {
            try
            {
                // Dashes and spaces are stripped from the stored RFC only, so the caller must pass
                // the RFC already without them; Sql keeps the last query text.
                Sql = "Select * From SAVCheqPM" + Llave + "   And Replace(Replace(RFC,'-',''),' ','') = @RFC";
                SqlCommand cmdSelect = Comando(Sql, Proveedor, Banco, Chequera, CCH, Coneccion);
                cmdSelect.Parameters.Add("@RFC", SqlDbType.VarChar).Value = RFC ?? "";
                SqlDataReader vSQLReader = cmdSelect.ExecuteReader();
                // Any matching row makes the movement valid; a query failure returns false and
                // sets Error.
                bool Valida = vSQLReader.HasRows;
                vSQLReader.Close();
                return Valida;
            }
            catch (Exception Ex)
            {
                Error = "Error." + Ex.Message;
                return false;
            }
        }

        public void ActualizaCheqPM(string Proveedor, string Banco, string Chequera, string CCH, string Valida, string Estatus, string UUID, float FacturaElectronicaTotal, SqlConnection Coneccion)
        {
            try
            {
                Error = "";
                SqlCommand cmdUpdate = Comando("Update SAVCheqPM Set FacturaElectronicaValida = @FacturaElectronicaValida, FacturaElectronicaEstatus = @FacturaElectronicaEstatus, FacturaElectronicaEstatusFecha = @FacturaElectronicaEstatusFecha, TimbradoFolioFiscal = @TimbradoFolioFiscal, FacturaElectronicaTotal = @FacturaElectronicaTotal " + Llave,
                    Proveedor, Banco, Chequera, CCH, Coneccion);
                cmdUpdate.Parameters.Add("@FacturaElectronicaValida", SqlDbType.Int).Value = Valida;
                cmdUpdate.Parameters.Add("@FacturaElectronicaEstatus", SqlDbType.VarChar).Value = Estatus;
                // The status date is this machine's clock at the time of the update, not the
                // database server's.
                cmdUpdate.Parameters.Add("@FacturaElectronicaEstatusFecha", SqlDbType.DateTime).Value = DateTime.Now;
                cmdUpdate.Parameters.Add("@TimbradoFolioFiscal", SqlDbType.VarChar).Value = UUID;
                cmdUpdate.Parameters.Add("@FacturaElectronicaTotal", SqlDbType.Float).Value = FacturaElectronicaTotal;
                // Every row matching the four-part key is updated; when none matches the table is
                // unchanged and no error is raised.
                cmdUpdate.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Error = "Error. " + Ex.Message;
            }
        }
    }
}

/*
 * Writes and reads rows of SAVValeDescuentoLog, keyed by transaction, branch and folio.
 * InsertaValeDescuentoLog stores one row with the outcome flags, amounts and user, and the
 * database server stamps the date and time. LeeValeDescuentoLog copies the Aplicado,
 * AplicadoSucursal, Mensaje and Error columns of the first matching row into this object's public
 * fields. Both methods run on an open connection owned by the caller and report exceptions through
 * Error rather than throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVValeDescuentoLog
    {
        public string Error = "";
        /// <summary>
        /// Only LeeValeDescuentoLog fills these fields. The insert takes its values as arguments
        /// and leaves them untouched.
        /// </summary>
        public string AplicadoSucursal = "";
        public Boolean Aplicado;
        /// <summary>
        /// Read from the table's Error column. It is separate from the Error string, which holds
        /// exception messages.
        /// </summary>
        public Boolean ErrorVale;
        public string Mensaje = "";

        /// <summary>
        /// Transaccion, Sucursal, Folio and AplicadoSucursal arrive as text and are parsed to int
        /// inside the try. A null, empty or non-numeric value makes int.Parse throw, so no row is
        /// inserted and Error gets the method-prefixed message.
        /// </summary>
        public void InsertaValeDescuentoLog(string Transaccion, string Sucursal, string Folio, string Estatus, Boolean Aplicado
            , string AplicadoSucursal, Boolean ValidoSucursal, Boolean ErrorVale, string Mensaje, decimal MontoVale, string UserId, decimal AplicadoMonto, SqlConnection Coneccion)
        {
            // Cleared first so that, after the call, Error reflects only this insert.
            Error = "";
            try
            {
                // Fecha gets today's date at midnight: DATEDIFF(dd, 0, GETDATE()) counts the whole
                // days since the base date, and DATEADD adds them back without the time, so
                // 14:37:52 becomes 00:00:00 of the same day. Hora takes the first five characters
                // of style 108 (hh:mi:ss), giving "14:37". Both come from the server clock, not
                // the client's.
                SqlCommand cmdInsert = new SqlCommand("Insert Into SAVValeDescuentoLog " +
                    "(Transaccion" +
                    ",Sucursal" +
                    ",Folio" +
                    ",Estatus" +
                    ",Aplicado" +
                    ",AplicadoSucursal" +
                    ",ValidoSucursal" +
                    ",Error" +
                    ",Mensaje" +
                    ",Monto" +
                    ",UserId" +
                    ",AplicadoMonto" +
                    ",Fecha" +
                    ",Hora" +
                    ")" +
                    "Values(@Transaccion,@Sucursal,@Folio,@Estatus,@Aplicado,@AplicadoSucursal,@ValidoSucursal,@Error,@Mensaje,@Monto,@UserId,@AplicadoMonto,DATEADD(dd, 0, DATEDIFF(dd, 0, GETDATE()))" +
                    ",Convert(char(5), GetDate(), 108)" +
                    ")", Coneccion);
                cmdInsert.Parameters.Add("@Transaccion", SqlDbType.Int).Value = int.Parse(Transaccion);
                cmdInsert.Parameters.Add("@Sucursal", SqlDbType.Int).Value =int.Parse(Sucursal);
                cmdInsert.Parameters.Add("@Folio", SqlDbType.Int).Value = int.Parse(Folio);
                cmdInsert.Parameters.Add("@Estatus", SqlDbType.VarChar).Value = Estatus;
                cmdInsert.Parameters.Add("@Aplicado", SqlDbType.Bit).Value = Aplicado;
                cmdInsert.Parameters.Add("@AplicadoSucursal", SqlDbType.Int).Value = int.Parse(AplicadoSucursal);
                cmdInsert.Parameters.Add("@ValidoSucursal", SqlDbType.Bit).Value = ValidoSucursal;
                cmdInsert.Parameters.Add("@Error", SqlDbType.Bit).Value = ErrorVale;
                cmdInsert.Parameters.Add("@Mensaje", SqlDbType.VarChar).Value = Mensaje;
                cmdInsert.Parameters.Add("@Monto", SqlDbType.Decimal).Value = MontoVale;
                cmdInsert.Parameters.Add("@UserId", SqlDbType.VarChar).Value = UserId;
                cmdInsert.Parameters.Add("@AplicadoMonto", SqlDbType.Decimal).Value = AplicadoMonto;
                cmdInsert.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                Error = "Error. InsertaValeDescuentoLog:" + Ex.Message;
            }
        }

        public void LeeValeDescuentoLog(string Transaccion, string Sucursal ,string Folio, SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                // The keys are sent as VarChar, while the insert sends them as Int, so matching
                // relies on SQL Server converting between the column type and the text. Null keys
                // are sent as "".
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVValeDescuentoLog " +
                    " Where Transaccion = @Transaccion" +
                    "   And Sucursal = @Sucursal" +
                    "   And Folio = @Folio", Coneccion);
                cmdSelect.Parameters.Add("@Transaccion", SqlDbType.VarChar).Value = Transaccion ?? "";
                cmdSelect.Parameters.Add("@Sucursal", SqlDbType.VarChar).Value = Sucursal ?? "";
                cmdSelect.Parameters.Add("@Folio", SqlDbType.VarChar).Value = Folio ?? "";
                vSQLReader = cmdSelect.ExecuteReader();
                if (vSQLReader.HasRows == true)
                {
                    vSQLReader.Read();
                    // The direct Boolean casts throw on a NULL column, and the catch then records
                    // the message. If only the Error column is NULL, Aplicado, AplicadoSucursal
                    // and Mensaje have already been overwritten.
                    this.Aplicado =(Boolean)vSQLReader["Aplicado"];
                    this.AplicadoSucursal = vSQLReader["AplicadoSucursal"].ToString();
                    this.Mensaje = vSQLReader["Mensaje"].ToString();
                    this.ErrorVale = (Boolean)vSQLReader["Error"];
                }
                else
                {
                    // On no match the fields keep their earlier values. Error is set here but
                    // never cleared by this method.
                    this.Error = "Error.No se encontró la transacción del Vale: " + Transaccion+"-"+Folio;
                }
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message;
            }
        }
        
    }
}

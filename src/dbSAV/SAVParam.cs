/*
 * Loads the general parameters from the first row of SAVParam: directory paths and their AgeMes
 * flags, mail server settings, ComercialOrdenPartidas and FacturaDiariaDesglose.
 */
using System;
using System.Data.SqlClient;

namespace ZalreDex.dbSAV
{
    class SAVParam
    {
        public string RutaArchivos = "";
        public string RutaArchivosRec = "";
        public string Error = "";
        /// <summary>
        /// Only appended to Error when the read fails; this class never assigns it, so it holds
        /// whatever a caller set.
        /// </summary>
        public string ErrorC = "";
        public bool DirectorioFacElectronicaAgeMes;
        public bool DirectorioCobroElectronicoAgeM;
        public bool DirectorioCPMElectronicaAgeMes;
        public string RutaArchivosCobro = "";
        public string DirectorioCPMElectronica = "";
        public bool FacturaDiariaDesglose;
        public string MailServer = "";
        public string MailEmail = "";
        public string MailEmailNombre = "";
        public string MailUsername = "";
        public string MailPassword = "";
        public string MailServerPort = "";
        public string MailCopia = "";
        public int ComercialOrdenPartidas;
        public string MailTLS = "";

        public void LeeParametros(SqlConnection Coneccion)
        {
            try
            {
                SqlDataReader vSQLReader = null;
                SqlCommand cmdSelect = new SqlCommand("Select * From SAVParam ", Coneccion);
                vSQLReader = cmdSelect.ExecuteReader();
                // Only the first row is used and the result of Read is not checked; with an empty
                // table the first column access throws and the catch fills Error, leaving every
                // field at its earlier value.
                vSQLReader.Read();
                // Column and field names differ here: RutaArchivos takes DirectorioFactElectronica
                // and RutaArchivosRec takes DirectorioRecElectronica.
                this.RutaArchivos = vSQLReader["DirectorioFactElectronica"].ToString();
                this.RutaArchivosRec = vSQLReader["DirectorioRecElectronica"].ToString();
                // The Boolean and Int16 casts need bit and smallint columns without NULLs;
                // otherwise the cast throws, and the fields assigned after it keep their earlier
                // values.
                this.DirectorioFacElectronicaAgeMes = (Boolean)vSQLReader["DirectorioFacElectronicaAgeMes"];
                this.ComercialOrdenPartidas = (Int16)vSQLReader["ComercialOrdenPartidas"];
                this.FacturaDiariaDesglose = (Boolean)vSQLReader["FacturaDiariaDesglose"];
                this.RutaArchivosCobro = vSQLReader["DirectorioCobroElectronico"].ToString();
                this.DirectorioCobroElectronicoAgeM = (Boolean)vSQLReader["DirectorioCobroElectronicoAgeM"];
                this.MailServer = vSQLReader["MailServer"].ToString();
                this.MailEmail = vSQLReader["MailEmail"].ToString();
                this.MailEmailNombre = vSQLReader["MailEmailNombre"].ToString();
                this.MailUsername = vSQLReader["MailUsername"].ToString();
                this.MailPassword = vSQLReader["MailPassword"].ToString();
                this.MailServerPort = vSQLReader["MailServerPort"].ToString();
                this.MailCopia = vSQLReader["MailCopia"].ToString();
                this.DirectorioCPMElectronica = vSQLReader["DirectorioCPMElectronica"].ToString();
                this.DirectorioCPMElectronicaAgeMes = (Boolean)vSQLReader["DirectorioCPMElectronicaAgeMes"];
                this.MailTLS = vSQLReader["MailTLS"].ToString();
                vSQLReader.Close();
            }
            catch (Exception ex)
            {
                this.Error = "Error."+ex.Message+"."+this.ErrorC;
            }
        }
    }
}

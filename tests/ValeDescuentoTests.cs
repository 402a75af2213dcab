/*
 * Runs the voucher operations of ZalreDex.exe against the vale service registered in
 * SAVWebservice. Each test writes voucher JSON files into the folder the service reads and creates
 * a database holding the service row. It then runs the program with a transaction number, voucher,
 * branch, agent and operation, and reads SAVValeDescuentoLog and ZalreDexVale.log.
 */
using System;
using System.IO;
using Xunit;

namespace ZalreDex.Tests
{
    public class ValeDescuentoTests
    {
        /// <summary>
        /// Random is not thread-safe, so each draw from this shared generator is taken under a
        /// lock.
        /// </summary>
        static readonly Random Azar = new Random();

        // Un vale nuevo en la carpeta de vales del stand-in de WebServiceVale.
        static string NuevoVale(string Sucursales, string Desde, string Hasta)
        {
            string Vale;
            // Next's upper bound is exclusive, so numbers run from 100000 to 999999998. The random
            // number keeps vouchers apart in the shared folder.
            lock (Azar) Vale = Azar.Next(100000, 999999999).ToString();
            // Sucursales is a comma-separated list of branches. Every voucher starts active with
            // 125.50 and not yet applied, so its validity range and later runs decide its state.
            File.WriteAllText("/tmp/zalredex/vales/" + Vale + ".json", "{ \"Sucursales\": \"" + Sucursales + "\", \"Estatus\": \"ACTIVO\", \"Monto\": 125.50, " +
                "\"VigenteDesde\": \"" + Desde + "\", \"VigenteHasta\": \"" + Hasta + "\", \"Aplicado\": false, \"AplicadoSucursal\": \"0\", \"Folio\": \"\" }");
            return Vale;
        }

        static Base BaseConServicio(string Nombre, string Clave)
        {
            Base B = new Base(Nombre);
            B.Ejecuta("INSERT INTO SAVWebservice (Nombre, URL, Username, Password, Auxiliar1A) VALUES ('VALE DESCUENTO SAC7', 'http://127.0.0.1:8088/WebServiceVale.asmx', 'sav', @p0, 'SAV71')", Clave);
            return B;
        }

        [Fact]
        public void ConsultaUnValeVigenteYUnoVencido()
        {
            Base B = BaseConServicio("savvale600", "sav123");
            string Vigente = NuevoVale("1,2,", "2020-01-01", "2099-12-31");
            // A validity range that has already ended yields VENCIDO, which is logged as an error
            // with the message Vale vencido.
            string Vencido = NuevoVale("", "2020-01-01", "2021-06-30");
            string Carpeta = Programa.NuevaCarpeta(), Salida;

            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "11", Vigente, "2", "AGENTE", "600"));
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "12", Vencido, "2", "AGENTE", "600"));

            object[] Fila = B.Consulta("SELECT Estatus, Aplicado, ValidoSucursal, Error, Mensaje, Monto FROM SAVValeDescuentoLog WHERE Transaccion = 11")[0];
            Assert.Equal(new object[] { "ACTIVO", false, true, false, "", 125.50m }, Fila);
            Fila = B.Consulta("SELECT Estatus, Error, Mensaje FROM SAVValeDescuentoLog WHERE Transaccion = 12")[0];
            Assert.Equal(new object[] { "VENCIDO", true, "Vale vencido" }, Fila);
            Assert.Contains("12," + Vencido + ".Usuario:AGENTE.Estatus:VENCIDO", File.ReadAllText(Path.Combine(Carpeta, "ZalreDexVale.log")));
        }

        [Fact]
        public void AplicaUnValeYQuedaAplicado()
        {
            Base B = BaseConServicio("savvale601", "sav123");
            string Vale = NuevoVale("1,2,", "2020-01-01", "2099-12-31");
            string Carpeta = Programa.NuevaCarpeta(), Salida;

            // The extra arguments store 30.25 as AplicadoMonto, while Monto keeps 125.50. The
            // query that follows then sees the voucher applied and logs an error.
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "21", Vale, "1", "AGENTE", "601", "4411", "30.25"));
            Assert.Equal(0, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "22", Vale, "1", "AGENTE", "600"));

            object[] Fila = B.Consulta("SELECT Estatus, Aplicado, AplicadoSucursal, Error, Monto, AplicadoMonto FROM SAVValeDescuentoLog WHERE Transaccion = 21")[0];
            Assert.Equal(new object[] { "APLICADO", true, 1, false, 125.50m, 30.25m }, Fila);
            Fila = B.Consulta("SELECT Aplicado, Error, Mensaje FROM SAVValeDescuentoLog WHERE Transaccion = 22")[0];
            Assert.Equal(new object[] { true, true, "Vale aplicado" }, Fila);
        }

        [Fact]
        public void ClaveEquivocadaEsUsuarioNoValido()
        {
            // With otra instead of sav123, the service refuses the user: exit code 1, a refusal in
            // the log and no SAVValeDescuentoLog row.
            Base B = BaseConServicio("savvaleclave", "otra");
            string Vale = NuevoVale("", "2020-01-01", "2099-12-31");
            string Carpeta = Programa.NuevaCarpeta(), Salida;

            Assert.Equal(1, Programa.Ejecuta(Carpeta, out Salida, B.Nombre, "31", Vale, "1", "AGENTE", "600"));

            Assert.Contains("31," + Vale + ".Error. Usuario no válido.", File.ReadAllText(Path.Combine(Carpeta, "ZalreDexVale.log")));
            Assert.Empty(B.Consulta("SELECT * FROM SAVValeDescuentoLog"));
        }
    }
}

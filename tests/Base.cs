/*
 * Each instance holds its own SAV catalog, created in the constructor before anything else can
 * run. Ejecuta and Consulta each open a fresh connection to that catalog, bind their values
 * through Comando, run one command and close the connection again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

namespace ZalreDex.Tests
{
    // Una base SAV propia de cada prueba, creada con db/SAV.sql por el stand-in de SQL Server.
    class Base
    {
        /// <summary>
        /// The catalog name, which the tests also pass to the program as its first argument.
        /// </summary>
        public readonly string Nombre;
        readonly string Cadena;

        public Base(string Nombre)
        {
            this.Nombre = Nombre;
            // Pooling=false makes each Dispose close the physical connection, so no pooled
            // connection to this catalog outlives the call that opened it.
            Cadena = "Data Source=127.0.0.1,1433;User ID=sav;Password=sav;Pooling=false;Initial Catalog=" + Nombre;
            ProcessStartInfo Info = new ProcessStartInfo("dotnet", "stubs/SqlServer/bin/out/SqlServer.dll crea-base " + Nombre + " db/SAV.sql");
            // The helper path and db/SAV.sql are relative, so they resolve against Programa.Raiz.
            Info.WorkingDirectory = Programa.Raiz;
            Info.UseShellExecute = false;
            Info.RedirectStandardError = true;
            using (Process P = Process.Start(Info))
            {
                // Standard error is read to its end before WaitForExit; waiting first could block
                // forever if the helper filled the redirected pipe.
                string Error = P.StandardError.ReadToEnd();
                P.WaitForExit();
                // A failed creation throws with the helper's own error text, so the test stops
                // during its setup.
                if (P.ExitCode != 0) throw new InvalidOperationException(Error);
            }
        }

        public void Ejecuta(string Sql, params object[] Valores)
        {
            using (SqlConnection Cnn = new SqlConnection(Cadena))
            {
                Cnn.Open();
                Comando(Sql, Valores, Cnn).ExecuteNonQuery();
            }
        }

        public List<object[]> Consulta(string Sql, params object[] Valores)
        {
            List<object[]> Renglones = new List<object[]>();
            using (SqlConnection Cnn = new SqlConnection(Cadena))
            {
                Cnn.Open();
                using (SqlDataReader R = Comando(Sql, Valores, Cnn).ExecuteReader())
                {
                    while (R.Read())
                    {
                        object[] v = new object[R.FieldCount];
                        // GetValues fills the row in column order, with DBNull.Value for NULL
                        // columns; a query with no rows gives an empty list.
                        R.GetValues(v);
                        Renglones.Add(v);
                    }
                }
            }
            return Renglones;
        }

        // Los valores van como @p0, @p1, ...
        static SqlCommand Comando(string Sql, object[] Valores, SqlConnection Cnn)
        {
            SqlCommand Cmd = new SqlCommand(Sql, Cnn);
            // A null is sent as DBNull.Value, because a parameter whose Value is null is not sent
            // at all; Ejecuta("UPDATE T SET A = @p0 WHERE B = @p1", null, 5) binds @p0 to NULL and
            // @p1 to 5.
            for (int i = 0; i < Valores.Length; i++) Cmd.Parameters.AddWithValue("@p" + i, Valores[i] ?? DBNull.Value);
            return Cmd;
        }
    }
}

// Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1 that hands every statement to
// PostgreSQL through Npgsql. It serves only what Mono's SqlClient sends for ZalreDex: PRELOGIN
// (no encryption), LOGIN7 (the Initial Catalog is the PostgreSQL database of that name, in lower
// case; user and password are PostgreSQL's), SQL batches and RPC sp_executesql with typed
// parameters. Results go back as column metadata, rows and DONE; failures as ERROR tokens.
//
//   SqlServer [--port 1433] [--postgres "Host=127.0.0.1;Port=5432"]          serve
//   SqlServer crea-base <base> <file.sql>... [--postgres ...] [--user U --password P]
//                       creates the base anew and runs each file's batches (split on GO)
//                       through the same translation the server uses.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    static class Program
    {
        public static string Postgres = "Host=127.0.0.1;Port=5432";

        static int Main(string[] args)
        {
            int Puerto = 1433;
            string Usuario = "sav", Clave = "sav";
            var Libres = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": Puerto = int.Parse(args[++i]); break;
                    case "--postgres": Postgres = args[++i]; break;
                    case "--user": Usuario = args[++i]; break;
                    case "--password": Clave = args[++i]; break;
                    default: Libres.Add(args[i]); break;
                }
            }
            if (Libres.Count > 1 && Libres[0] == "crea-base")
            {
                try
                {
                    CreaBase(Libres[1], Libres.GetRange(2, Libres.Count - 2), Usuario, Clave);
                    return 0;
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    return 1;
                }
            }
            var Escucha = new TcpListener(IPAddress.Loopback, Puerto);
            Escucha.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + Puerto);
            while (true)
            {
                TcpClient Cliente = Escucha.AcceptTcpClient();
                new Thread(() => new Sesion(Cliente).Atiende()) { IsBackground = true }.Start();
            }
        }

        public static NpgsqlConnection Conecta(string Base, string Usuario, string Clave)
        {
            string Nombre = string.IsNullOrEmpty(Base) || Base.ToLowerInvariant() == "master" ? "postgres" : Base.ToLowerInvariant();
            var Cadena = new NpgsqlConnectionStringBuilder(Postgres) { Database = Nombre, Username = Usuario, Password = Clave, Pooling = false };
            var Cnn = new NpgsqlConnection(Cadena.ConnectionString);
            Cnn.Open();
            return Cnn;
        }

        static void CreaBase(string Base, List<string> Archivos, string Usuario, string Clave)
        {
            using (var Maestra = Conecta("master", Usuario, Clave))
            {
                new NpgsqlCommand("DROP DATABASE IF EXISTS \"" + Base.ToLowerInvariant() + "\" WITH (FORCE)", Maestra).ExecuteNonQuery();
                new NpgsqlCommand("CREATE DATABASE \"" + Base.ToLowerInvariant() + "\"", Maestra).ExecuteNonQuery();
            }
            using (var Cnn = Conecta(Base, Usuario, Clave))
            {
                new NpgsqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "tsql.sql")), Cnn).ExecuteNonQuery();
                foreach (string Archivo in Archivos)
                    foreach (string Lote in Regex.Split(File.ReadAllText(Archivo), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        if (Lote.Trim() != "")
                            new NpgsqlCommand(Traduccion.ATexto(Lote), Cnn).ExecuteNonQuery();
            }
        }
    }

    class Sesion
    {
        readonly NetworkStream Red;
        NpgsqlConnection Pg;
        int TamanoPaquete = 4096;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public Sesion(TcpClient Cliente) { Red = Cliente.GetStream(); }

        public void Atiende()
        {
            try
            {
                while (true)
                {
                    byte Tipo;
                    byte[] Mensaje = LeeMensaje(out Tipo);
                    if (Mensaje == null) break;
                    switch (Tipo)
                    {
                        case 0x12: Prelogin(); break;
                        case 0x10: Login(Mensaje); break;
                        case 0x01: Lote(Mensaje); break;
                        case 0x03: Rpc(Mensaje); break;
                        // An attention message only gets a DONE with the attention flag here. Each
                        // request runs to its end before the next message is read, so nothing is
                        // cancelled, unlike SQL Server, which stops the running batch.
                        case 0x06: { var T = new Tokens(); T.Done(0xFD, 0x20, 0); Envia(T); break; }
                        default: throw new InvalidDataException("TDS packet type " + Tipo + " not served");
                    }
                }
            }
            catch (Exception ex)
            {
                if (!(ex is IOException || ex is SocketException)) Console.Error.WriteLine(ex);
            }
            finally
            {
                if (Pg != null) Pg.Dispose();
                Red.Dispose();
            }
        }

        byte[] LeeMensaje(out byte Tipo)
        {
            Tipo = 0;
            var Datos = new MemoryStream();
            while (true)
            {
                byte[] Encabezado = LeeExacto(8);
                if (Encabezado == null) return null;
                Tipo = Encabezado[0];
                int Largo = (Encabezado[2] << 8) | Encabezado[3];
                byte[] Cuerpo = LeeExacto(Largo - 8);
                if (Cuerpo == null) return null;
                Datos.Write(Cuerpo, 0, Cuerpo.Length);
                if ((Encabezado[1] & 0x01) != 0) return Datos.ToArray();
            }
        }

        byte[] LeeExacto(int n)
        {
            byte[] b = new byte[n];
            int Leido = 0;
            while (Leido < n)
            {
                int k = Red.Read(b, Leido, n - Leido);
                if (k <= 0) return null;
                Leido += k;
            }
            return b;
        }

        void Envia(Tokens T)
        {
            byte[] Datos = T.ToArray();
            int Maximo = TamanoPaquete - 8, Pos = 0;
            byte Id = 1;
            do
            {
                int n = Math.Min(Maximo, Datos.Length - Pos);
                bool Ultimo = Pos + n >= Datos.Length;
                var Paquete = new byte[n + 8];
                Paquete[0] = 0x04;
                Paquete[1] = (byte)(Ultimo ? 0x01 : 0x00);
                Paquete[2] = (byte)((n + 8) >> 8);
                Paquete[3] = (byte)(n + 8);
                Paquete[6] = Id++;
                Buffer.BlockCopy(Datos, Pos, Paquete, 8, n);
                Red.Write(Paquete, 0, Paquete.Length);
                Pos += n;
            } while (Pos < Datos.Length);
            Red.Flush();
        }

        void Prelogin()
        {
            // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, terminator.
            var T = new Tokens();
            byte[][] Opciones = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            byte[] Claves = { 0, 1, 2, 3, 4 };
            int Desplazamiento = Opciones.Length * 5 + 1;
            for (int i = 0; i < Opciones.Length; i++)
            {
                T.Byte(Claves[i]); T.UShortBE(Desplazamiento); T.UShortBE(Opciones[i].Length);
                Desplazamiento += Opciones[i].Length;
            }
            T.Byte(0xFF);
            foreach (var o in Opciones) T.Bytes(o);
            Envia(T);
        }

        void Login(byte[] m)
        {
            TamanoPaquete = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(m, 8)));
            string Usuario = Cadena(m, 40), Base = Cadena(m, 68);
            byte[] Clave = new byte[BitConverter.ToUInt16(m, 46) * 2];
            Buffer.BlockCopy(m, BitConverter.ToUInt16(m, 44), Clave, 0, Clave.Length);
            for (int i = 0; i < Clave.Length; i++)
            {
                int b = Clave[i] ^ 0xA5;
                Clave[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            var T = new Tokens();
            try
            {
                // The credentials are checked by PostgreSQL, not by SQL Server logins. Any
                // failure, a wrong password included, comes back as error 4060, where SQL Server
                // would answer a bad login with 18456.
                Pg = Program.Conecta(Base, Usuario, Encoding.Unicode.GetString(Clave));
            }
            catch (Exception ex)
            {
                T.Error(4060, "Cannot open database \"" + Base + "\" requested by the login. " + ex.Message);
                T.Done(0xFD, 0x02, 0);
                Envia(T);
                return;
            }
            T.EnvChange(1, Base == "" ? "master" : Base, "master");
            T.Byte(0xE3); T.UShort(3 + 5); T.Byte(7); T.Byte(5); T.Bytes(Collation); T.Byte(0);
            T.EnvChange(4, TamanoPaquete.ToString(), "4096");
            T.Byte(0xAD);
            byte[] Nombre = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            T.UShort(1 + 4 + 1 + Nombre.Length + 4);
            T.Byte(1); T.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            T.Byte(Nombre.Length / 2); T.Bytes(Nombre);
            T.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            T.Done(0xFD, 0, 0);
            Envia(T);
        }

        static string Cadena(byte[] m, int Posicion)
        {
            return Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, Posicion), BitConverter.ToUInt16(m, Posicion + 2) * 2);
        }

        static int SaltaEncabezados(byte[] m)
        {
            return BitConverter.ToInt32(m, 0);
        }

        void Lote(byte[] m)
        {
            var T = new Tokens();
            int Inicio = SaltaEncabezados(m);
            Ejecuta(Encoding.Unicode.GetString(m, Inicio, m.Length - Inicio), new List<NpgsqlParameter>(), T, 0xFD);
            Envia(T);
        }

        void Rpc(byte[] m)
        {
            var L = new Lector(m, SaltaEncabezados(m));
            int Largo = L.UShort();
            string Procedimiento = Largo == 0xFFFF ? (L.UShort() == 10 ? "sp_executesql" : "?") : L.Texto(Largo);
            L.UShort();
            var Valores = new List<KeyValuePair<string, object>>();
            while (L.Pos < m.Length && m[L.Pos] != 0xFF && m[L.Pos] != 0x80)
            {
                string Nombre = L.Texto(L.Byte());
                L.Byte();
                Valores.Add(new KeyValuePair<string, object>(Nombre, L.Valor()));
            }
            var T = new Tokens();
            // Only sp_executesql is run, whether named or sent as procedure id 10. Any other
            // procedure gets error 2812 in this stub, unlike SQL Server, which runs stored
            // procedures.
            if (Procedimiento != "sp_executesql" || Valores.Count == 0)
            {
                T.Error(2812, "Could not find stored procedure '" + Procedimiento + "'.");
                T.Done(0xFE, 0x02, 0);
                Envia(T);
                return;
            }
            var Parametros = new List<NpgsqlParameter>();
            for (int i = 2; i < Valores.Count; i++)
                Parametros.Add(Parametro(Valores[i].Key, Valores[i].Value));
            Ejecuta((string)Valores[0].Value, Parametros, T, 0xFF);
            // The return status is always 0, since no procedure body runs.
            T.Byte(0x79); T.Int(0);
            T.Done(0xFE, 0, 0);
            Envia(T);
        }

        // Parameters go untyped, so that PostgreSQL infers their type from where they stand,
        // as SQL Server converts them implicitly; binary data goes as bytea.
        static NpgsqlParameter Parametro(string Nombre, object Valor)
        {
            if (Valor is byte[]) return new NpgsqlParameter(Nombre, NpgsqlDbType.Bytea) { Value = Valor };
            var p = new NpgsqlParameter(Nombre, NpgsqlDbType.Unknown);
            if (Valor == null) p.Value = DBNull.Value;
            else if (Valor is bool) p.Value = (bool)Valor ? "1" : "0";
            else if (Valor is DateTime) p.Value = ((DateTime)Valor).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            else if (Valor is double) p.Value = ((double)Valor).ToString("R", CultureInfo.InvariantCulture);
            else p.Value = Convert.ToString(Valor, CultureInfo.InvariantCulture);
            return p;
        }

        void Ejecuta(string Sql, List<NpgsqlParameter> Parametros, Tokens T, byte Fin)
        {
            try
            {
                using (var Cmd = new NpgsqlCommand(Traduccion.ATexto(Sql), Pg))
                {
                    // Every value comes as PostgreSQL's text, read here by its type: a numeric may
                    // hold more digits than a Decimal.
                    Cmd.AllResultTypesAreUnknown = true;
                    foreach (var p in Parametros) Cmd.Parameters.Add(p);
                    using (var R = Cmd.ExecuteReader())
                    {
                        do
                        {
                            long Filas = 0;
                            if (R.FieldCount > 0)
                            {
                                var Renglones = new List<object[]>();
                                while (R.Read())
                                {
                                    var v = new object[R.FieldCount];
                                    for (int i = 0; i < v.Length; i++)
                                        v[i] = R.IsDBNull(i) ? DBNull.Value : Valor(Tipo(R, i), R.GetString(i));
                                    Renglones.Add(v);
                                }
                                Resultado(R, Renglones, T);
                                Filas = Renglones.Count;
                            }
                            else if (R.RecordsAffected >= 0) Filas = R.RecordsAffected;
                            T.Done(Fin, 0x10 | 0x01, Filas);
                        } while (R.NextResult());
                    }
                }
                T.Done(Fin, 0, 0);
            }
            catch (Exception ex) when (ex is DbException || ex is InvalidOperationException || ex is FormatException || ex is OverflowException)
            {
                // Every failure is sent as error 50000 with class 16 and PostgreSQL's message. SQL
                // Server would give each error its own number and severity.
                T.Error(50000, ex.Message);
                T.Done(Fin, 0x02, 0);
            }
        }

        static Type Tipo(NpgsqlDataReader R, int i)
        {
            string Nombre = R.GetPostgresType(i).Name;
            if (Nombre == "boolean") return typeof(bool);
            if (Nombre == "smallint") return typeof(short);
            // A bigint column is sent as a 4-byte int in this stub, unlike SQL Server, which sends
            // bigint as 8 bytes.
            if (Nombre == "integer" || Nombre == "bigint") return typeof(int);
            if (Nombre == "numeric") return typeof(decimal);
            if (Nombre == "double precision" || Nombre == "real") return typeof(double);
            if (Nombre == "bytea") return typeof(byte[]);
            if (Nombre == "date" || Nombre.StartsWith("timestamp")) return typeof(DateTime);
            return typeof(string);
        }

        // A numeric comes back with 12 decimals at most, as SQL Server bounds the scale.
        static object Valor(Type t, string s)
        {
            var I = CultureInfo.InvariantCulture;
            if (t == typeof(bool)) return s == "t";
            if (t == typeof(short)) return short.Parse(s, I);
            if (t == typeof(int)) return (int)long.Parse(s, I);
            if (t == typeof(double)) return double.Parse(s, I);
            if (t == typeof(DateTime)) return DateTime.Parse(s, I);
            if (t == typeof(byte[])) return Convert.FromHexString(s.Substring(2));
            if (t != typeof(decimal)) return s;
            int Punto = s.IndexOf('.');
            if (Punto >= 0 && s.Length - Punto - 1 > 12)
                return Math.Round(decimal.Parse(s.Substring(0, Punto + 14), I), 12, MidpointRounding.AwayFromZero);
            return decimal.Parse(s, I);
        }

        static void Resultado(NpgsqlDataReader R, List<object[]> Renglones, Tokens T)
        {
            int n = R.FieldCount;
            var Tipos = new Type[n];
            var Escalas = new int[n];
            T.Byte(0x81); T.UShort(n);
            for (int i = 0; i < n; i++)
            {
                Tipos[i] = Tipo(R, i);
                T.Int(0); T.UShort(0x0001 | 0x0008);
                Type t = Tipos[i];
                // Each column's wire type comes from its PostgreSQL type alone, with no declared
                // length. Every date and timestamp goes as an 8-byte datetime, and every other
                // type goes as nvarchar(max) with the fixed collation. SQL Server instead sends
                // each column's own type and length.
                if (t == typeof(bool)) { T.Byte(0x68); T.Byte(1); }
                else if (t == typeof(short)) { T.Byte(0x26); T.Byte(2); }
                else if (t == typeof(int) || t == typeof(long)) { T.Byte(0x26); T.Byte(4); }
                else if (t == typeof(decimal))
                {
                    foreach (var v in Renglones)
                        if (v[i] is decimal) Escalas[i] = Math.Max(Escalas[i], (decimal.GetBits((decimal)v[i])[3] >> 16) & 0xFF);
                    // Precision is always 38, and scale is the largest scale among the returned
                    // rows, so it is 0 when there are no rows. SQL Server sends the column's
                    // declared precision and scale.
                    T.Byte(0x6A); T.Byte(17); T.Byte(38); T.Byte(Escalas[i]);
                }
                else if (t == typeof(double) || t == typeof(float)) { T.Byte(0x6D); T.Byte(8); }
                else if (t == typeof(DateTime)) { T.Byte(0x6F); T.Byte(8); }
                else if (t == typeof(byte[])) { T.Byte(0xA5); T.UShort(0xFFFF); }
                else { T.Byte(0xE7); T.UShort(0xFFFF); T.Bytes(Collation); }
                T.BTexto(R.GetName(i));
            }
            foreach (var v in Renglones)
            {
                T.Byte(0xD1);
                for (int i = 0; i < n; i++)
                {
                    object x = v[i] is DBNull ? null : v[i];
                    Type t = Tipos[i];
                    if (t == typeof(bool)) { if (x == null) T.Byte(0); else { T.Byte(1); T.Byte((bool)x ? 1 : 0); } }
                    else if (t == typeof(short)) { if (x == null) T.Byte(0); else { T.Byte(2); T.UShort((short)x); } }
                    else if (t == typeof(int) || t == typeof(long)) { if (x == null) T.Byte(0); else { T.Byte(4); T.Int((int)Convert.ToInt64(x)); } }
                    else if (t == typeof(decimal)) { if (x == null) T.Byte(0); else T.Decimal((decimal)x, Escalas[i]); }
                    else if (t == typeof(double) || t == typeof(float)) { if (x == null) T.Byte(0); else { T.Byte(8); T.Bytes(BitConverter.GetBytes(Convert.ToDouble(x))); } }
                    else if (t == typeof(DateTime))
                    {
                        if (x == null) T.Byte(0);
                        else
                        {
                            DateTime d = (DateTime)x;
                            T.Byte(8); T.Int((d.Date - new DateTime(1900, 1, 1)).Days);
                            T.Int((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                        }
                    }
                    else if (t == typeof(byte[])) T.Plp((byte[])x);
                    else T.Plp(x == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(x, CultureInfo.InvariantCulture)));
                }
            }
        }
    }

    // The tokens of one answer, in TDS byte order (little-endian unless named BE).
    class Tokens
    {
        readonly MemoryStream M = new MemoryStream();
        public byte[] ToArray() { return M.ToArray(); }
        public void Byte(int b) { M.WriteByte((byte)b); }
        public void Bytes(byte[] b) { M.Write(b, 0, b.Length); }
        public void UShort(int v) { Byte(v); Byte(v >> 8); }
        public void UShortBE(int v) { Byte(v >> 8); Byte(v); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void BTexto(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(int Tipo, string Nuevo, string Viejo)
        {
            Byte(0xE3); UShort(1 + 1 + Nuevo.Length * 2 + 1 + Viejo.Length * 2);
            Byte(Tipo); BTexto(Nuevo); BTexto(Viejo);
        }

        public void Done(byte Token, int Estado, long Filas)
        {
            Byte(Token); UShort(Estado); UShort(0xC1); Long(Filas);
        }

        public void Error(int Numero, string Mensaje)
        {
            byte[] Texto = Encoding.Unicode.GetBytes(Mensaje);
            byte[] Servidor = Encoding.Unicode.GetBytes("SAVSQL");
            Byte(0xAA); UShort(4 + 1 + 1 + 2 + Texto.Length + 1 + Servidor.Length + 1 + 4);
            Int(Numero); Byte(1); Byte(16);
            UShort(Mensaje.Length); Bytes(Texto);
            Byte(6); Bytes(Servidor); Byte(0); Int(1);
        }

        public void Plp(byte[] b)
        {
            if (b == null) { Long(-1); return; }
            Long(b.Length);
            if (b.Length > 0) { Int(b.Length); Bytes(b); }
            Int(0);
        }

        public void Decimal(decimal v, int Escala)
        {
            string[] Partes = Math.Abs(v).ToString(CultureInfo.InvariantCulture).Split('.');
            string Fraccion = (Partes.Length > 1 ? Partes[1] : "").PadRight(Escala, '0').Substring(0, Escala);
            byte[] Magnitud = BigInteger.Parse(Partes[0] + Fraccion).ToByteArray();
            Byte(17); Byte(v < 0 ? 0 : 1);
            var Dieciseis = new byte[16];
            Buffer.BlockCopy(Magnitud, 0, Dieciseis, 0, Math.Min(16, Magnitud.Length));
            Bytes(Dieciseis);
        }
    }

    // Reads the parameters of an RPC request: TYPE_INFO, then the value.
    class Lector
    {
        readonly byte[] M;
        public int Pos;
        public Lector(byte[] m, int p) { M = m; Pos = p; }
        public int Byte() { return M[Pos++]; }
        public int UShort() { int v = BitConverter.ToUInt16(M, Pos); Pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(M, Pos); Pos += 4; return v; }
        public long Long() { long v = BitConverter.ToInt64(M, Pos); Pos += 8; return v; }
        public string Texto(int Caracteres) { string s = Encoding.Unicode.GetString(M, Pos, Caracteres * 2); Pos += Caracteres * 2; return s; }
        byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(M, Pos, b, 0, n); Pos += n; return b; }

        static readonly Encoding Latin = Encoding.Latin1;

        public object Valor()
        {
            int Tipo = Byte();
            switch (Tipo)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E:
                    {
                        Byte();
                        int n = Byte();
                        if (n == 0) return null;
                        byte[] b = Bytes(n);
                        if (Tipo == 0x68) return b[0] != 0;
                        if (Tipo == 0x6D) return n == 8 ? BitConverter.ToDouble(b, 0) : BitConverter.ToSingle(b, 0);
                        if (Tipo == 0x6F)
                            return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                        if (Tipo == 0x6E) return (n == 8 ? ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) : BitConverter.ToInt32(b, 0)) / 10000m;
                        return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b, 0) : n == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                    }
                case 0x6A: case 0x6C:
                    {
                        Byte(); Byte(); int Escala = Byte();
                        int n = Byte();
                        if (n == 0) return null;
                        int Signo = Byte();
                        var Magnitud = new BigInteger(Bytes(n - 1), true);
                        decimal d = decimal.Parse(Magnitud.ToString(), CultureInfo.InvariantCulture);
                        for (int i = 0; i < Escala; i++) d /= 10;
                        return Signo == 1 ? d : -d;
                    }
                case 0xE7: case 0xA7: case 0xA5: case 0xAD: case 0xEF: case 0xAF:
                    {
                        int Maximo = UShort();
                        // The collation of a varchar parameter is skipped here, and its bytes are
                        // later read as Latin-1 whatever code page the collation names. SQL Server
                        // decodes them by the collation.
                        if (Tipo != 0xA5 && Tipo != 0xAD) Bytes(5);
                        byte[] b;
                        if (Maximo == 0xFFFF)
                        {
                            long Total = Long();
                            if (Total == -1) return null;
                            var Datos = new MemoryStream();
                            for (int k = Int(); k > 0; k = Int()) Datos.Write(Bytes(k), 0, k);
                            b = Datos.ToArray();
                        }
                        else
                        {
                            int n = UShort();
                            if (n == 0xFFFF) return null;
                            b = Bytes(n);
                        }
                        return Decodifica(Tipo, b);
                    }
                case 0x23: case 0x63: case 0x22:
                    {
                        Int();
                        if (Tipo != 0x22) Bytes(5);
                        int n = Int();
                        if (n == -1) return null;
                        return Decodifica(Tipo, Bytes(n));
                    }
                default:
                    throw new InvalidDataException("TDS parameter type 0x" + Tipo.ToString("X2") + " not served");
            }
        }

        static object Decodifica(int Tipo, byte[] b)
        {
            switch (Tipo)
            {
                case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(b);
                case 0xA7: case 0xAF: case 0x23: return Latin.GetString(b);
                default: return b;
            }
        }
    }
}

/*
 * Converts an amount given as text into Spanish words plus a cents fraction. Convertir rounds and
 * splits the amount and adds the currency wording. Letras spells the integer part recursively by
 * millions, thousands and hundreds, then uses the tables below 100.
 */
using System;
using System.Globalization;

namespace ZalreDex
{
    //Importe con letra, como "MIL DOSCIENTOS PESOS 50/100 M.N.".
    class Moneda
    {
        static readonly string[] Unidades = { "", "UN", "DOS", "TRES", "CUATRO", "CINCO", "SEIS", "SIETE", "OCHO", "NUEVE", "DIEZ",
            "ONCE", "DOCE", "TRECE", "CATORCE", "QUINCE", "DIECISEIS", "DIECISIETE", "DIECIOCHO", "DIECINUEVE", "VEINTE",
            "VEINTIUN", "VEINTIDOS", "VEINTITRES", "VEINTICUATRO", "VEINTICINCO", "VEINTISEIS", "VEINTISIETE", "VEINTIOCHO", "VEINTINUEVE" };
        static readonly string[] Decenas = { "", "", "", "TREINTA", "CUARENTA", "CINCUENTA", "SESENTA", "SETENTA", "OCHENTA", "NOVENTA" };
        static readonly string[] Centenas = { "", "CIENTO", "DOSCIENTOS", "TRESCIENTOS", "CUATROCIENTOS", "QUINIENTOS", "SEISCIENTOS",
            "SETECIENTOS", "OCHOCIENTOS", "NOVECIENTOS" };

        public string Convertir(string Numero, bool Mayusculas, string NombreMoneda)
        {
            // Parsing uses the invariant culture, so the decimal separator must be a dot; rounding
            // is away from zero, so 10.125 becomes 10.13 and Centavos 13.
            decimal Importe = Math.Round(decimal.Parse(Numero, CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero);
            long Entero = (long)Math.Truncate(Importe);
            int Centavos = (int)((Importe - Entero) * 100);
            string Letra = Entero == 0 ? "CERO" : Letras(Entero);
            // Exact millions take DE before the currency: 2000000 reads DOS MILLONES DE PESOS,
            // while 1500000 does not.
            if (Entero > 0 && Entero % 1000000 == 0) Letra += " DE";
            string Nombre = Entero == 1 && NombreMoneda == "PESOS" ? "PESO" : NombreMoneda;
            Letra = Letra + " " + Nombre + " " + Centavos.ToString("00") + "/100" + (NombreMoneda == "PESOS" ? " M.N." : "");
            // When lowercase is requested only the first letter stays capital, giving "Mil
            // doscientos pesos 50/100 m.n.".
            return Mayusculas ? Letra : Letra.Substring(0, 1) + Letra.Substring(1).ToLower();
        }

        static string Letras(long n)
        {
            if (n >= 1000000)
            {
                long Millones = n / 1000000;
                return ((Millones == 1 ? "UN MILLON" : Letras(Millones) + " MILLONES") + " " + Letras(n % 1000000)).Trim();
            }
            if (n >= 1000)
            {
                long Miles = n / 1000;
                return ((Miles == 1 ? "MIL" : Letras(Miles) + " MIL") + " " + Letras(n % 1000)).Trim();
            }
            // Exactly 100 is CIEN, while 101 goes through Centenas and reads CIENTO UN.
            if (n == 100) return "CIEN";
            if (n >= 100) return (Centenas[n / 100] + " " + Letras(n % 100)).Trim();
            if (n < 30) return Unidades[n];
            // From 30 up, tens join units with Y: 45 gives CUARENTA Y CINCO, and 40 gives CUARENTA
            // alone.
            return Decenas[n / 10] + (n % 10 > 0 ? " Y " + Unidades[n % 10] : "");
        }
    }
}

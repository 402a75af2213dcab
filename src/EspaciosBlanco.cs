/*
 * Normalizes whitespace: trims Val, then turns every run of spaces, tabs or line breaks into a
 * single space, keeps the result in Resultado and returns it. Val must not be null.
 */
using System;
using System.Text.RegularExpressions;

namespace ZalreDex
{
    class EspaciosBlanco
    {

        public string Resultado = "";

        public string QuitaEspaciosBlanco(string Val)
        {
            Resultado = Val.Trim();
            Resultado = Resultado.Replace("\r", " ");
            Resultado = Resultado.Replace("\n", " ");
            Resultado = Resultado.Replace("  ", " ");
            Resultado = Resultado.Replace(Environment.NewLine, " ");
            Resultado = Regex.Replace(Resultado, @"\s+", " ");
            return Resultado;
        }
    }
}

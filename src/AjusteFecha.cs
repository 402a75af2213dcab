using System;
using System.IO;

namespace ZalreDex
{
    //Horas que se suman a la fecha del comprobante, escritas en el archivo Globales.ArchivoAjusteFecha.
    class AjusteFecha
    {
        public string Horas = "0";

        public bool ExisteAjusteFecha()
        {
            return File.Exists(Globales.ArchivoAjusteFecha);
        }

        /// <summary>
        /// Only the first line is read and trimmed; an empty file throws IndexOutOfRangeException.
        /// </summary>
        public void LeeExisteAjusteFecha(string Archivo)
        {
            Horas = File.ReadAllLines(Archivo)[0].Trim();
        }
    }
}

namespace ZalreDex
{
    // Un concepto del XML, como lo lee Xml.LeeXmlClaveProdServ.
    class ClassConceptos
    {
        /// <summary>
        /// Fields start as empty strings, not null, so callers can compare against "" directly.
        /// </summary>
        public string ClaveProdServ = "";
        public string ClaveUnidad = "";
        public string NoIdentificacion = "";
        public string Descripcion = "";
    }
}

/*
 * Appends timestamped lines to a text log file and ignores any error while writing.
 */
using System;
using System.IO;

namespace ZalreDex 
{
    class StrWrite
    {
        string S;
        public StrWrite()
        {
            S ="";
        }
        public StrWrite(string S,string R)
        {
            this.S = S;
        }

        public  void WriteStr(string S,string R)
        {
            try
            {
                // The file at path R is opened in append mode and created if missing. DateTime.Now
                // is formatted in the current culture.
                using (StreamWriter outputFile = new StreamWriter(R, true))
                {
                    outputFile.WriteLine(DateTime.Now.ToString()+"-"+S);
                    outputFile.Dispose();
                    outputFile.Close();
                }
            }
            catch (Exception ex)
            {
                
            }

        }
    }
}

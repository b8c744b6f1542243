// Does the COM client's part: creates KBpDecom, logs in, asks for the server's date and runs a
// statement. Usage: mono Example.exe HOST:PORT USER PASSWORD STATEMENT
using System;
using KBpDecomBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var kbp = new KBpDecom();
            kbp.Set_Appserver(args[0], "KBpDecomWCF");

            object dataOut;
            string error;
            int retorno = kbp.ProgramLogin(new object[] { args[1], args[2] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + retorno + " " + Texto(dataOut) + " " + error);
            if (retorno == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + kbp.BuscarFechaServidor());
                int filas = kbp.EjecutarSQL(new object[] { args[3] }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + filas + " " + Texto(dataOut) + " " + error);
            }
            kbp.Dispose();
            return retorno;
        }

        private static string Texto(object valor)
        {
            return "[" + string.Join(", ", valor as object[] ?? new object[0]) + "]";
        }
    }
}

/*
 * Drives KNmTrans the way a COM client would: args[0] and args[1] choose the server, args[2] and
 * args[3] are the user and password, and the two queries run only when ProgramLogin returns 0.
 */
using System;
using KNmTransBD;

namespace KNmTransBD.Example
{
    // Hace lo que el cliente Delphi hace por COM: CreateOleObject('KNmTransBD.KNmTrans'), Set_Appserver, ProgramLogin...
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmTrans trans = new KNmTrans();
            trans.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int resultado = trans.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            // A nonzero result leaves dataOut unread, so only the error text is printed.
            Console.WriteLine("ProgramLogin: " + resultado + (resultado == 0 ? " usuario " + ((object[])dataOut)[0] : " error " + error));

            if (resultado == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + trans.BuscarFechaServidor());
                Console.WriteLine("AS_GetProviderNames: [" + string.Join(", ", (object[])trans.AS_GetProviderNames()) + "]");
            }
            trans.Dispose();
        }
    }
}

/*
 * Signs in to the app server at the host and port given on the command line, asks for the server's
 * date, then stores a UTF-8 text packet with AS_ApplyUpdates and reads it back with AS_GetRecords,
 * printing each answer. One MeldaTra object serves as both IMeldaTra and Midas.IAppServer, so
 * calls through either view reach the same object.
 */
using System;
using System.Text;
using PelneVo;

namespace Example
{
    /// <summary>
    /// Uses MeldaTra as a COM client does, through IMeldaTra and Midas.IAppServer.
    /// Run: mono Example.exe HOST PORT USER PASSWORD
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            MeldaTra meldaTra = new MeldaTra();
            IMeldaTra client = meldaTra;
            Midas.IAppServer appServer = meldaTra;

            // The host and port must be given before any call that reaches the server.
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string text;
            int result = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out text);
            Console.WriteLine("ProgramLogin: " + result + " " + text);
            // A nonzero result means the sign-in was refused, and text holds the server's reason.
            if (result != 0)
            {
                meldaTra.Dispose();
                return 1;
            }

            Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());

            int errorCount;
            object ownerData = null;
            byte[] packet = Encoding.UTF8.GetBytes("Hello from " + args[2]);
            // A byte array Delta is stored under the provider name "Example" with zero errors.
            object answer = appServer.AS_ApplyUpdates("Example", packet, 0, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + answer.GetType().Name + ", " + errorCount + " errors");

            int recsOut;
            object parameters = DBNull.Value;
            // The packet stored above comes back here, and recsOut is its length in bytes.
            byte[] records = (byte[])appServer.AS_GetRecords("Example", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " bytes: " + Encoding.UTF8.GetString(records));

            meldaTra.Dispose();
            return 0;
        }
    }
}

// Stand-in for the app server that MeldaTra reaches through IAppServerService. The real server is
// another program that can't be had here; this plain console host lets the library's calls run. It
// answers each call from what the call sent and the session's user, and keeps the MIDAS data packets
// of AS_ApplyUpdates in memory. Run: mono AppServer.exe PORT; Enter or the end of input stops it.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using PelneVo.ServiceReference;

namespace AppServer
{
    // Mono's WCF sends a fault's own message only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerStandIn : IAppServerService
    {
        // The data packet of each provider, shared by all sessions.
        private static readonly ConcurrentDictionary<string, byte[]> Providers = new ConcurrentDictionary<string, byte[]>();
        private string user;

        static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]));
            Console.WriteLine("App server stand-in listening at " + host.Description.Endpoints[0].Address);
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Hosts the stand-in on 127.0.0.1 at the address that ServiceWrapper builds for the port.
        /// </summary>
        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerStandIn));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                string.Format("net.tcp://127.0.0.1:{0}/{1}", port, typeof(IAppServerService).Name));
            host.Open();
            return host;
        }

        /// <summary>
        /// Prints the call with its arguments and gives that line back. Only ProgramLogin may be
        /// called in a session that has not signed in.
        /// </summary>
        private string Call(string operation, params object[] args)
        {
            string line = operation + "(" + string.Join(", ", args.Select(Show)) + ")";
            Console.WriteLine(line);
            if (user == null && operation != "ProgramLogin")
                throw new FaultException(operation + ": the session has not signed in");
            return line;
        }

        private static void Require(string operation, string value, string what)
        {
            if (string.IsNullOrEmpty(value))
                throw new FaultException(operation + ": the " + what + " is empty");
        }

        private static string Show(object value)
        {
            if (value == null) return "null";
            if (value is string) return "\"" + value + "\"";
            if (value is byte[]) return "byte[" + ((byte[])value).Length + "]";
            if (value is object[]) return "{ " + string.Join(", ", ((object[])value).Select(Show)) + " }";
            return value.ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", (object)pDataIN);
            string name = pDataIN.ElementAtOrDefault(0) as string;
            string password = pDataIN.ElementAtOrDefault(1) as string;
            pDataOUT = null;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                pStError = "Sign-in refused: the " + (string.IsNullOrEmpty(name) ? "user" : "password") + " is empty";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        /// <summary>
        /// pDataIN holds the command and then its values; the values come back as the rows.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            string command = pDataIN.FirstOrDefault() as string;
            Require("EjecutarSQL", command, "command");
            pDataOUT = pDataIN.Skip(1).ToArray();
            pStError = user + " ran " + command;
            return pDataOUT.Length;
        }

        /// <summary>
        /// A Delta that is a data packet becomes the provider's data; any other Delta comes back as
        /// the one update that failed.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            Require("AS_ApplyUpdates", ProviderName, "provider name");
            byte[] packet = Delta as byte[];
            ErrorCount = packet == null ? 1 : 0;
            if (packet == null)
                return Delta;
            Providers[ProviderName] = packet;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            OwnerData = Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            Require("AS_GetRecords", ProviderName, "provider name");
            byte[] packet;
            Providers.TryGetValue(ProviderName, out packet);
            RecsOut = packet == null ? 0 : packet.Length;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string line = Call("AS_DataRequest", ProviderName, Data);
            Require("AS_DataRequest", ProviderName, "provider name");
            return line;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", Providers.Keys.OrderBy(name => name));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            string line = Call("AS_GetParams", ProviderName, OwnerData);
            Require("AS_GetParams", ProviderName, "provider name");
            OwnerData = user;
            return line;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string line = Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            Require("AS_RowRequest", ProviderName, "provider name");
            OwnerData = user;
            return line;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Require("AS_Execute", ProviderName, "provider name");
            Require("AS_Execute", CommandText, "command");
        }
    }
}

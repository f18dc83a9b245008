/*
 * Tests MeldaTra against AppServerStandIn, which runs in this process. Each test gets its own free
 * loopback port and a new host on that port. The console output is captured in serverLog, so
 * assertions can read every call line the server printed. Connect and SignIn build clients the way
 * a COM client would. RestartHost drops every session but keeps the port, which lets the tests
 * check how MeldaTra behaves after a session is lost. Server faults are expected to reach the
 * caller as COMException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace PelneVo.Tests
{
    /// <summary>
    /// Each test hosts the app server stand-in on its own loopback port and uses MeldaTra as a COM
    /// client does. The stand-in prints every call, so the output shows what reached the server.
    /// </summary>
    public class MeldaTraTests : IDisposable
    {
        /// <summary>
        /// AppServerStandIn.Call prints each call, with its arguments, through Console.WriteLine.
        /// </summary>
        private readonly StringWriter serverLog = new StringWriter();
        private readonly int port;
        private ServiceHost host;

        public MeldaTraTests()
        {
            // Console.SetOut is process-wide, and it runs before the host starts, so every call
            // line lands in serverLog.
            Console.SetOut(serverLog);
            // Port 0 lets the operating system choose a free port. The listener is stopped
            // straight away so that the host can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServerStandIn.Start(port);
        }

        public void Dispose()
        {
            // Abort drops open sessions without waiting for them to close.
            host.Abort();
        }

        private MeldaTra Connect()
        {
            MeldaTra client = new MeldaTra();
            client.Set_Appserver("127.0.0.1", port.ToString());
            return client;
        }

        private MeldaTra SignIn(string user)
        {
            MeldaTra client = Connect();
            object dataOut;
            string text;
            // The server accepts any non-empty user and password. It records the user for the
            // session and returns it in pDataOUT.
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "secret" }, out dataOut, out text));
            return client;
        }

        private void RestartHost()
        {
            // The new ServiceHost knows none of the old sessions, so each client's next call meets
            // an unsigned session. The static Providers dictionary keeps its packets.
            host.Abort();
            host = AppServerStandIn.Start(port);
        }

        [Fact]
        public void ProgramLoginSignsInOverTheChannelOfSetAppserver()
        {
            object dataOut;
            string text;
            Assert.Equal(0, Connect().ProgramLogin(new object[] { "ann", "secret" }, out dataOut, out text));
            // On success the server returns an array holding only the user name.
            Assert.Equal(new object[] { "ann" }, dataOut);
        }

        [Fact]
        public void ProgramLoginGivesTheRefusalOrTheFailureOfTheServer()
        {
            MeldaTra client = Connect();
            object dataOut;
            string text;
            // The name is present and the password is empty, so the refusal text names the
            // password and the result is 1.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ann", "" }, out dataOut, out text));
            Assert.Equal("Sign-in refused: the password is empty", text);

            // With the host gone, the test expects result 0, dataOut 0 and a non-empty failure
            // text rather than an exception.
            host.Abort();
            Assert.Equal(0, client.ProgramLogin(new object[] { "ann", "secret" }, out dataOut, out text));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(text));
        }

        [Fact]
        public void GenericSendsDBNullAsOneEmptyString()
        {
            object dataOut;
            // Generic returns the length of the array it received. The test expects DBNull to
            // arrive as { "" }, so the result is 1.
            Assert.Equal(1, SignIn("ann").Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            // The server answers with DateTime.Now on the same machine, so a minute either way is
            // enough.
            Assert.InRange(SignIn("ann").BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasSendsTheCode()
        {
            SignIn("ann").ActualizarSalidas("P042");
            // Show puts string arguments in quotes, so the log line reads
            // ActualizarSalidas("P042").
            Assert.Contains("ActualizarSalidas(\"P042\")", serverLog.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArregloSendsTheArrayAndTheStrings()
        {
            object dataOut;
            SignIn("ann").BuscarPathProgramaArreglo(new object[] { "P042", 7 }, "params", "A", "ann", out dataOut);
            // The server appends the three strings to the array it was sent.
            Assert.Equal(new object[] { "P042", 7, "params", "A", "ann" }, dataOut);
        }

        [Fact]
        public void GenerarRMTGivesTheResult()
        {
            // GenerarRMT returns the element count of the array, which is 3 here.
            Assert.Equal(3, SignIn("ann").GenerarRMT(new object[] { 2026, 12, "ann" }));
        }

        [Fact]
        public void AsignaEmpresaSendsTheArray()
        {
            SignIn("ann").AsignaEmpresa(new object[] { "E01", 1 });
            // Show writes an object array as "{ a, b }".
            Assert.Contains("AsignaEmpresa({ \"E01\", 1 })", serverLog.ToString());
        }

        [Fact]
        public void EjecutarSQLGivesTheResultTheDataAndTheText()
        {
            object dataOut;
            string error;
            // The first element is the command and the rest come back as rows. For example, {
            // "SELECT", 1, "x" } gives rows { 1, "x" }, result 2 and the text "ann ran SELECT".
            Assert.Equal(2, SignIn("ann").EjecutarSQL(new object[] { "SELECT", 1, "x" }, out dataOut, out error));
            Assert.Equal(new object[] { 1, "x" }, dataOut);
            Assert.Equal("ann ran SELECT", error);
        }

        [Fact]
        public void AS_ApplyUpdatesSendsTheDeltaAndGivesDBNullForNoAnswer()
        {
            Midas.IAppServer client = SignIn("ann");
            int errorCount;
            object ownerData = null;
            // The server returns null for a byte-array Delta, and the test expects the client to
            // see DBNull in its place.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Updates", new byte[] { 1, 2, 3 }, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            int recsOut;
            object parameters = DBNull.Value;
            Assert.Equal(new byte[] { 1, 2, 3 }, client.AS_GetRecords("Updates", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void AS_GetRecordsWrapsParamsAndGivesThePacket()
        {
            Midas.IAppServer client = SignIn("ann");
            int count;
            object ownerData = null;
            client.AS_ApplyUpdates("Records", new byte[] { 9, 8 }, 0, out count, ref ownerData);

            object parameters = 5;
            // RecsOut is the stored packet's length, which is 2 here. The server sets OwnerData to
            // its call line, and that line shows Params 5 sent as { 5 } and a null CommandText
            // sent as "".
            Assert.Equal(new byte[] { 9, 8 }, client.AS_GetRecords("Records", -1, out count, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, count);
            Assert.Equal("", parameters);
            Assert.Equal("AS_GetRecords(\"Records\", -1, 0, \"\", { 5 }, null)", ownerData);

            // DBNull Params are expected to go out as { "" }.
            parameters = DBNull.Value;
            client.AS_GetRecords("Records", -1, out count, 0, "", ref parameters, ref ownerData);
            Assert.Contains("{ \"\" }", (string)ownerData);
        }

        [Fact]
        public void AS_DataRequestSendsDBNullAsOneEmptyString()
        {
            // AS_DataRequest answers with its own call line, which shows the data that was sent.
            Assert.Equal("AS_DataRequest(\"Data\", { \"\" })", ((Midas.IAppServer)SignIn("ann")).AS_DataRequest("Data", DBNull.Value));
        }

        [Fact]
        public void AS_GetProviderNamesGivesTheNames()
        {
            Midas.IAppServer client = SignIn("ann");
            int errorCount;
            object ownerData = null;
            client.AS_ApplyUpdates("Names", new byte[] { 1 }, 0, out errorCount, ref ownerData);
            // Contains is used instead of an exact match because Providers is static and holds
            // names stored by other tests.
            Assert.Contains("Names", (string)client.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParamsGivesTheAnswerAndOwnerData()
        {
            object ownerData = 7;
            // The answer shows OwnerData 7 as the server received it. The server then replaces
            // OwnerData with the session user.
            Assert.Equal("AS_GetParams(\"Params\", 7)", ((Midas.IAppServer)SignIn("ann")).AS_GetParams("Params", ref ownerData));
            Assert.Equal("ann", ownerData);
        }

        [Fact]
        public void AS_RowRequestSendsTheRowAndTheRequestType()
        {
            object ownerData = null;
            // Show prints a byte array only by its length.
            Assert.Equal("AS_RowRequest(\"Rows\", byte[2], 4, null)",
                ((Midas.IAppServer)SignIn("ann")).AS_RowRequest("Rows", new byte[] { 1, 2 }, 4, ref ownerData));
        }

        [Fact]
        public void AS_ExecuteSendsTheCommandAndDoesNotReconnect()
        {
            Midas.IAppServer client = SignIn("ann");
            object parameters = 5;
            object ownerData = null;
            client.AS_Execute("Commands", "DELETE", ref parameters, ref ownerData);
            Assert.Equal("AS_Execute(\"Commands\", \"DELETE\", 5, null)", ownerData);

            RestartHost();
            // After the restart, the session is gone and this call is expected to fail rather than
            // be sent again.
            Assert.Throws<COMException>(() => client.AS_Execute("Commands", "DELETE", ref parameters, ref ownerData));
        }

        [Fact]
        public void CallsAfterALostSessionSignInAgainAndAreAnswered()
        {
            Midas.IAppServer records = SignIn("ann");
            RestartHost();

            int recsOut;
            object parameters = 1;
            object ownerData = null;
            records.AS_GetRecords("Lost", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            // Call throws for an unsigned session, so a logged AS_GetRecords line means the client
            // signed in again before sending the call.
            Assert.Equal("AS_GetRecords(\"Lost\", -1, 0, \"\", { 1 }, null)", ownerData);
        }

        [Fact]
        public void UpdatesAndStatementsThatTimeOutAreNotSentAgain()
        {
            // Under Mono a call whose session was lost fails with a TimeoutException.
            Midas.IAppServer updates = SignIn("ann");
            // Two clients sign in as different users, so each can be told apart after the restart.
            IMeldaTra sql = SignIn("bob");
            RestartHost();

            int errorCount;
            object ownerData = null;
            COMException error = Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("Twice", new byte[] { 1 }, 0, out errorCount, ref ownerData));
            Assert.EndsWith("por favor ingrese nuevamente", error.Message);
            object dataOut;
            string text;
            Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT" }, out dataOut, out text));
            // Call prints each call before it checks the session, so the absence of these lines
            // means neither call reached the new host.
            Assert.DoesNotContain("AS_ApplyUpdates", serverLog.ToString());
            Assert.DoesNotContain("INSERT", serverLog.ToString());

            // The text names bob, so this client's new session was signed in as bob again.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT" }, out dataOut, out text));
            Assert.Equal("bob ran SELECT", text);
        }

        [Fact]
        public void AReconnectWithARefusedSignInGivesTheServersText()
        {
            MeldaTra client = Connect();
            object dataOut;
            string text;
            // The sign-in is refused because the user is empty. After the restart the test expects
            // the reconnecting sign-in to be refused again, with the server's text as the
            // exception message.
            client.ProgramLogin(new object[] { "", "secret" }, out dataOut, out text);
            RestartHost();
            int recsOut;
            object parameters = 1;
            object ownerData = null;
            COMException error = Assert.Throws<COMException>(() => client.AS_GetRecords("Lost", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Sign-in refused: the user is empty", error.Message);
        }

        [Fact]
        public void AServerFaultReachesTheClientAsACOMExceptionWithItsMessage()
        {
            // Without a sign-in, Call throws a FaultException, and its message is expected to
            // arrive unchanged in the COMException.
            COMException error = Assert.Throws<COMException>(() => Connect().BuscarFechaServidor());
            Assert.Equal("BuscarFechaServidor: the session has not signed in", error.Message);
            object dataOut;
            string text;
            // Require rejects the empty command string.
            error = Assert.Throws<COMException>(() => SignIn("ann").EjecutarSQL(new object[] { "" }, out dataOut, out text));
            Assert.Equal("EjecutarSQL: the command is empty", error.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            MeldaTra client = SignIn("ann");
            client.Dispose();
            // After Dispose, calls are expected to fail as COMException.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }

        [Fact]
        public void CallsWithoutAChannelOrWithANonArrayFailAsTheCodeSays()
        {
            // This client never called Set_Appserver. The test expects an InvalidCastException
            // when Generic or AS_DataRequest is given a string instead of an array, but a
            // COMException from BuscarPathProgramaArreglo.
            MeldaTra client = new MeldaTra();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            object dataOut;
            Assert.Throws<InvalidCastException>(() => client.Generic("text", out dataOut));
            Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("Data", "text"));
            Assert.Throws<COMException>(() => client.BuscarPathProgramaArreglo("text", "", "", "", out dataOut));
        }
    }
}

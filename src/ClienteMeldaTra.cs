/*
 * A COM-visible client class lets COM callers reach a session-based WCF service through the
 * Midas.IAppServer calls and a set of extra operations. Set_Appserver builds the channel from a
 * host and port, and ProgramLogin records its input so a later reconnect can log in again. When a
 * call fails with a CommunicationException, several methods call InicializaServer, which rebuilds
 * the channel and replays the login, and then repeat the call once. Other methods only turn the
 * failure into a COMException. Set_Appserver must run before any other call, because until then
 * the channel field is null.
 */
using System;
using System.Runtime.InteropServices;
using PelneVo.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace PelneVo
{
    /// <summary>
    /// Interfaz publica de la clase MeldaTra
    /// </summary>	
    [Guid("C9249F61-1699-4126-9206-E7F9B20EF9FB")]
    [ComVisible(true)]
    public interface IMeldaTra
    {
        /// <summary>
        /// Creates the channel that every other member uses, so a COM client calls it before
        /// anything else, and again only to point at a different server.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the service's result code; a lost connection or a timeout also yields 0, with
        /// the reason in p_txtError instead of an exception.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }

    
    /// <summary>
    /// AutoDual exposes both IMeldaTra and Midas.IAppServer to late-bound and early-bound COM
    /// clients. Each call passes straight through to the WCF service, and WCF errors are turned
    /// into COMException so the COM client receives an HRESULT failure.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D842DB99-4D89-4F12-9A92-4C2718E38DEF")]
    [ProgId("PelneVo.MeldaTra")]
    [ComVisible(true)]
    public class MeldaTra : IMeldaTra, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy typed as the service contract and cast to IClientChannel whenever it must
        /// be aborted or closed; it is null until Set_Appserver runs.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Login input from the most recent ProgramLogin, kept so InicializaServer can log in again
        /// on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; nothing else in this class reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login, used as the message when InicializaServer throws.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Host and port, kept with g_port so a failed channel can be rebuilt against the same
        /// endpoint without the COM client supplying them again.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended to the exception's full type name. Some methods add no separator and others
        /// insert two spaces, so messages differ slightly by method.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves every field unset; a client that creates the object through its ProgID must call
        /// Set_Appserver before any other member.
        /// </summary>
        public MeldaTra() { }

        /// <summary>
        /// The contract requires a session, and a new channel starts a new one, so the stored login
        /// is sent again on it before the failed call is repeated.
        /// </summary>
        private void InicializaServer()
        {
            // Aborts the current channel and builds a fresh one against the stored endpoint.
            Set_Appserver(g_host,g_port);
            // A communication or timeout failure inside ProgramLogin returns 0, not 1, so no
            // exception is raised here and the caller goes on to retry or report its own call.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The endpoint values, the server's host (valueA) and port (valueB), are kept so
        /// InicializaServer can build a new channel after the old one fails. Each call replaces the
        /// channel, and the previous one is aborted here.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Stored before the channel is built, so a later reconnect reuses exactly these
            // values.
            g_host = valueA;
            g_port = valueB;
            // Abort is used rather than Close because Close throws on a faulted channel, and after
            // a communication failure the old channel is usually faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Only the channel is kept; the wrapper object that produced it is not stored
            // anywhere.
            com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Delta and MaxErrors are forwarded unchanged, and ErrorCount and OwnerData come back from
        /// the service through their out and ref slots.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object AS_ApplyUpdatesReturn;

            try
            {
                AS_ApplyUpdatesReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                //Si el resultado es null , devolver DBNull 
                if (AS_ApplyUpdatesReturn == null)
                {
                    // A null result becomes DBNull so the COM caller receives a Null variant
                    // rather than an empty one.
                    return System.DBNull.Value;
                }
                else
                {
                    return AS_ApplyUpdatesReturn;
                }

            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Repeats the update once on the new session. If InicializaServer or the repeated
                // call throws, that exception leaves this catch block without passing through the
                // handlers below.
                InicializaServer();
                AS_ApplyUpdatesReturn = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (AS_ApplyUpdatesReturn == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return AS_ApplyUpdatesReturn;
                }
            }
            catch (System.TimeoutException exc)
            {
                // The server may have applied the Delta before the timeout, so it is not sent again:
                // the session is renewed and the timeout is reported.
                InicializaServer();
                // The message is the exception type name with the inactivity text appended
                // directly, with no separator between them.
                throw new COMException(exc.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments into the shapes the contract needs before calling the
        /// service. For example, a DBNull Params becomes { "" }, a single value 5 becomes { 5 },
        /// and an object[] is passed through as is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object AS_GetRecordsReturn;

            // A null CommandText becomes an empty string before it is sent.
            if (CommandText == null)
                CommandText = "";

            // DBNull cannot be placed in the array the service receives, so it becomes an empty
            // string first and is then wrapped below.
            if (Params is System.DBNull)
                Params = "";

            object[] objArr;
            if (Params is object[])
            {
                objArr = (object[])Params;
            }
            else
            {
                objArr = new object[1];
                objArr[0] = Params;
            }
            try
            {
                AS_GetRecordsReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArr, ref OwnerData);
                // The caller's Params is reset to an empty string, so any values the service
                // writes back into objArr are not handed back to the COM client.
                Params = "";
                return AS_GetRecordsReturn;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry reuses the already normalized objArr and CommandText, so the
                // normalization is not repeated.
                AS_GetRecordsReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArr, ref OwnerData);
                Params = "";
                return AS_GetRecordsReturn;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also rebuilds the session and repeats the
                // request once instead of reporting the timeout.
                InicializaServer();
                AS_GetRecordsReturn = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArr, ref OwnerData);
                Params = "";
                return AS_GetRecordsReturn;
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Any Data other than DBNull must be an object[], because it is cast directly; a DBNull
        /// value is replaced by the one-element array { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] objArr;
            if (!(Data is System.DBNull))
            {
                objArr = (object[])Data;
            }
            else
            {
                objArr = new object[1];
                objArr[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objArr);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Repeated once after the session is rebuilt; a timeout, by contrast, is reported
                // without a retry.
                return com.AS_DataRequest(ProviderName, objArr);                
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern: a communication failure rebuilds the session and asks once
        /// more, while a timeout is reported as inactivity.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Forwards OwnerData by reference, so whatever the service returns in it reaches the COM
        /// caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException )
            {
                InicializaServer();
                // The retry passes OwnerData as it stands after the failed attempt.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are forwarded unchanged; only the error handling is added here.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a communication failure here is not retried; only its
        /// message is passed on, without the type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Stores the input before any other step, so InicializaServer can replay it even if this
        /// attempt fails. p_data_in must be an object[] or null.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] objArr = (object[])p_data_in;
                Object[] objArrOut;
                // The service's return code passes through unchanged. InicializaServer treats a
                // result of 1 as a failure and throws with the returned error text.
                int result= com.ProgramLogin(objArr, out objArrOut, out p_txtError);
                p_data_out = objArrOut;
                return result;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                // On a lost connection or a timeout, p_data_out becomes the boxed integer 0
                // instead of an array, so the caller must check the return value before using it.
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (System.TimeoutException exc)
            {
                p_data_out = 0;
                p_txtError = exc.Message;
                return 0;
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as { "" }. Any other input must be an object[], because it is
        /// cast before the try block.
        /// </summary>
        public int Generic(object pDataIN, out Object pDataOUT)
        {
            Object[] objArr;
            if (pDataIN is System.DBNull)
            {
                objArr = new object[1];
                objArr[0] = "";
            }
            else
            {
                objArr = (object[])pDataIN;
            }
            try
            {
                Object[] objArrOut;
                int result= com.Generic(objArr, out objArrOut);
                pDataOUT = objArrOut;
                return result;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                // No reconnection is attempted here; both communication failures and timeouts are
                // reported with the inactivity message.
                throw new COMException(exc.GetType().FullName + InactivityMessage);
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Returns the server's DateTime as the service reports it. The error messages here, and in
        /// the members below, put two spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// The program code is forwarded as is; any failure becomes a COMException and nothing is
        /// retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua,
                          string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast sits inside the try block, so a non-array argument surfaces as a
                // COMException naming InvalidCastException.
                Object[] objArr = (object[])pArrPrograma;
                Object[] objArrOut;
                com.BuscarPathProgramaArreglo(objArr, pStParams, pStTipUsua, pStCodUsua, out objArrOut);
                // The output array is assigned only after the service call succeeds; every failure
                // path throws instead.
                pDataOUT = objArrOut;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; the input must be an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] objArr = (object[])pDataIN;
                return com.GenerarRMT(objArr);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Sends the array to the service and returns nothing; failures become a COMException
        /// without a retry.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] objArr = (object[])pDataIN;
                com.AsignaEmpresa(objArr);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.TimeoutException exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the service's result code, with the output array and error text passed back
        /// through the out parameters.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                Object[] objArr = (object[])pDataIN;
                Object[] objArrOut;
                int result= com.EjecutarSQL(objArr, out objArrOut, out pStError);
                pDataOUT = objArrOut;
                return result;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                // A fault raised by the service keeps only its message and is never retried.
                throw new COMException(exc.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The input is cast again because the objArr and objArrOut declared in the try
                // block are not in scope inside the catch.
                InicializaServer();
                Object[] objArr = (object[])pDataIN;
                Object[] objArrOut;
                int result = com.EjecutarSQL(objArr, out objArrOut, out pStError);
                pDataOUT = objArrOut;
                return result;
            }
            catch (System.TimeoutException exc)
            {
                // The server may have run the statement before the timeout, so it is not run again.
                InicializaServer();
                throw new COMException(exc.GetType().FullName + "  " + InactivityMessage);
            }
            catch (System.Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// A faulted channel is aborted because Close would throw on it; any other state gets an
        /// orderly Close.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The channel is still referenced after this, because com is not cleared.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}

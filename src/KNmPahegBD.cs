/*
 * Exposes a remote application service to COM callers: the class implements the COM interface
 * declared here and the data-provider interface, and forwards their calls to a WCF channel held in
 * com. Set_Appserver must run first to build that channel, and ProgramLogin should follow, since
 * it records the login input that later reconnects replay. Each forwarding method turns object
 * arguments into the object[] shapes the service contract takes, calls the channel, and maps WCF
 * failures to COMException. Several methods, on a communication failure and in some cases a
 * timeout, rebuild the channel and log in again through InicializaServer, then retry the call
 * once. Dispose closes or aborts the channel.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPahegBD.ServiceReference;

namespace KNmPahegBD
{
    /// <summary>
    /// Every member but Set_Appserver has an operation of the same name in the service contract;
    /// array parameters are typed object here so COM callers can pass variants, and the class casts
    /// them to object[]. COM clients bind to the fixed Guid, so it must not change.
    /// </summary>
    [Guid("FF018D55-4779-4E7D-8FFC-EFFC3E8FFED5")]
    [ComVisible(true)] 
    public interface IKNmPaheg
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out,out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);       
    }

    /// <summary>
    /// AutoDual generates a class interface so both early- and late-bound COM callers can reach
    /// every public member, and the ProgId is the name a script caller uses to create the object.
    /// Like the interface's Guid, this one must stay fixed for registered clients.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("AF483765-B3A8-4CD6-A9D0-7E3E4F28C145")]
    [ProgId("KNmPahegBD.KNmPaheg")]
    public class KNmPaheg : IKNmPaheg, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; a call made before that fails with a
        /// NullReferenceException, which the catch-all branches turn into a COMException.
        /// </summary>
        IAppServerService com; 
        /// <summary>
        /// Appended after the exception type name, in place of the exception's own message, when a
        /// timeout or, in some methods, a communication failure is reported.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente"; 

        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can log in again on a fresh
        /// channel; g_data_out and g_Txterror only receive the results of that replayed login.
        /// </summary>
        object g_data_in; 
        object g_data_out; 
        string g_Txterror; 

        /// <summary>
        /// Host and port from the last Set_Appserver call, reused whenever InicializaServer
        /// rebuilds the channel.
        /// </summary>
        string g_host;
        string g_port; 

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ris;
            // Catch order matters here and in every method below: FaultException derives from
            // CommunicationException, so it must be caught first or a server-side fault would
            // trigger a reconnect instead of being reported. TimeoutException is not a
            // CommunicationException, hence its own branch.
            try
            {
                ris = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop hands to the caller
                // as a null variant rather than an empty one.
                if (ris != null)
                    return ris;
                else
                    return DBNull.Value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message); 
            }
            catch (CommunicationException)
            {
                // InicializaServer throws a COMException if the replayed login returns 1, so the
                // retry below runs only after a successful login.
                InicializaServer();
                // The retry sits outside any try, so if it fails too, its exception reaches the
                // caller as-is rather than as a COMException.
                ris = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ris != null)
                    return ris;
                else
                    return DBNull.Value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                ris = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ris != null)
                    return ris;
                else
                    return DBNull.Value;
            }
            catch (Exception ex)
            {
                // Any other error becomes a COMException whose text is the type name followed
                // directly by the message, with no separator, for example
                // "System.InvalidCastException" joined to its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }  
        } 

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        { 
            object ris; 
            object[] prev_Params = null;  
                
            // Both substitutions happen before the call, so the service never receives a null
            // command text or a DBNull parameter value.
            if (CommandText == null)  CommandText = ""; 
            if (Params is DBNull) { Params = ""; } 
                 
            // The service contract takes object[], so anything that is not already an array is
            // wrapped as a one-element array. This includes the "" that stands in for DBNull.
            if (Params is object[]) 
                prev_Params = (object[])Params; 
            else 
            { 
                prev_Params = new object[1]; 
                prev_Params[0] = Params; 
            }    
                    
            try { 
                // The service may rewrite prev_Params through ref, but after a successful call the
                // caller's Params is set to "", so nothing written there reaches the caller;
                // Params of {1, "x"} comes back as "".
                ris = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prev_Params, ref OwnerData); 
                Params = ""; 
                return ris; 
            } 
            catch (FaultException ex) 
            { 
                throw new COMException(ex.Message); 
            }     
            catch (CommunicationException) 
            { 
                InicializaServer(); 
                ris = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prev_Params, ref OwnerData); 
                Params = ""; 
                return ris; 
            } 
            catch (TimeoutException) 
            { 
                InicializaServer(); 
                ris = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prev_Params, ref OwnerData); 
                Params = ""; 
                return ris; 
            } 
            catch (Exception ex) 
            { 
                throw new COMException(ex.GetType().FullName + ex.Message); 
            }              
        } 

        public object AS_DataRequest(string ProviderName, object Data)
        {  
            object[] data;
            // Any non-DBNull Data is cast before the try, so a value that is not an object[]
            // throws InvalidCastException straight to the caller instead of a COMException.
            if (!(Data is DBNull))
                data = (object[])Data;
            else
            {
                // DBNull is sent as a one-element array holding "", the same shape AS_GetRecords
                // builds.
                data = new object[1];
                data[0] = "";
            }        

            try
            {
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message); 
            }
            catch (CommunicationException)
            {
                // Only a communication failure reconnects and retries in this method and the three
                // after it; a timeout is reported with the type name and the fixed text in
                // Message, without a retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, data);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            } 
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }          
        }   

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }          
        }  

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {             
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }            
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {             
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }            
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {                
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); 
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // This method never reconnects: a communication failure becomes a COMException
                // carrying only the exception's own message.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch(Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Can be called again at any time to point the object at another host and port.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port; 
            // Each call releases the previous channel and builds a new one from the two values.
            // The values are kept so that InicializaServer can rebuild the channel with the same
            // settings.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The contract requires a session, so the new channel starts a new server session; the
            // earlier login does not carry over, which is why InicializaServer logs in again right
            // after calling here.
            com = new KactusDiscovery.ServiceWrapper<IAppServerService>(host, port).Channel;
        }

        /// <summary>
        /// If ProgramLogin was never called, g_data_in is null and the replayed login sends a null
        /// input array. A result of 1 stops the reconnect with a COMException, so the caller's
        /// retry does not run.
        /// </summary>
        private void InicializaServer()
        {                
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);               
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so even a login that fails or throws
                // replaces the input that later reconnects replay.
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in; 
                object[] pDataOUT;
                // The return code is passed through unchanged; only InicializaServer gives it
                // meaning, treating 1 as a failed login.
                int ret = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT; 
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure or timeout during login does not throw. It returns 1
                // with the exception message in p_txtError and 0 in p_data_out.
                p_data_out = 0;
                // Because these branches return instead of throwing, InicializaServer sees a
                // failed reconnect login as the return value 1 and raises its own COMException
                // with this message.
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, the catch-all here keeps only the message, without the
                // exception type name.
                throw new COMException(ex.Message);
            }  
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data; 
            // DBNull becomes a one-element array holding ""; anything else is cast before the try,
            // so a non-array input throws InvalidCastException unwrapped.
            if(pDataIN is DBNull)
            {
                data = new object[1];
                data[0] = "";
            }
            else
                data = (object[])pDataIN;

            try
            {
                object[] pDataOUTAux;
                int ret = com.Generic(data, out pDataOUTAux);                
                pDataOUT = pDataOUTAux;
                return ret;       
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects; both a communication failure and a timeout report the
                // type name and the fixed text in Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }  
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From here to the end, the type name and the text are separated by two spaces,
                // unlike the methods above.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Like BuscarFechaServidor and the methods below it except EjecutarSQL, this makes
                // no reconnect attempt.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma surfaces as a
                // COMException naming InvalidCastException rather than escaping unwrapped.
                object[] data = (object[])pArrPrograma;
                object[] pDataOUTAux;
                com.BuscarPathProgramaArreglo(data, pStParams, pStTipUsua, pStCodUsua, out pDataOUTAux);
                pDataOUT = pDataOUTAux;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The service result is returned unchanged; a non-array input is reported as a
                // COMException like any other error.
                object[] data = (object[])pDataIN;
                return com.GenerarRMT(data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;
                com.AsignaEmpresa(data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {				
                // On a communication failure or timeout the branches below reconnect and retry
                // once, repeating the cast because data is scoped to this try block.
                object[] data = (object[])pDataIN;
                object[] pDataOUTAux;
				int ret = com.EjecutarSQL(data, out pDataOUTAux, out pStError);
                pDataOUT = pDataOUTAux;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] data = (object[])pDataIN;
                object[] pDataOUTAux;
                // The retry sits outside any try, so a second failure propagates as-is rather than
                // as a COMException.
                int ret = com.EjecutarSQL(data, out pDataOUTAux, out pStError);
                pDataOUT = pDataOUTAux;
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data = (object[])pDataIN;
                object[] pDataOUTAux;
                int ret = com.EjecutarSQL(data, out pDataOUTAux, out pStError);
                pDataOUT = pDataOUTAux;
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }  
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; any other
        /// state gets a graceful Close. com keeps its reference afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close(); 

            }
        }

        #endregion
    }
}

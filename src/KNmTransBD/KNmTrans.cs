/*
 * Exposes a COM-visible object that forwards app-server calls (the AS_ methods) and login, query
 * and utility calls to a remote WCF service through the single IKNmTransWCF channel held in com.
 * Set_Appserver must run first to build that channel from a host and port, and ProgramLogin stores
 * its input so it can be replayed later. On a communication error, most AS_ methods and
 * EjecutarSQL call InicializaServer, which rebuilds the channel from the saved host and port,
 * repeats the saved login, and then issues the call once more; AS_ApplyUpdates, AS_GetRecords and
 * EjecutarSQL do the same on timeouts. Every other failure is rethrown as a COMException, so COM
 * clients receive an error result with a message.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmTransBD.ServiceReference;

namespace KNmTransBD
{
    /// <summary>
    /// AutoDual exposes the class's public methods to COM as a dual interface, and the ProgId lets
    /// COM clients create it by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual),
     ComVisible(true),
     ProgId("KNmTransBD.KNmTrans"),
     Guid("C661A159-E85F-4E5C-9BEA-E54EB3038E77")]
    public class KNmTrans : IKNmTrans, Midas.IAppServer, IDisposable
    {
        #region Variables
        //Variables de la conexión
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs, so a call made before then raises a
        /// NullReferenceException, which most methods' general catch turns into a COMException
        /// naming that type.
        /// </summary>
        private IKNmTransWCF com = null;
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer; g_data_out and
        /// g_Txterror receive the results of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Saved by Set_Appserver so that InicializaServer can rebuild the channel to the same host
        /// and port.
        /// </summary>
        private string g_host;
        private string g_port;
        #endregion

        #region Public Method
        /// <summary>
        /// Creates the object without a channel; Set_Appserver must be called before any forwarded
        /// method.
        /// </summary>
        public KNmTrans()
        {

        }

        /// <summary>
        /// Requires that Set_Appserver and ProgramLogin have already run, since it reuses g_host,
        /// g_port and g_data_in; it is called only from catch blocks, just before a single retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // ProgramLogin reports network failures by returning 1 rather than throwing, so this
            // check also covers a reconnect that cannot reach the server, and the caller then gets
            // its error text.
            int result = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (result == 1)
            {
                throw new COMException(g_Txterror);
            }
        }


        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // Every reconnect passes through here, so com is replaced by a fresh channel, and
            // InicializaServer follows it with a login on that new channel.
            com = new ServiceWrapper<IKNmTransWCF>(host, port).Channel;
        }
        #endregion

        #region AppServerMethods
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result becomes DBNull.Value so the COM caller receives a Null value
                // instead of a null reference; the retry paths apply the same conversion.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException x)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one; otherwise faults reported by the service would trigger a
                // reconnect and retry.
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                // There is only one retry: the repeated call sits outside the try, so a second
                // failure reaches the caller as the original exception, not as a COMException. If
                // the login returns 1, InicializaServer's COMException is thrown and no retry
                // happens.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (TimeoutException)
            {
                // A timeout takes the same reconnect-and-retry path as a communication error.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (Exception ex)
            {
                // Prefixing the full type name lets the COM caller tell which kind of local
                // failure occurred, for example an InvalidCastException.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service receives an empty string in place of a null CommandText.
            if (CommandText == null) CommandText = "";

            // DBNull is replaced first so that the wrapping step below sends an empty string
            // instead of DBNull.
            if (Params is DBNull) Params = "";

            object[] Params_Temp;

            // pour copier pram
            if (Params is object[] && !(Params is DBNull))
            {
                Params_Temp = (object[])Params;
            }
            else
            {
                // A value that is not an array is wrapped: Params = DBNull becomes "" above and is
                // sent as [""], Params = 5 is sent as [5], and an object[] is passed through
                // unchanged.
                Params_Temp = new object[1];
                Params_Temp[0] = Params;
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Temp, ref OwnerData);
                // On success the caller's Params always comes back as an empty string; whatever
                // the service writes into Params_Temp is not copied back.
                Params = "";
                return result;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                // The same single reconnect-and-retry as AS_ApplyUpdates, reusing the Params_Temp
                // array already built.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Temp, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Temp, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data_temp;

            // Any value other than DBNull is cast to object[] before the try, so scalar Data
            // escapes as an InvalidCastException rather than a COMException, and null Data is sent
            // as a null array.
            if (!(Data is DBNull))
            {
                Data_temp = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                Data_temp = new object[1];
                Data_temp[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Data_temp);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data_temp);
            }
            catch (TimeoutException e)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here does not reconnect; the
                // caller gets the type name followed by Message, the text saying the inactivity
                // time was exceeded and asking the user to log in again.
                throw new COMException(e.GetType().FullName + Message);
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
                // Errors are mapped as in AS_DataRequest: one reconnect and retry on communication
                // errors, and the inactivity message on timeouts.
                return com.AS_GetProviderNames();
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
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
                // OwnerData is passed by ref, so the value the service sends back replaces the
                // caller's value, on the retry path too.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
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
                // Errors are mapped as in AS_GetParams; Row is forwarded as given, with no DBNull
                // substitution.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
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
                // This is the only AS_ method that never reconnects: a communication error becomes
                // a COMException carrying that error's own message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException x)
            {
                throw new COMException(x.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        #endregion

        #region Methods
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast and the call, so even a login that fails is
                // the one InicializaServer replays later.
                g_data_in = p_data_in;
                // A value that is not an array throws InvalidCastException inside the try, and the
                // general catch turns it into a COMException carrying only the message.
                object[] vObj = (object[])p_data_in;
                object[] p_data_out2;
                int executeResult = com.ProgramLogin(vObj, out p_data_out2, out p_txtError);
                p_data_out = p_data_out2;
                // Callers treat 1 as failure; the error text is in p_txtError.
                return executeResult; // 1 Error - 0 ok
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException ex)
            {
                // Network failures are reported like a rejected login: the method returns 1, puts
                // the error text in p_txtError and puts a boxed 0 in p_data_out instead of an
                // array. InicializaServer relies on this to raise its COMException.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vObj;
            // DBNull is sent as [""]; any other input is cast before the try, so a value that is
            // not an array escapes as an InvalidCastException.
            if (pDataIN is DBNull)
            {
                vObj = new object[1];
                vObj[0] = "";
            }
            else
            {
                vObj = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUT2;
                int executeResult = com.Generic(vObj, out pDataOUT2);
                pDataOUT = pDataOUT2;
                return executeResult;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                // There is no reconnect here: communication errors and timeouts both produce the
                // type name followed by the inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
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
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                // In this method and those after it, two spaces separate the exception type name
                // from the message in the COMException text.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so input that is not an array becomes a COMException
                // that names InvalidCastException.
                object[] vObj = (object[])pArrPrograma;
                object[] pDataOUT2;
                com.BuscarPathProgramaArreglo(vObj, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                pDataOUT = pDataOUT2;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                object[] vObj = (object[])pDataIN;
                // The service's integer result is returned unchanged, and no error leads to a
                // reconnect.
                return com.GenerarRMT(vObj);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                // Input that is not an array fails the cast and surfaces as a COMException that
                // names InvalidCastException.
                object[] vObj = (object[])pDataIN;
                com.AsignaEmpresa(vObj);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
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
                object[] vObj = (object[])pDataIN;
                object[] pDataOUT2;
                int executeResult = com.EjecutarSQL(vObj, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return executeResult;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // pDataIN is cast again in each catch because vObj is scoped to the try block; as
                // in AS_ApplyUpdates, a retry that fails again is not converted to a COMException.
                object[] vObj = (object[])pDataIN;
                object[] pDataOUT2;
                int executeResult = com.EjecutarSQL(vObj, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return executeResult;
            }
            catch (TimeoutException)
            {
                // Timeouts also lead to a reconnect and one retry here, unlike the other methods
                // in this region.
                InicializaServer();
                object[] vObj = (object[])pDataIN;
                object[] pDataOUT2;
                int executeResult = com.EjecutarSQL(vObj, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return executeResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        #region EventManager
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        #region Destructor
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted WCF channel must be aborted because Close throws on it; in any other
                // state, Close shuts the channel down normally.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        #endregion

    }

    /// <summary>
    /// The COM interface declares Set_Appserver and the login and utility calls; the AS_ methods
    /// are not part of it.
    /// </summary>
    [ComVisible(true)]
    [Guid("CFBDB2E5-3CBE-44C3-A341-C88AFEE15065")]
    public interface IKNmTrans
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}

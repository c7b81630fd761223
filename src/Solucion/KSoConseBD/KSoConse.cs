/*
 * Exposes a COM-visible object whose methods each forward to a WCF session channel and turn WCF
 * failures into COMException for the COM caller. Set_Appserver must run first because it builds
 * the channel from its two strings, and ProgramLogin must run before any reconnect because it
 * records the login input. InicializaServer replays both saved steps to rebuild a dropped session.
 * Some calls rebuild the session and retry once after a CommunicationException or
 * TimeoutException, while others only report the error. Dispose ends the channel, aborting it when
 * faulted.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using ValreviaDiscovery;
using KSoConseBD.ServiceReference;

namespace KSoConseBD
{
    /// <summary>
    /// COM clients bind to this GUID, and the declared member order defines the interface layout
    /// they call through, so renaming, reordering or removing members changes the contract.
    /// </summary>
    [Guid("98F87835-34F0-4EA5-9974-1EA828615B64")]
    [ComVisible(true)]
    public interface IKSoConse
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// The class GUID and ProgId are how COM clients create this object, and AutoDual also exposes
    /// the class's public members directly.
    /// </summary>
    [Guid("A2BE793C-559A-4613-8A20-372D0C9C580F"),ComVisible(true)]
    [ProgId("KSoConseBD.KSoConse"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KSoConse : IKSoConse,Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so every forwarder fails with a COMException before then,
        /// and InicializaServer replaces it with a fresh channel.
        /// </summary>
        private IKSoConseWCF com;
       

        /// <summary>
        /// Appended to the exception type name when a call times out or loses its connection; some
        /// methods put two spaces between them and some none.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        

        /// <summary>
        /// A null service result becomes DBNull.Value for the COM caller. A CommunicationException
        /// rebuilds the session and retries once, and an exception from that retry is not wrapped.
        /// A TimeoutException rebuilds the session but still throws, so the caller must repeat the
        /// call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException){ InicializaServer(); return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value; }
            catch (TimeoutException ex) { InicializaServer();
                throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises COM-style arguments before the call. A CommandText of null becomes "", and
        /// Params of DBNull becomes {""}. Any other non-array value is wrapped, so 5 becomes {5},
        /// while an array passes through as is. Both communication and timeout failures rebuild the
        /// session and retry once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] DataIN;
            if (Params is object[])
                DataIN = (object[])Params;
            else { DataIN = new object[1]; DataIN[0] = Params; }
            try
            {
                object loRegistros = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref DataIN, ref OwnerData);
                // Params is cleared for the caller after every successful call, and whatever the
                // service wrote back into DataIN is not returned.
                Params = "";
                return loRegistros;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry uses the same normalised DataIN, so the second call sends the same
                // arguments as the first.
                InicializaServer();
                object loRegistros = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref DataIN, ref OwnerData);
                Params = "";
                return loRegistros;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object loRegistros = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref DataIN, ref OwnerData);
                Params = "";
                return loRegistros;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Data must be DBNull or an object array. DBNull is sent as {""}, and the cast is outside
        /// the try, so a wrong type reaches the caller as an InvalidCastException rather than a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] dataIN;
            if (!(Data is DBNull))
                dataIN = (object[])Data;
            else
            {
                dataIN = new object[1];
                dataIN[0] = "";
            }


            // Only a lost connection rebuilds the session and retries; a timeout is reported
            // without reconnecting.
            try
            {

                return com.AS_DataRequest(ProviderName, dataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException){ InicializaServer(); return com.AS_DataRequest(ProviderName, dataIN); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest: a reconnect and one retry on a
        /// CommunicationException, and a COMException for everything else.
        /// </summary>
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
            catch (CommunicationException){ InicializaServer(); return com.AS_GetProviderNames(); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so the service's changes reach the COM caller,
        /// including on the retry after a reconnect.
        /// </summary>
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
            catch (CommunicationException){ InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded untouched, with no DBNull or array normalisation.
        /// </summary>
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
            catch (CommunicationException) { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a lost connection is reported with its own message, so the caller must
        /// restore the session through Set_Appserver and ProgramLogin.
        /// </summary>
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
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        
        #region "Metodos Login"

        /// <summary>
        /// Rebuilds the session from saved state: it creates a new channel from the last
        /// Set_Appserver arguments, then repeats the last ProgramLogin input. A nonzero login
        /// result throws a COMException carrying the service's error text, which aborts the
        /// caller's retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA,g_valueB);
           
            if ( ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0) {
                throw new COMException(g_Txterror);
            }
        }


        /// <summary>
        /// The last ProgramLogin input, replayed by InicializaServer; the output and error fields
        /// only receive that replay's results.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// The endpoint arguments from the last Set_Appserver call, reused when the channel is
        /// rebuilt.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        #endregion

        #region "Métodos Interfaz"

        /// <summary>
        /// Each call stores its arguments and swaps in a new channel; the earlier channel is simply
        /// replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            com  = new ServiceWrapper<IKSoConseWCF>(valueA,  valueB).Channel;
        }

        #endregion

        #region "Metodos"

        /// <summary>
        /// Returns the service's status code, which InicializaServer treats as success only when it
        /// is 0. A timeout is the only failure reported in-band: it returns -1, sets p_data_out to
        /// 0 and puts the message in p_txtError instead of throwing.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] dataIN;
            int liComprobante;

            try
            {
                // Saved before the cast, so a reconnect replays exactly the object the client
                // passed.
                g_data_in = p_data_in;
                dataIN = (object[])p_data_in;
                object[] pDataOUT;

                liComprobante = com.ProgramLogin(dataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return liComprobante;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return -1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}, and other input must be an object array. Communication and
        /// timeout failures are reported with the inactivity text and do not reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIN;
            if (pDataIN is DBNull)
            {
                DataIN = new object[1];
                DataIN[0] = "";
            }
            else
                DataIN = (object[])pDataIN;

            try
            {
                object[] pDataOUTin;
                int liComprobante = com.Generic(DataIN, out pDataOUTin);
                pDataOUT = pDataOUTin;
                return liComprobante;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + Message); }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
       

        /// <summary>
        /// Returns the service's clock value; failures become COMExceptions whose text has two
        /// spaces after the exception type name.
        /// </summary>
        public DateTime BuscarFechaServidor() {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Sends the program code and returns nothing; it has no reconnect path.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try  
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// The cast to object[] is inside the try, so a wrong argument type reaches COM as a
        /// COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                object[] pDataOUTin;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTin);
                pDataOUT = pDataOUTin;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }    

        /// <summary>
        /// Returns the service's integer result; pDataIN must be an object array, and DBNull is not
        /// converted here.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {

            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }


        /// <summary>
        /// Has no result to return, so the only feedback the caller gets is a COMException on
        /// failure.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + Message); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// A CommunicationException rebuilds the session and reruns the statement once, and errors
        /// from that rerun propagate unwrapped. A TimeoutException rebuilds the session but still
        /// throws, so the statement is not rerun automatically.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUTin;
                int liComprobante = com.EjecutarSQL((object[])pDataIN, out pDataOUTin, out pStError);
                pDataOUT = pDataOUTin;
                return liComprobante;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pDataOUTin;
                int liComprobante = com.EjecutarSQL((object[])pDataIN, out pDataOUTin, out pStError);
                pDataOUT = pDataOUTin;
                return liComprobante;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        #endregion

        #region "Métodos de evento"

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// A faulted WCF channel is aborted because Close on a faulted channel throws; otherwise
        /// Close ends the session in an orderly way. The channel's state is checked through
        /// IClientChannel.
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
    }
}

/*
 * Exposes a remote service to COM clients. Each public method forwards its arguments to the
 * service channel held in com and turns service exceptions into COMException. Set_Appserver must
 * run first to build that channel, and ProgramLogin stores its input so that InicializaServer can
 * later rebuild the channel and log in again. On a communication failure or timeout, some methods
 * reconnect through InicializaServer and retry once, others throw a COMException carrying the
 * idle-timeout notice in Message, and AS_Execute does neither. Inputs in COM form, such as DBNull,
 * are converted to the arrays and strings the service contract expects before each call.
 */
using System;
using System.Net.NetworkInformation;
using KactusDiscovery;

namespace KNmPrccoBD
{
    using System.Runtime.InteropServices;

    using Midas;

    using Object = System.Object;
    using String = System.String;

    using KNmPrccoBD.ServiceReference;

    using System.ServiceModel;

    /// <summary>
    /// Dual COM class registered under its own ProgId and GUID; AutoDual lets COM callers bind both
    /// late and through a generated interface. Besides the IKNmPrcco members it implements the AS_
    /// methods, and all of them forward to the same channel.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPrccoBD.KNmPrcco")]
    [Guid("D405F7F9-44EE-4D9F-94F2-ED1D5CEC98C4")]
    public class KNmPrcco : IKNmPrcco, IAppServer, IDisposable
    {
        #region Fields

        /// <summary>
        /// Service channel that every call forwards to. It is null until Set_Appserver runs and is
        /// replaced each time that method runs, including inside InicializaServer.
        /// </summary>
        private IKNmPrccoWCF com;

        /// <summary>
        /// Input of the last ProgramLogin call, kept so that InicializaServer can repeat the same
        /// login after rebuilding the channel.
        /// </summary>
        private object g_data_in;

        /// <summary>
        /// Output slot for the login that InicializaServer repeats.
        /// </summary>
        private object g_data_out;

        /// <summary>
        /// Error text from that repeated login; it becomes the COMException message when the login
        /// returns 1.
        /// </summary>
        private String g_Txterror;

        /// <summary>
        /// Server and port given to Set_Appserver, reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        private String g_servidor;

        private String g_puerto;

        #endregion

        #region Public Methods

        /// <summary>
        /// Forwards an update batch. A FaultException from the service keeps only its message. A
        /// communication failure or timeout triggers one reconnect and login through
        /// InicializaServer and a single retry; exceptions from that retry propagate unwrapped,
        /// because they are thrown inside a catch block. Any other exception becomes a COMException
        /// prefixed with the exception type name.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            try
            {
                var _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned to COM as DBNull.Value instead of a null reference.
                return _result == null ? DBNull.Value : _result;
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return _result == null ? DBNull.Value : _result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return _result == null ? DBNull.Value : _result;
            }            
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + _ex.Message);
            }
        }

        /// <summary>
        /// Spanish notice that the idle time was exceeded and the user must log in again. It is
        /// appended after the exception type name when a method gives up on a timeout or
        /// communication failure.
        /// </summary>
        private String Message="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Fetches records, using the same reconnect-and-retry-once handling as AS_ApplyUpdates.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // The contract takes an object[], so DBNull is first replaced by an empty string,
            // which the next step then wraps.
            if (Params is DBNull)
                Params = "";

            // Arrays pass through unchanged; any other value is wrapped in a one-element array. So
            // DBNull ends up as { "" }, and a single string "x" becomes { "x" }.
            var _Params = (Params is Object[] && !(Params is DBNull)) ? (Object[])Params : new object[1] { Params };

            try
            {
                var _result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                // On success the caller's Params is reset to an empty string, so whatever the
                // service writes back into _Params is not returned.
                Params = "";
                return _result;
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException)
            {
                   InicializaServer();
                   var _result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                   Params = "";
                   return _result;
            }
            catch (TimeoutException )
            {
                   InicializaServer();
                   var _result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                   Params = "";
                   return _result;
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + _ex.Message);
            }
        }

        /// <summary>
        /// Sends a data request. On a communication failure it reconnects and retries once, but a
        /// timeout is reported with the Message notice and no retry.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            // DBNull becomes { "" }. Any other value must already be an object[]; because this
            // cast sits before the try, a mismatch surfaces as InvalidCastException, not as
            // COMException.
            var _Data = !(Data is DBNull) ? (Object[])Data : new object[1]{""};

            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException)
            {
                   InicializaServer();
                   return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + _ex.Message);
            }
        }

        /// <summary>
        /// Uses the same error handling as AS_DataRequest: one reconnect and retry on a
        /// communication failure, and the Message notice on a timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException)
            {
                   InicializaServer();
                   return com.AS_GetProviderNames();
            }
            catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + _ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so values the service writes back reach the COM
        /// caller, including on the retried call.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException)
            {
                   InicializaServer();
                   return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + _ex.Message);
            }
        }
        /// <summary>
        /// Row is passed through unconverted, with no DBNull handling as in AS_DataRequest.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException)
            {
                   InicializaServer();
                   return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + _ex.Message);
            }
        }
        /// <summary>
        /// Executes a command with no reconnect or retry. A communication failure is rethrown as a
        /// COMException with only its message, and a timeout with the Message notice.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + _ex.Message);
            }
        }
        /// <summary>
        /// Logs in on the current channel. The input is stored before the call so that
        /// InicializaServer can replay it. The cast to object[] is inside the try, so a non-array
        /// input ends as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                var _login = com.ProgramLogin((object[])p_data_in, out object[] _result, out p_txtError);
                p_data_out = _result;
                return _login;
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException _ex)
            {
                // Communication failures and timeouts are not thrown here. The method returns 0,
                // sets p_data_out to the integer 0 rather than an array, and puts the exception
                // message in p_txtError.
                p_data_out = 0;
                p_txtError = _ex.Message;
                return 0;
            }
            catch (TimeoutException _ex)
            {
                p_data_out = 0;
                p_txtError = _ex.Message;
                return 0;
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
        }
        /// <summary>
        /// Calls the generic service operation without any retry; both communication failures and
        /// timeouts end in a COMException carrying the Message notice.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            // DBNull becomes { "" }. Otherwise the input must be an object[], and it is cast
            // outside the try, so a mismatch is not wrapped in a COMException.
            var _Data = new object[1]; if (pDataIN is DBNull) { _Data[0] = ""; } else { _Data = (object[])pDataIN; }
            try
            {
                var _result = com.Generic(_Data, out object[] _DataOUT);
                pDataOUT = _DataOUT;
                return _result;
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + Message);
            }                       
                catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + _ex.Message);
            }
        }
        /// <summary>
        /// Reads the server date. From this method on, COMException messages separate the type name
        /// from the text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
            }
                catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + _ex.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
            }
                catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + _ex.Message);
            }
        }

        /// <summary>
        /// The array cast is inside the try, so a non-array pArrPrograma becomes a COMException
        /// naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] _DataOUT);
                pDataOUT = _DataOUT;
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
            }
                catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + _ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
            }                
                catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + _ex.Message);
            }
            
        }
        /// <summary>
        /// Sends the array without retry; as in GenerarRMT, communication failures and timeouts
        /// produce the Message notice.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
            }                
                catch (TimeoutException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + Message);
                
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + _ex.Message);
            }
        }
        /// <summary>
        /// Runs SQL through the service with the same reconnect-and-retry-once handling as
        /// AS_ApplyUpdates. The retry casts pDataIN again, so it must be an object[] for both
        /// attempts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var _result = com.EjecutarSQL((object[])pDataIN, out object[] data_out, out pStError);
                pDataOUT = data_out;
                return _result;
            }
            catch (FaultException _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var _result = com.EjecutarSQL((object[])pDataIN, out object[] data_out, out pStError);
                pDataOUT = data_out;
                return _result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var _result = com.EjecutarSQL((object[])pDataIN, out object[] data_out, out pStError);
                pDataOUT = data_out;
                return _result;
            }
            catch (Exception _ex)
            {
                throw new System.Runtime.InteropServices.COMException(_ex.GetType().FullName + "  " + _ex.Message);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reconnects and replays the last login. Set_Appserver and ProgramLogin must both have run
        /// earlier, because this reuses their stored server, port and login input.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // A login result of 1 is treated as failure, and the stored error text is thrown as a
            // COMException.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Records the server and port for later reconnects and replaces com with a new channel
        /// built from them.
        /// </summary>
        public void Set_Appserver(String pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            com = new ServiceWrapper<IKNmPrccoWCF>(pStServidor, pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel. It calls Abort when the channel is faulted, because Close on a
        /// faulted WCF channel throws, and a graceful Close otherwise. Nothing happens if
        /// Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
        #endregion
    }
}

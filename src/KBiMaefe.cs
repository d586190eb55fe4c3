/*
 * Exposes a COM class that forwards each IAppServer and IKBiMaefe call over a WCF session channel
 * to the same-named service operation. It converts variant-style object arguments into object
 * arrays and turns most failures into COMException. Set_Appserver must run first to build the
 * channel and remember the endpoint, and ProgramLogin then logs in and remembers its input.
 * InicializaServer uses those stored values to abort a broken channel, rebuild it and log in
 * again. Some members retry once after reconnecting, the two update members reconnect and then
 * raise, and the rest just raise; Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KBiMaefeBD.ServiceReference;
using KactusDiscovery;
using Midas;

namespace KBiMaefeBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1C1B5A61-3507-4A6A-B6E3-DF0101E26ED7")]
    [ProgId("KBiMaefeBD.KBiMaefe")]

    public partial class KBiMaefe : IKBiMaefe, IAppServer, IDisposable
    {
        /// <summary>
        /// Session proxy created by Set_Appserver and null until then, so a call made earlier fails
        /// inside the try and the general catch raises it as a COMException.
        /// </summary>
        IDataBridgeService channel;
        /// <summary>
        /// Replaces the exception's own message when a timeout, or in some members a communication
        /// error, is reported to the COM caller.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in keeps the last login input so InicializaServer can repeat that login;
        /// g_data_out and g_Txterror receive the output and error text of the repeated login.
        /// </summary>
        object g_data_in, g_data_out;
        String g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        string g_baseAddress, g_servicePath;
        public KBiMaefe()
        {
        }

        /// <summary>
        /// Rebuilds the session and replays the login with the stored input. It is only called from
        /// catch blocks, after the channel has been used, so channel is not null here.
        /// </summary>
        private void InicializaServer()
        {
            // A faulted WCF channel cannot be reused, so it is aborted and a new one is created
            // before logging in again.
            ((IClientChannel)this.channel).Abort();
            this.Set_Appserver(g_baseAddress, g_servicePath);
            // ProgramLogin returns 0 instead of throwing when the login itself hits a
            // communication error or timeout, so only a result of 1 stops the caller here;
            // otherwise the caller goes on with the new channel in place.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Must be called before any other member: it stores both values for later reconnects and
        /// replaces the channel reference with a fresh proxy.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_baseAddress = valueA;
            g_servicePath = valueB;
            channel = new ServiceWrapper<IDataBridgeService>(valueA, valueB).Channel;
        }

        void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            // If Set_Appserver was never called, channel is null and there is nothing to release.
            if (this.channel != null)
            {
                // Close throws on a faulted channel, so a faulted channel is aborted instead;
                // otherwise Close ends the session in an orderly way.
                if (((IClientChannel)this.channel).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.channel).Abort();
                }
                else
                {
                    ((IClientChannel)this.channel).Close();
                }
            }
        }

        #endregion
    }
    #region IAppServer Members

    public partial class KBiMaefe
    {
            #region AS_ApplyUpdates
        /// <summary>
        /// After a CommunicationException or TimeoutException it reconnects and logs in again, but
        /// the update is not sent a second time, as the server may have applied it before the
        /// connection dropped: the error is raised as a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = this.channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result goes back to COM as DBNull.Value, which marshals as a null variant
                // rather than an empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its catch must come first
                // in every member; otherwise a server-reported error would trigger a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // If the repeated login fails, InicializaServer throws its own COMException and
                // the error text on the next line is never raised.
                this.InicializaServer();
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                // Other errors carry the exception type name followed directly by its message,
                // with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
             
        } 
            #endregion

            #region AS_GetRecords
        /// <summary>
        /// Reshapes the variant arguments to fit the contract, then fetches records; after a
        /// communication error or timeout it reconnects and sends the same request one more time.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
             if(CommandText == null)
            {
                CommandText = "";
            }
            // DBNull stands for no parameters: it becomes an empty string and is then wrapped like
            // any other single value below.
            if(Params is DBNull)
            {
                Params = "";
            }
            object[] pParams = null;
            // The contract takes an object array, so an array is passed as it is and any other
            // value becomes a one-element array; for example, Params = 5 is sent as { 5 } and
            // DBNull is sent as { "" }.
            if(Params is object[])
            {
                pParams = (object[])Params;
            }
            else
            {
                pParams = new object[1];
                pParams[0] = Params;
            }

            try
            {
                object result = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                // On each successful path the caller's Params comes back as an empty string, not
                // as the array the service returned through pParams.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // The retry runs outside the try, so an error from it reaches the COM caller as
                // the raw exception rather than as a COMException.
                object result = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object result = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch(Exception ex)
            {
                 throw new COMException(ex.GetType().FullName + ex.Message);
            }
        } 
            #endregion

            #region AS_DataRequest
        /// <summary>
        /// Retries once after a communication error, but not after a timeout, which is raised with
        /// the inactivity message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pData = null;

            // DBNull is sent as a one-element array holding an empty string.
            if (Data is DBNull)
            {
                pData = new object[1];
                pData[0] = "";

            }
            else
            {
                // Any other value must already be an object array; this cast runs before the try,
                // so an InvalidCastException is not turned into a COMException.
                pData = (object[])Data;
            }
            

            try
            {
                return this.channel.AS_DataRequest(ProviderName, pData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // As in AS_GetRecords, errors from this retry are not wrapped.
                return this.channel.AS_DataRequest(ProviderName, pData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        } 
            #endregion

            #region AS_GetProviderNames
        /// <summary>
        /// A communication error leads to a reconnect and one unwrapped retry, while a timeout is
        /// raised at once.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.channel.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.channel.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        } 
            #endregion

            #region AS_GetParams
        /// <summary>
        /// Same handling as AS_GetProviderNames: one retry after a reconnect on communication
        /// errors, none on timeouts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        } 
            #endregion

            #region AS_RowRequest
        
            /// <summary>
            /// Row is passed to the service unchanged, unlike the array conversions done in
            /// AS_GetRecords and AS_DataRequest.
            /// </summary>
            public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        } 
            #endregion

            #region AS_Execute
        
            /// <summary>
            /// The only IAppServer member that neither reconnects nor retries: every failure,
            /// communication errors included, is raised as a COMException.
            /// </summary>
            public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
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
                throw new COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        } 
            #endregion

        #endregion

    }

    #region IKBiMaefe Members

    public partial class KBiMaefe
    {

        /// <summary>
        /// Logs in over the current channel and records the input first, so InicializaServer can
        /// repeat the same login after a reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so a value that is not an object array
                // still replaces the saved login data even though the call then fails.
                g_data_in = p_data_in;
                object[] pobjData = (object[])p_data_in;
                object[] pobjDataOut;
                int nResp = this.channel.ProgramLogin(pobjData, out pobjDataOut, out p_txtError);
                p_data_out = pobjDataOut;
                return nResp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication errors and timeouts are not raised: the method returns 0, sets the
                // output to the boxed integer 0 and puts the exception text in p_txtError, so the
                // caller sees them only through p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch(Exception ex)
            {
                // Unlike most members, other errors here carry only the message, without the type
                // name.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Forwards a request array and returns the service's result and output array. It never
        /// reconnects, so after a communication error or timeout the channel is left as it is and
        /// the inactivity message is raised.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pobjData;
            // DBNull becomes a one-element array holding an empty string; any other value is cast
            // before the try, so a value that is not an array fails with an unwrapped
            // InvalidCastException.
            if (pDataIN is DBNull)
            {
                pobjData = new object[1];
                pobjData[0] = "";
            }
            else
            {
                pobjData = (object[])pDataIN;
            }
            try
            {
                object[] pobjDataout;
                int nResp = this.channel.Generic(pobjData, out pobjDataout);
                pDataOUT = pobjDataout;
                return nResp;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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

        /// <summary>
        /// Returns the server's date and time without reconnecting on failure; from here on,
        /// messages separate the type name from the text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.channel.BuscarFechaServidor();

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

        /// <summary>
        /// Sends a code to the service and returns nothing; its error handling matches
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.channel.ActualizarSalidas(pStCodProg);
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

        /// <summary>
        /// Casts the program array inside the try, so a value of the wrong type is raised as a
        /// COMException, and hands the service's output array back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pData = (object[])pArrPrograma;
                object[] pDataOut;
                 this.channel.BuscarPathProgramaArreglo(pData,pStParams ,pStTipUsua ,pStCodUsua ,out pDataOut);
                pDataOUT = pDataOut;
                return;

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
                throw new COMException(ex.GetType().FullName + "  " +Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " +ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result for the request array and does not reconnect on
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                return this.channel.GenerarRMT(pData);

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

        /// <summary>
        /// Sends the request array and returns nothing; a failure is raised and never retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;
                this.channel.AsignaEmpresa(pData);

                return ;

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
        /// <summary>
        /// Reconnects and logs in again after a communication error or timeout, but does not run the
        /// statement a second time, as it may have reached the server before the connection dropped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pData;
            object[] pDataOutArr;
            int nResp;
            try
            {
                // The cast sits inside the try, so input that is not an array is reported as a
                // COMException carrying the type name and message.
                pData = (object[])pDataIN;
                nResp = this.channel.EjecutarSQL(pData, out pDataOutArr, out pStError);
                pDataOUT = pDataOutArr;
                return nResp;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // If the repeated login fails, its COMException replaces the one raised on the
                // next line.
                this.InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " +ex.Message);
            }
        }

        /// <summary>
        /// Sends a request array and returns the service's integer result, output array and error
        /// text. Unlike EjecutarSQL, it leaves the channel as it is after a communication error or
        /// timeout.
        /// </summary>
        public int EnviarCorreo(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pData = (object[])pDataIn;
                object[] pDataOut1;
                int nResp = this.channel.EnviarCorreo(pData, out pDataOut1, out pStError);
                pDataOut = pDataOut1;
                return nResp;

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
                throw new COMException(ex.GetType().FullName + "  " +ex.Message);
            }
        }
    }
    #endregion
}

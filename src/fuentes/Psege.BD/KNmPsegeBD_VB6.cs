/*
 * Exposes a COM class that forwards each call to a session-bound IKNmPsegeWCF channel. It converts
 * COM values such as DBNull and untyped objects into the object arrays the contract expects, and
 * turns WCF errors into COMException. Set_Appserver must run first to build the channel, and
 * ProgramLogin then opens the session and records its input. When some methods fail with a
 * CommunicationException, they rebuild the channel, replay that login through InicializaServer,
 * and repeat the call once. Faults and timeouts go back to the caller as COMException, and Dispose
 * closes or aborts the channel.
 */
using KactusDiscovery;
using KNmPsegeBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmPsegeBD
{
    /// <summary>
    /// AutoDual gives COM callers both early-bound and late-bound access to the class members, and
    /// the ProgId lets them create it by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8E417089-2EF8-4738-87FD-FC117036830E")]
    [ProgId("KNmPsegeBD.KNmPsege")]
    public class KNmPsege : IKNmPsege, IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before that fails with a
        /// NullReferenceException, which the general catch in each method reports as a
        /// COMException.
        /// </summary>
        IKNmPsegeWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, kept so that InicializaServer can log in again with
        /// the same data after the channel is rebuilt.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Connection values from the last Set_Appserver call, kept so that InicializaServer can
        /// rebuild the channel without the caller.
        /// </summary>
        string g_valueA;
        string g_valueB;
        /// <summary>
        /// Inactivity message appended to the exception type name when a timeout, and in some
        /// methods a communication error, is reported to the caller.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Opens no connection; the caller must call Set_Appserver and then ProgramLogin before
        /// using the remote operations.
        /// </summary>
        public KNmPsege()
        {
        }

        /// <summary>
        /// The contract requires a session, so a new channel starts with no login; this rebuilds
        /// the channel and replays the saved login. A login that returns 1 becomes a COMException
        /// carrying the server's error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The old channel is aborted rather than closed, so a faulted channel does not throw
            // here and its session is dropped before the replacement is built.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmPsegeWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so it must be caught first to
            // report server faults without a reconnect. TimeoutException is not a
            // CommunicationException and has its own branch.
            try
            {
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value so that COM receives a Null variant instead
                // of an empty one.
                if (retorno == null) return DBNull.Value; else return retorno;
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException)
            {
                // The repeated call runs inside the catch block, so if it fails again the
                // exception reaches the caller without being wrapped.
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null) return DBNull.Value; else return retorno;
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

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command is sent as an empty string, and a DBNull Params is first turned into
            // an empty string. For example, Params = DBNull is sent as the one-element array { ""
            // }.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] arrParams;
            // Any non-array value is wrapped in a one-element array, because the contract only
            // accepts object[].
            if (Params is object[] && !(Params is DBNull)) arrParams = (object[])Params;
            else arrParams = new object[] { Params };

            try
            {
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // After a successful call the caller's Params is always set to an empty string, so
                // any values returned in arrParams are not passed back.
                Params = "";
                return retorno;
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (TimeoutException)
            {
                // Unlike the other methods, this one also treats a timeout as a lost connection:
                // it reconnects and repeats the read once.
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrParams;
            // Anything that is not DBNull is cast to object[] before the try block, so a failed
            // cast reaches the caller as an InvalidCastException rather than a COMException.
            // DBNull is sent as { "" }.
            if (!(Data is DBNull)) arrParams = (object[])Data;
            else arrParams = new object[] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParams);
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
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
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
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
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
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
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
                // This method has no reconnect branch: a communication error is reported straight
                // away as a COMException with its own message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException exComm)
            {
                throw new COMException(exComm.Message);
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

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so InicializaServer replays it even if this
                // login fails.
                g_data_in = p_data_in;
                object[] l_data_out;
                // A non-array input fails the cast inside the try block and is reported as a
                // COMException by the last catch.
                int retorno = com.ProgramLogin((object[])p_data_in, out l_data_out, out p_txtError);
                p_data_out = l_data_out;
                return retorno;
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException exComm)
            {
                // Connection and timeout problems do not throw here. They return 1 with the
                // message in p_txtError and 0 in p_data_out, which InicializaServer then turns
                // into a COMException.
                p_data_out = 0;
                p_txtError = exComm.Message;
                return 1;
            }
            catch (TimeoutException Timeex)
            {
                p_data_out = 0;
                p_txtError = Timeex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pdata_in;
            // DBNull is sent as { "" }; any other value must already be an object[], otherwise the
            // cast throws before the try block.
            if (pDataIN is DBNull) pdata_in = new object[] { "" }; else pdata_in = (object[])pDataIN;
            try
            {
                object[] pData_Out;
                int retorno = com.Generic(pdata_in, out pData_Out);
                pDataOUT = pData_Out;
                return retorno;
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException exComm)
            {
                // Communication errors are not retried here; they are reported with the inactivity
                // message.
                throw new COMException(exComm.GetType().FullName + Message);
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

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException exComm)
            {
                // The remaining methods join the exception type name and the text with two spaces,
                // and none of them reconnects.
                throw new COMException(exComm.GetType().FullName + "  " + Message);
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
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException exComm)
            {
                throw new COMException(exComm.GetType().FullName + "  " + Message);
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

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pData_Out;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pData_Out);
                pDataOUT = pData_Out;
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException exComm)
            {
                throw new COMException(exComm.GetType().FullName + "  " + Message);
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
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException exComm)
            {
                throw new COMException(exComm.GetType().FullName + "  " + Message);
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
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException exComm)
            {
                throw new COMException(exComm.GetType().FullName + "  " + Message);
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
                object[] datoOut;
                int retorno = com.EjecutarSQL((object[])pDataIN, out datoOut, out pStError);
                pDataOUT = datoOut;
                return retorno;
            }
            catch (FaultException exMidas)
            {
                throw new COMException(exMidas.Message);
            }
            catch (CommunicationException)
            {
                // Only this method among the later ones reconnects on a CommunicationException,
                // repeating the statement once with the same input.
                InicializaServer();
                object[] datoOut;
                int retorno = com.EjecutarSQL((object[])pDataIN, out datoOut, out pStError);
                pDataOUT = datoOut;
                return retorno;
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

        #region IDisposable Members
        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted channel throws in WCF, so a faulted channel is aborted and
                // any other channel is closed gracefully.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }
        #endregion
    }
}

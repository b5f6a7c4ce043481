/*
 * Exposes a COM-creatable object that implements Midas.IAppServer and IKNmRpcon by forwarding its
 * operations to a WCF service channel held in com and turning service errors into COMException for
 * the COM caller. Set_Appserver must run first to build the channel, and ProgramLogin should
 * follow, because it records the login input that InicializaServer later replays. On
 * CommunicationException or TimeoutException, AS_ApplyUpdates, AS_GetRecords and EjecutarSQL
 * rebuild the channel, log in again and repeat the call once. AS_DataRequest, AS_GetProviderNames,
 * AS_GetParams and AS_RowRequest do so only for CommunicationException, and the rest do not retry.
 * Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;


namespace KNmRpconBD
{
	/// <summary>
	/// AutoDual generates a dual class interface, so COM clients can bind either early or late, and
	/// the ProgId is the name they use to create the object.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("F8941A5B-0C2E-44D8-B5AE-AFA91FCE6A4A")]
	[ComVisible(true)]
	[ProgId("KNmRpconBD.KNmRpcon")]
	public class KNmRpcon : IKNmRpcon, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Null until Set_Appserver runs, and replaced each time it runs.
		/// </summary>
		KNmRpconBD.ServiceReference.IKNmRpconWCF com;
		/// <summary>
		/// Appended to the exception type name when a lost connection or timeout is reported to the
		/// caller as inactivity.
		/// </summary>
		private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// These hold the login input saved by ProgramLogin and the address values saved by
        /// Set_Appserver, so InicializaServer can rebuild the channel and log in again. g_data_out
        /// and g_Txterror receive the replayed login's results.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Leaves com null, so Set_Appserver has to be called before any other member.
        /// </summary>
        public KNmRpcon() {
        }
        /// <summary>
        /// Rebuilds the channel from the saved address values and replays the saved login. A result
        /// of 1 is raised as an error with the login's text. ProgramLogin reports a lost connection
        /// or timeout as 0, so in that case nothing is raised here and the caller's retry goes
        /// ahead. If Set_Appserver or ProgramLogin never ran, the replay passes null.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

		#region Midas.IAppServer Members
		public object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			try
			{
				// A null result becomes DBNull.Value, so the COM caller receives a null variant
				// rather than an empty one.
				return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
			}
			catch (FaultException Ex)
			{
				// FaultException derives from CommunicationException, so this catch must stay
				// before the next one; a fault sent by the service is passed on with only its
				// message and is not retried.
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException)
			{
                // The retry runs inside the catch block. If it throws again, that exception is not
                // handled by the sibling catch blocks and leaves the method unwrapped.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
			}
            catch (TimeoutException)
            {
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (Exception ex)
			{
				// Any other exception becomes a COMException whose text is the type name joined
				// directly to the message, for example a NullReferenceException when Set_Appserver
				// never ran.
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			// Both null command text and a DBNull parameter are turned into an empty string before
			// the call.
			if (CommandText == null)
				CommandText = "";
			if (Params is DBNull)
				Params = "";
            // The service contract takes an array, so a single value is wrapped: Params = 5 gives
            // { 5 }, DBNull gives { "" }, and an object[] passes through unchanged.
            object[] arrParams;
            if (Params is object[])
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            object ErValue;
			try
			{
                ErValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // After a successful call the caller's Params is set to an empty string; the array
                // the service hands back through arrParams is not returned.
                Params = "";
				return ErValue;
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException)
			{
                InicializaServer();
                ErValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
				return ErValue;
			}
            catch (TimeoutException)
            {
                InicializaServer();
                ErValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return ErValue;
            }
            catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

	  	public object AS_DataRequest(String ProviderName, object Data)
		{
			object[] DataRequest;
			// DBNull becomes { "" }, and any other value must already be an object[]. Because the
			// cast sits outside the try, an InvalidCastException reaches the caller unconverted.
			if (Data is DBNull)
			{
				DataRequest = new object[1];
				DataRequest[0] = "";
			}
			else
				DataRequest = (object[])Data;
			try
			{
				return com.AS_DataRequest(ProviderName, DataRequest);
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException)
			{
                InicializaServer();
                return com.AS_DataRequest(ProviderName, DataRequest);
			}
			catch (TimeoutException Ex)
			{
				// Unlike AS_ApplyUpdates and AS_GetRecords, a timeout is not retried here; it is
				// reported as inactivity, with the type name and the text joined without a space.
				throw new COMException(Ex.GetType().FullName + MensajeInactividad);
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
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same single retry as AS_DataRequest; a failure on this second call leaves the
                // method unwrapped.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
		public object AS_GetParams(String ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException)
			{
                InicializaServer();
                // OwnerData is passed by ref again on the retry, so the caller sees what the
                // second call returned.
                return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + MensajeInactividad);
			}
            catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		public object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException)
			{
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + MensajeInactividad);
			}
            catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
			
		}

		public void AS_Execute(String ProviderName, String CommandText,ref object Params, ref object OwnerData)
		{
			try
			{
				// No retry here: a lost connection is passed on with its own message, and a
				// timeout with the inactivity message.
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + MensajeInactividad);
			}
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
		}		
		#endregion


		#region IKNmRpcon Members

		public void Set_Appserver(String valueA, string valueB) {
            // Stored so InicializaServer can rebuild the channel with the same values later.
            g_valueA = valueA;
            g_valueB = valueB;
            com = new KactusDiscovery.ServiceWrapper<KNmRpconBD.ServiceReference.IKNmRpconWCF>(valueA, valueB).Channel;
		}

        private void OnChannelFaulted(Object sender, EventArgs e)
        {
            
        }
		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
                // Saved before the call so a later InicializaServer can replay this login, even if
                // this call fails.
                g_data_in = p_data_in;
                object[] data_out;
				// p_data_in must be an object[]; any other type raises InvalidCastException, which
				// the last catch turns into a COMException carrying only the message.
				int valor_result = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return valor_result;
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException Ex)
			{
                // A lost connection or timeout is not raised: the caller gets a result of 0, the
                // boxed integer 0 as output data and the exception message in p_txtError.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 0;
			}
			catch (TimeoutException Ex)
			{
				p_data_out = 0;
				p_txtError = Ex.Message;
				return 0;
            }
            catch (Exception ex)
			{
				throw new COMException(ex.Message);
			}
		}

		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] DataIN;
            // DBNull becomes { "" } and anything else is cast to object[] outside the try, as in
            // AS_DataRequest.
            if (pDataIN is DBNull)
            {
                DataIN = new object[1];
                DataIN[0] = "";
            }
            else
                DataIN = (object[])pDataIN;
			
			try
			{
                object[] data_out;
                int valor_result = com.Generic(DataIN, out data_out);
                pDataOUT = data_out;
				return valor_result;
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException Ex)
			{
				// Generic does not retry; a lost connection and a timeout are both reported as
				// inactivity.
				throw new COMException(Ex.GetType().FullName + MensajeInactividad);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + MensajeInactividad);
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
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException Ex)
			{
				// In this member and the ones after it, the type name and the text are separated
				// by two spaces.
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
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
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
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
                object[] data_out;
				com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out data_out);
                // pDataOUT is set only when the call returns normally; on any exception the method
                // throws instead.
                pDataOUT = data_out;
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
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
				// The input must be an object[]; a failed cast ends in the last catch with its
				// type name.
				return com.GenerarRMT((object[])pDataIN);
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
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
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
			}
            catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public int EjecutarSQL(object pDataIN , out object pDataOUT, out string pStError)
        {
			// Declared outside the try so the retries in the catch blocks can reuse them.
			object[] dataOut;
			int eValorResult;
            try { 
				eValorResult = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
				pDataOUT = dataOut;
				return eValorResult;
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException)
			{
				// EjecutarSQL is the only IKNmRpcon member that logs in again and retries, on a
				// lost connection and on a timeout; pStError then comes from the second call.
				InicializaServer();
                eValorResult = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return eValorResult;
            }
			catch (TimeoutException)
			{
				InicializaServer();
                eValorResult = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return eValorResult;
			}
            catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public int EjecutarPNmDiasTrabajados(object pDataIn, out object pDataOut, out string pStError)
        {
            object[] dataout;
            int eValorResult;
			try
			{
				eValorResult = com.EjecutarPNmDiasTrabajados((object[])pDataIn, out dataout, out pStError);
                pDataOut = dataout;
                return eValorResult;
			}
			catch (FaultException Ex)
			{
				throw new COMException(Ex.Message);
			}
			catch (CommunicationException Ex)
			{
				// No retry: a lost connection and a timeout are both reported as inactivity.
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
			}
			catch (TimeoutException Ex)
			{
				throw new COMException(Ex.GetType().FullName + "  " + MensajeInactividad);
			}
            catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		#endregion


		#region IDisposable Members
		public void Dispose()
		{
			// A faulted channel is aborted because calling Close on it throws; any other channel
			// is closed normally. Nothing happens if Set_Appserver never ran.
			if (com != null)
				if (((IClientChannel)com).State == CommunicationState.Faulted)
					((IClientChannel)com).Abort();
				else
					((IClientChannel)com).Close();
		}
		#endregion IDisposable Members
	}
}

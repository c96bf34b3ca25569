/*
 * Exposes a remote service to COM clients. Each public method casts its variant-style arguments to
 * the object[] shapes the service contract expects, forwards the call over the channel held in
 * com, and converts the results and failures back for the COM caller. Callers must call
 * Set_Appserver first, which builds the channel, and then ProgramLogin, whose input is kept so the
 * session can be rebuilt. On a CommunicationException several methods call InicializaServer, which
 * replays both calls from the stored fields and retries the operation once. The other methods turn
 * the failure into a COMException, or, for ProgramLogin and Procesar, into a 0 return with error
 * text.
 */
using System;
using KactusDiscovery;
using KNmIcomfBD.ServiceReference;
using System.Runtime.InteropServices;

namespace KNmIcomfBD
{
	/// <summary>
	/// COM clients bind to this fixed GUID and to the declared member order, so changing either
	/// changes the interface that existing clients were built against.
	/// </summary>
	[Guid("D73C634C-01CE-4F33-9FA2-869D3A377F3B")]
    [ComVisible(true)]
    public interface IKNmIcomf
	{
		void Set_Appserver(String valueA, String valueB);
		int ProgramLogin([In] object p_data_in, out object p_data_out, out string p_txtError);
        int Generic([In] object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas([In] string pStCodProg);
		void BuscarPathProgramaArreglo([In] object pArrPrograma, [In] string pStParams, [In] string pStTipUsua, [In] string pStCodUsua, out object pDataOUT);
		int GenerarRMT([In] object pDataIN);
		void AsignaEmpresa([In] object pDataIN);
		int EjecutarSQL([In] object pDataIN, out object pDataOUT, out string pStError);
		int Procesar([In] object pDataIn, out object pDataOut, out string pStError);
		int Progreso([In] object pDataIn, out object pDataOut, out string pStError);
	}

	/// <summary>
	/// AutoDual exposes every public member of the class, including the IAppServer and Dispose
	/// methods, as one dual interface registered under this ProgId.
	/// </summary>
	[Guid("55C87703-5BD9-4D05-A036-0482554B4F87")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmIcomfBD.KNmIcomf")]
	public class KNmIcomf : IKNmIcomf, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Fixed text appended to the exception type name when a call times out or, in the methods
		/// that do not reconnect, loses its connection. The AS_ methods join the two with no
		/// separator; the later methods put two spaces between them.
		/// </summary>
		string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
		/// <summary>
		/// Replays Set_Appserver and then ProgramLogin with the values stored by the first
		/// successful setup. A login result of 1 throws with the server's error text. A result of
		/// 0, which ProgramLogin also returns when the relogin itself cannot reach the server, lets
		/// the caller's retry proceed.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_valueA, g_valueB);
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
				throw new COMException(g_Txterror);
		}
		/// <summary>
		/// COM activation through the ProgId needs this public parameterless constructor. It leaves
		/// com null, so any service call made before Set_Appserver fails and reaches the caller as
		/// a COMException.
		/// </summary>
		public KNmIcomf()
		{
			
		}
		/// <summary>
		/// Channel to the service; it stays null until Set_Appserver runs and is replaced on every
		/// reconnect.
		/// </summary>
		private ServiceReference.IAppServerService com;
		/// <summary>
		/// Last login input, replayed by InicializaServer.
		/// </summary>
		object g_data_in;
		/// <summary>
		/// Receives the output and error text of a replayed login. The error text becomes the
		/// COMException message when the relogin returns 1.
		/// </summary>
		object g_data_out;
		string g_Txterror;
		/// <summary>
		/// Arguments of the last Set_Appserver call, reused to build a fresh channel on reconnect.
		/// </summary>
		string g_valueA;
		string g_valueB;

		#region IAppServer miembros
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			// The FaultException handler must come before the CommunicationException one because
			// FaultException derives from it. A fault raised by the service is therefore reported
			// with its own message and never retried.
			try
			{
				object r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				// A null result is returned as DBNull so the COM caller receives a null variant
				// instead of an empty one.
				if (r == null)
					return DBNull.Value;
				else
					return r;
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
                // The reconnect and the retried call run outside the try. An exception from either
                // of them reaches the caller as the original exception, not as a COMException.
                InicializaServer();
                object r = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (r == null)
					return DBNull.Value;
			    return r;
			}
			catch (System.TimeoutException tout_ex)
			{
				// The server may already have applied the delta, so a timeout is not retried.
				throw new COMException(tout_ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}

		}

		/// <summary>
		/// Normalizes the COM arguments before forwarding. A null CommandText becomes "". Params
		/// passes through unchanged when it is already an object[]; otherwise it is wrapped in a
		/// one-element array. For example, DBNull becomes "" and then [""], and 5 becomes [5].
		/// </summary>
		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			if (CommandText == null)
				CommandText = "";
			if (Params is DBNull)
				Params = "";

			object[] tmp;
			if (Params is object[] && !(Params is DBNull))
				tmp = (object[])Params;
			else
			{
				tmp = new object[1];
				tmp[0] = Params;
			}

			try
			{
				object r = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmp, ref OwnerData);
                // The ref Params handed back to the caller is always "", so any value the server
                // writes into tmp is discarded.
                Params = "";
				return r;
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
                object r = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmp, ref OwnerData);
                Params = "";
                return r;
			}
			catch (System.TimeoutException)
			{
				// Here a timeout also triggers a reconnect and a single retry, the same as a lost
				// connection.
				InicializaServer();
                object r = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmp, ref OwnerData);
                Params = "";
                return r;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// Data must be an object[] or DBNull. The cast runs before the try, so any other type
		/// raises InvalidCastException unwrapped. DBNull is sent as [""].
		/// </summary>
		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] tmp;
			if (!(Data is DBNull))
				tmp = (object[])Data;
			else
			{
				tmp = new object[1];
				tmp[0] = "";
			}
			try
			{
				return com.AS_DataRequest(ProviderName, tmp);
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, tmp);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// Reconnects once on a lost connection; a timeout is reported with the fixed text.
		/// </summary>
		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
                InicializaServer();
                return com.AS_GetProviderNames();
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + Message);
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
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// Follows the same pattern as AS_GetParams: the call is forwarded as-is, with one
		/// reconnect and retry on a lost connection.
		/// </summary>
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// A lost connection is not retried here; the communication error's own message goes to the
		/// caller.
		/// </summary>
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ce)
			{
				throw new COMException(ce.Message);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}
		#endregion

		#region IKactus miembros
		/// <summary>
		/// Stores both values for InicializaServer, which calls this method again, so every
		/// reconnect discards the old channel and builds a new one from the same values.
		/// </summary>
		public void Set_Appserver(String valueA, String valueB)
		{
			// The channel being replaced, often a faulted one after a dropped connection, is released.
			if (com != null)
				((System.ServiceModel.IClientChannel)com).Abort();
			g_valueA = valueA;
			g_valueB = valueB;
			com = new ServiceWrapper<ServiceReference.IAppServerService>(valueA, valueB).Channel;
		}

		public int ProgramLogin([In] object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// The input is stored before the call, so a later reconnect replays it even if
				// this login fails or is rejected.
				g_data_in = p_data_in;
				object[] tmp = (object[])p_data_in;
				object[] tmp1;
				int r = com.ProgramLogin(tmp, out tmp1, out p_txtError);
				p_data_out = tmp1;
				return r;
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ex)
			{
				// Connection and timeout failures come back as a 0 return with the exception text
				// and a boxed 0 as output, not as a COMException.
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (System.TimeoutException ex)
			{
				p_data_out = 0;
				p_txtError = ex.Message;
				return 0;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.Message);
			}

		}

		/// <summary>
		/// DBNull input is sent as the one-element array [""]. Any other value must be an object[];
		/// the cast sits outside the try, so other types throw unwrapped.
		/// </summary>
		public int Generic([In] object pDataIN, out object pDataOUT)
		{
			object[] tmp;
			if (pDataIN is DBNull)
			{
				tmp = new object[1];
				tmp[0] = "";
			}
			else
				tmp = (object[])pDataIN;

			try
			{
				object[] tmp2;
				int r = com.Generic(tmp, out tmp2);
				pDataOUT = tmp2;
				return r;
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ce)
			{
				// Neither a lost connection nor a timeout triggers a reconnect here; both report
				// the exception type plus the fixed text.
				throw new COMException(ce.GetType().FullName + Message);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + ex.Message);
			}
		}

		/// <summary>
		/// Returns whatever date the service reports. Failures are not retried, and their messages
		/// use two spaces between the type name and the text.
		/// </summary>
		public DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ce)
			{
				throw new COMException(ce.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public void ActualizarSalidas([In] string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ce)
			{
				throw new COMException(ce.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		/// <summary>
		/// The cast runs inside the try, so a non-array pArrPrograma comes back as a COMException
		/// naming InvalidCastException.
		/// </summary>
		public void BuscarPathProgramaArreglo([In] object pArrPrograma, [In] string pStParams, [In] string pStTipUsua, [In] string pStCodUsua, out object pDataOUT)
		{
			try
			{
				object[] tmp = (object[])pArrPrograma;
				object[] tmp1;
				com.BuscarPathProgramaArreglo(tmp, pStParams, pStTipUsua, pStCodUsua, out tmp1);
				pDataOUT = tmp1;
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ce)
			{
				throw new COMException(ce.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public int GenerarRMT([In] object pDataIN)
		{
			try
			{
				object[] tmp = (object[])pDataIN;
				return com.GenerarRMT(tmp);
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ce)
			{
				throw new COMException(ce.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		public  void AsignaEmpresa([In] object pDataIN)
		{
			try
			{
				object[] tmp = (object[])pDataIN;
				com.AsignaEmpresa(tmp);
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ce)
			{
				throw new COMException(ce.GetType().FullName + "  " + Message);
			}
			catch (System.TimeoutException tior_ex)
			{
				throw new COMException(tior_ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		/// <summary>
		/// A lost connection triggers a reconnect and a single retry, in which pDataIN is cast
		/// again.
		/// </summary>
		public int EjecutarSQL([In] object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				object[] tmp = (object[])pDataIN;
				object[] tmp1;
				int r = com.EjecutarSQL(tmp, out tmp1, out pStError);
				pDataOUT = tmp1;
				return r;
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException)
			{
                InicializaServer();
                object[] tmp = (object[])pDataIN;
                object[] tmp1;
                int r = com.EjecutarSQL(tmp, out tmp1, out pStError);
                pDataOUT = tmp1;
                return r;
			}
			catch (System.TimeoutException tior_ex)
			{
				// The server may already be running the statement, so a timeout is not retried.
				throw new COMException(tior_ex.GetType().FullName + "  " + Message);
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		/// <summary>
		/// Connection and timeout failures return 0, put the exception text in pStError and a boxed
		/// 0 in pDataOut, and do not reconnect.
		/// </summary>
		public int Procesar([In] object pDataIn, out object pDataOut, out string pStError)
		{
			object[] tmp1;
			try
			{
				object[] tmp = (object[])pDataIn;
				int r = com.Procesar(tmp, out tmp1, out pStError);
				pDataOut = tmp1;
				return r;
			}
			catch (System.ServiceModel.FaultException soap_ex)
			{
				throw new COMException(soap_ex.Message);
			}
			catch (System.ServiceModel.CommunicationException ce)
			{
				pDataOut = 0;
				pStError = ce.Message;
				return 0;
			}
			catch (System.TimeoutException tior_ex)
			{
				pDataOut = 0;
				pStError = tior_ex.Message;
				return 0;
			}
			catch (Exception ex)
			{
				throw new COMException(ex.GetType().FullName + "  " + ex.Message);
			}
		}

		/// <summary>
		/// A lost connection and a timeout both trigger a reconnect followed by one retry.
		/// </summary>
		public int Progreso([In] object pDataIn, out object pDataOut, out string pStError)
		{
            try
            {
                object[] tmp = (object[])pDataIn;
                object[] tmp1;
                int r = com.Progreso(tmp, out tmp1, out pStError);
                pDataOut = tmp1;
                return r;
            }
            catch (System.ServiceModel.FaultException soap_ex)
            {
                throw new COMException(soap_ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object[] tmp = (object[])pDataIn;
                object[] tmp1;
                int r = com.Progreso(tmp, out tmp1, out pStError);
                pDataOut = tmp1;
                return r;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] tmp = (object[])pDataIn;
                object[] tmp1;
                int r = com.Progreso(tmp, out tmp1, out pStError);
                pDataOut = tmp1;
                return r;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
 		}

	    private void OnChannelFaulted(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// A faulted channel is aborted because closing it would throw; any other channel is closed
		/// normally. Nothing is done when Set_Appserver never ran.
		/// </summary>
		public void Dispose()
		{
		  if (com != null)
		  {
			System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)com;
			if (channel.State == System.ServiceModel.CommunicationState.Faulted)
			  channel.Abort();
			else
			  channel.Close();
		  }
		}
		#endregion
	}
}

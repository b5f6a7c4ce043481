/*
 * Declares the WCF contract the COM object calls through its channel: Midas-style provider
 * operations, then login, generic request, date, program path, SQL and worked-days operations.
 * SessionMode.Required demands a sessionful binding, so calls on one channel share one session.
 * ConfigurationName links the contract to the client endpoint configuration with that name.
 */
using System;
using System.ServiceModel;

namespace KNmRpconBD.ServiceReference
{
	[ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRpconWCF", SessionMode = SessionMode.Required)]
	public interface IKNmRpconWCF
	{
		#region Redefinicion de metodos de Midas
		/// <summary>
		/// ServiceKnownType registers object[] so that parameters and results typed object can
		/// carry arrays of objects when serialized.
		/// </summary>
		[OperationContract()]
		[ServiceKnownType(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
		object AS_DataRequest(String ProviderName, object[] Data);
        
		/// <summary>
		/// Unlike the other provider operations, this one declares no known type.
		/// </summary>
		[OperationContract]
        object AS_GetProviderNames();

        [OperationContract]
		[ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
		#endregion

		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
		
		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
		int Generic(object[] pDataIN, out object[] pDataOUT);
		
		[OperationContract]
		DateTime BuscarFechaServidor();
		
		[OperationContract]
        void ActualizarSalidas(string pStCodProg);
		
		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
		
		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
		int GenerarRMT(object[] pDataIN);
		
		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
		void AsignaEmpresa(object[] pDataIN);

		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
		
		[OperationContract]
		[ServiceKnownType(typeof(object[]))]
		int EjecutarPNmDiasTrabajados(object[] pDataIn, out object[] pDataOut, out string pStError);
	}
}

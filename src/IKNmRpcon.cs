/*
 * Declares the COM-visible interface, fixed by its GUID, through which COM clients reach the
 * remote operations; parameters typed object carry variant arrays that the implementing class
 * casts to object[] before forwarding.
 */
using System;
using System.Runtime.InteropServices;



namespace KNmRpconBD
{
	[Guid("BD391AA6-24B7-46FA-9E62-D72B6B10C153")]
	[ComVisible(true)]	
	public interface IKNmRpcon
	{
		/// <summary>
		/// Must be called before the other members, because it builds the channel they all use.
		/// </summary>
		void Set_Appserver(String valueA, string valueB);

			int ProgramLogin(object p_data_in , out object p_data_out , out string p_txtError);
			int Generic(object pDataIN, out object pDataOUT);
			DateTime BuscarFechaServidor();
			void ActualizarSalidas(string pStCodProg);
			void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
			int GenerarRMT(object pDataIN);
			void AsignaEmpresa(object pDataIN);
			int EjecutarSQL(object pDataIN, out object pDataOUT,out string pStError);
			int EjecutarPNmDiasTrabajados(object pDataIn, out object pDataOut, out string pStError);
	}
}

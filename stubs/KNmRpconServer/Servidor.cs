// Stand-in for the Kactus application server: hosts IKNmRpconWCF over net.tcp, one instance per
// session, with one in-memory SQLite database for the whole process. A data packet is a byte[]:
// the rows as UTF-8 text, one row a line, fields split by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmRpconBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KNmRpconServer
{
	// Mono solo manda al cliente el mensaje de una FaultException con IncludeExceptionDetailInFaults
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class Servidor : IKNmRpconWCF
	{
		static string g_usuario, g_clave;
		static readonly SqliteConnection g_bd = new SqliteConnection("Data Source=:memory:");
		string usuario, empresa;

		public static void Main(string[] args)
		{
			Abrir(int.Parse(args[0]), args[1], args[2]);
			Console.WriteLine("KNmRpconServer escuchando en el puerto " + args[0]);
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}

		public static ServiceHost Abrir(int puerto, string usuario, string clave)
		{
			g_usuario = usuario;
			g_clave = clave;
			lock (g_bd)
				if (g_bd.State != System.Data.ConnectionState.Open)
					g_bd.Open();
			var host = new ServiceHost(typeof(Servidor));
			host.AddServiceEndpoint(typeof(IKNmRpconWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNmRpcon");
			host.Open();
			return host;
		}

		#region Apoyo
		void Sesion()
		{
			if (usuario == null)
				throw new FaultException("Sesión no iniciada");
		}

		// Ejecuta sql con los valores @p0, @p1… y devuelve cada fila con sus campos unidos por tabuladores
		List<string> Filas(string sql, int maximo = -1, params string[] valores)
		{
			Sesion();
			var filas = new List<string>();
			lock (g_bd)
			{
				var cmd = g_bd.CreateCommand();
				cmd.CommandText = sql;
				for (int i = 0; i < valores.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, valores[i]);
				using (var lector = cmd.ExecuteReader())
					while ((maximo < 0 || filas.Count < maximo) && lector.Read())
						filas.Add(string.Join("\t", Enumerable.Range(0, lector.FieldCount).Select(i => Convert.ToString(lector.GetValue(i)))));
			}
			return filas;
		}

		static byte[] Paquete(IEnumerable<string> filas)
		{
			return Encoding.UTF8.GetBytes(string.Join("\n", filas));
		}

		static string[] Filas(object paquete)
		{
			return Encoding.UTF8.GetString((byte[])paquete).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}
		#endregion

		#region Midas
		/// <summary>
		/// MaxErrors is ignored and null is always returned, while a MIDAS provider returns the
		/// records it could not apply; here a failed insert only adds to ErrorCount.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Sesion();
			ErrorCount = 0;
			foreach (string fila in Filas(Delta))
			{
				var campos = fila.Split('\t');
				try { Filas("insert into " + ProviderName + " values (" + string.Join(", ", campos.Select((c, i) => "@p" + i)) + ")", -1, campos); }
				catch (SqliteException) { ErrorCount++; }
			}
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			var filas = Filas(CommandText != "" ? CommandText : "select * from " + ProviderName, Count);
			RecsOut = filas.Count;
			return Paquete(filas);
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Sesion();
			return string.Join("\t", Data);
		}

		public object AS_GetProviderNames()
		{
			return string.Join("\t", Filas("select name from sqlite_master where type = 'table'"));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			// A MIDAS provider returns its parameters here; this stub returns the table's column
			// names joined by tabs.
			return string.Join("\t", Filas("select name from pragma_table_info('" + ProviderName + "')"));
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			string clave = Filas(Row)[0].Split('\t')[0];
			return Paquete(Filas("select * from " + ProviderName).Where(f => f.Split('\t')[0] == clave));
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try { Filas(CommandText); }
			catch (SqliteException ex) { throw new FaultException(ex.Message); }
		}
		#endregion

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pDataOUT = null;
			pStError = "";
			if ((string)pDataIN[0] != g_usuario || (string)pDataIN[1] != g_clave)
			{
				pStError = "Usuario o clave no válidos";
				return 1;
			}
			usuario = g_usuario;
			pDataOUT = new object[] { usuario };
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Sesion();
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			Sesion();
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Sesion();
			Console.WriteLine("Salida del programa " + pStCodProg + " por el usuario " + usuario);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Sesion();
			pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Sesion();
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Sesion();
			empresa = (string)pDataIN[0];
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pDataOUT = null;
			pStError = "";
			try
			{
				pDataOUT = Filas((string)pDataIN[0]).ToArray<object>();
				return 0;
			}
			catch (SqliteException ex)
			{
				pStError = ex.Message;
				return 1;
			}
		}

		public int EjecutarPNmDiasTrabajados(object[] pDataIn, out object[] pDataOut, out string pStError)
		{
			Sesion();
			int dias = (int)(((DateTime)pDataIn[1]).Date - ((DateTime)pDataIn[0]).Date).TotalDays + 1;
			pDataOut = dias < 1 ? null : new object[] { dias };
			pStError = dias < 1 ? "La fecha hasta es anterior a la fecha desde" : "";
			return dias < 1 ? 1 : 0;
		}
	}
}

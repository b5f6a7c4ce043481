/*
 * Runs the KNmRpcon client against Servidor, hosted in the same process over net.tcp on loopback.
 * xUnit makes a new instance per test, so each test opens its own port, host and client, and
 * Dispose closes both. The SQLite database is static in Servidor and shared by every host, so each
 * test creates its table under its own name. Server faults are expected to reach the client as
 * COMException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmRpconBD;
using KNmRpconServer;
using Xunit;

namespace KNmRpconBD.Tests
{
	// Cada prueba aloja el servidor sustituto en un puerto libre de localhost y llama a KNmRpcon como el cliente Kactus
	public class KNmRpconTests : IDisposable
	{
		readonly int puerto;
		ServiceHost host;
		readonly KNmRpcon rpcon = new KNmRpcon();
		object datos, propios;
		string error;

		public KNmRpconTests()
		{
			// Binding port 0 lets the OS choose a free port, read back from LocalEndpoint; the
			// listener is stopped so the host can bind that port.
			var libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
			// Abrir also sets the accepted user and password as statics, so the host opened last
			// decides the login.
			host = Servidor.Abrir(puerto, "ana", "secreto");
			rpcon.Set_Appserver("localhost:" + puerto, "KNmRpcon");
		}

		public void Dispose()
		{
			rpcon.Dispose();
			host.Close();
		}

		void Entrar()
		{
			Assert.Equal(0, rpcon.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
		}

		object[] Sql(string sql)
		{
			// A nonzero result fails the test instead of returning the error; rows come back in
			// datos as tab-joined strings.
			Assert.Equal(0, rpcon.EjecutarSQL(new object[] { sql }, out datos, out error));
			return (object[])datos;
		}

		static byte[] Paquete(string texto)
		{
			return Encoding.UTF8.GetBytes(texto);
		}

		static string Texto(object paquete)
		{
			return Encoding.UTF8.GetString((byte[])paquete);
		}

		#region Sesion
		[Fact]
		public void ProgramLogin_AceptaUsuarioYRechazaClaveErrada()
		{
			Assert.Equal(1, rpcon.ProgramLogin(new object[] { "ana", "mala" }, out datos, out error));
			Assert.Equal("Usuario o clave no válidos", error);
			Entrar();
			Assert.Equal(new object[] { "ana" }, (object[])datos);
		}

		[Fact]
		public void LlamadaSinLogin_EsCOMExceptionConElMensajeDelServidor()
		{
			// There is no Entrar call, so the server's session check raises a fault, and its
			// message reaches the caller unchanged inside a COMException.
			var ex = Assert.Throws<COMException>(() => rpcon.GenerarRMT(new object[] { "a" }));
			Assert.Equal("Sesión no iniciada", ex.Message);
		}

		[Fact]
		public void EjecutarSQL_TrasReiniciarElServidor_EntraDeNuevoYReintenta()
		{
			Entrar();
			// Reopening the host drops the server session, so the query below passes only if
			// KNmRpcon logs in again with the saved credentials and repeats the call.
			host.Close();
			host = Servidor.Abrir(puerto, "ana", "secreto");
			Assert.Equal(new object[] { "7" }, Sql("select 7"));
		}
		#endregion

		#region Datos
		[Fact]
		public void EjecutarSQL_CreaLlenaYLeeLaTablaYDevuelveElError()
		{
			Entrar();
			Sql("create table sql1 (codigo text, nombre text)");
			Sql("insert into sql1 values ('1', 'Ana'), ('2', 'Luis')");
			Assert.Equal(new object[] { "1\tAna", "2\tLuis" }, Sql("select * from sql1"));
			Assert.Equal(1, rpcon.EjecutarSQL(new object[] { "select * from ninguna" }, out datos, out error));
			Assert.Contains("no such table: ninguna", error);
		}

		[Fact]
		public void Midas_LeeProveedoresRegistrosParametrosYFilas()
		{
			Entrar();
			Sql("create table lectura (codigo text, nombre text)");
			Sql("insert into lectura values ('1', 'Ana'), ('2', 'Luis'), ('3', 'Eva')");
			Assert.Contains("lectura", ((string)rpcon.AS_GetProviderNames()).Split('\t'));
			int filas;
			object parametros = DBNull.Value;
			// Count 2 stops after two of the three rows, and filas reports 2.
			Assert.Equal("1\tAna\n2\tLuis", Texto(rpcon.AS_GetRecords("lectura", 2, out filas, 0, "", ref parametros, ref propios)));
			Assert.Equal(2, filas);
			Assert.Equal("codigo\tnombre", rpcon.AS_GetParams("lectura", ref propios));
			// The packet's first field is the key; the server returns the row whose first column
			// equals it.
			Assert.Equal("2\tLuis", Texto(rpcon.AS_RowRequest("lectura", Paquete("2"), 0, ref propios)));
			Assert.Equal("a\tb", rpcon.AS_DataRequest("lectura", new object[] { "a", "b" }));
		}

		[Fact]
		public void Midas_ApplyUpdatesYExecuteEscribenFilas()
		{
			Entrar();
			Sql("create table escritura (codigo text, nombre text)");
			int errores, filas;
			// The server returns null from AS_ApplyUpdates, and the client hands it back as
			// DBNull.Value.
			Assert.Equal(DBNull.Value, rpcon.AS_ApplyUpdates("escritura", Paquete("1\tAna\n2\tLuis"), 0, out errores, ref propios));
			Assert.Equal(0, errores);
			object parametros = null;
			rpcon.AS_Execute("escritura", "update escritura set nombre = 'Eva' where codigo = '2'", ref parametros, ref propios);
			Assert.Equal("1\tAna\n2\tEva", Texto(rpcon.AS_GetRecords("escritura", -1, out filas, 0, "", ref parametros, ref propios)));
			var ex = Assert.Throws<COMException>(() => rpcon.AS_Execute("escritura", "update ninguna set x = 1", ref parametros, ref propios));
			Assert.Contains("no such table: ninguna", ex.Message);
		}
		#endregion

		#region Sesion, programas y nomina
		[Fact]
		public void LlamadasDeSesion_EmpresaGenericYFecha()
		{
			Entrar();
			rpcon.AsignaEmpresa(new object[] { "01" });
			Assert.Equal(2, rpcon.Generic(new object[] { "a", 5 }, out datos));
			Assert.Equal(new object[] { "a", 5 }, (object[])datos);
			Assert.InRange(rpcon.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void Programas_RutasYSalidas()
		{
			Entrar();
			rpcon.BuscarPathProgramaArreglo(new object[] { "NmNomina", "NmPrimas" }, "/e 01", "A", "ana", out datos);
			Assert.Equal(new object[] { "NmNomina.exe /e 01", "NmPrimas.exe /e 01" }, (object[])datos);
			// Servidor writes to Console in this same process, so swapping Console.Out captures
			// its line; finally restores the old writer even if the call throws.
			var consola = new StringWriter();
			var antes = Console.Out;
			Console.SetOut(consola);
			try { rpcon.ActualizarSalidas("NmNomina"); }
			finally { Console.SetOut(antes); }
			Assert.Contains("NmNomina por el usuario ana", consola.ToString());
		}

		[Fact]
		public void Nomina_RMTYDiasTrabajados()
		{
			Entrar();
			Assert.Equal(3, rpcon.GenerarRMT(new object[] { "a", "b", "c" }));
			// 1 Feb to 1 Mar 2026 is 28 days apart, plus 1 for the first day, which gives 29.
			DateTime desde = new DateTime(2026, 2, 1), hasta = new DateTime(2026, 3, 1);
			Assert.Equal(0, rpcon.EjecutarPNmDiasTrabajados(new object[] { desde, hasta }, out datos, out error));
			Assert.Equal(new object[] { 29 }, (object[])datos);
			// Swapped dates give -28 + 1 = -27, which is below 1, so the result is 1 and there is
			// no data.
			Assert.Equal(1, rpcon.EjecutarPNmDiasTrabajados(new object[] { hasta, desde }, out datos, out error));
			Assert.Equal("La fecha hasta es anterior a la fecha desde", error);
		}

		[Fact]
		public void Dispose_CierraElCanalYLaLlamadaSiguienteEsCOMException()
		{
			Entrar();
			rpcon.Dispose();
			// The channel sits in the private field com and is read through reflection to check
			// that it was closed.
			var canal = (IClientChannel)typeof(KNmRpcon).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rpcon);
			Assert.Equal(CommunicationState.Closed, canal.State);
			Assert.Throws<COMException>(() => rpcon.Generic(new object[] { "a" }, out datos));
		}
		#endregion
	}
}

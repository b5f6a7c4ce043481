using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
		object datos;
		string error;

		public KNmRpconTests()
		{
			var libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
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
			var ex = Assert.Throws<COMException>(() => rpcon.GenerarRMT(new object[] { "a" }));
			Assert.Equal("Sesión no iniciada", ex.Message);
		}

		[Fact]
		public void EjecutarSQL_TrasReiniciarElServidor_EntraDeNuevoYReintenta()
		{
			Entrar();
			host.Close();
			host = Servidor.Abrir(puerto, "ana", "secreto");
			Assert.Equal(new object[] { "7" }, Sql("select 7"));
		}
		#endregion
	}
}

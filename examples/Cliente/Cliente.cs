// Hace la parte del cliente Kactus: Cliente.exe <host:puerto> <usuario> <clave>
using System;
using System.Text;
using KNmRpconBD;

class Cliente
{
	static int Main(string[] args)
	{
		using (var rpcon = new KNmRpcon())
		{
			rpcon.Set_Appserver(args[0], "KNmRpcon");
			object datos;
			string error;
			// A nonzero result means the login failed; error then holds the message and the
			// program exits with code 1.
			if (rpcon.ProgramLogin(new object[] { args[1], args[2] }, out datos, out error) != 0)
			{
				Console.WriteLine(error);
				return 1;
			}
			// A failing statement is only printed, and the loop goes on to the next one.
			foreach (var sql in new[] { "create table empleado (codigo text, nombre text)", "insert into empleado values ('1', 'Ana'), ('2', 'Luis')" })
				if (rpcon.EjecutarSQL(new object[] { sql }, out datos, out error) != 0)
					Console.WriteLine(error);
			int filas;
			object parametros = DBNull.Value, propios = null;
			// Count -1 asks for every row; the packet is cast to byte[] and printed as UTF-8 text.
			var paquete = (byte[])rpcon.AS_GetRecords("empleado", -1, out filas, 0, "", ref parametros, ref propios);
			Console.WriteLine(filas + " filas:");
			Console.WriteLine(Encoding.UTF8.GetString(paquete));
		}
		return 0;
	}
}

// Plays the desktop client's part: creates KNmIcomf as COM activation would and calls it.
// dotnet run --project example -- HOST PORT USER PASSWORD [VALUE...]
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmIcomfBD;

class Program
{
	static void Main(string[] args)
	{
		KNmIcomf kn = new KNmIcomf();
		try
		{
			kn.Set_Appserver(args[0], args[1]);
			object datos;
			string error;
			int r = kn.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
			Console.WriteLine("ProgramLogin: " + r + " " + Texto(datos) + " " + error);
			if (r != 1)
			{
				Console.WriteLine("BuscarFechaServidor: " + kn.BuscarFechaServidor());
				object valores = args.Length > 4 ? args.Skip(4).ToArray<object>() : (object)DBNull.Value;
				r = kn.Generic(valores, out datos);
				Console.WriteLine("Generic: " + r + " " + Texto(datos));
			}
		}
		catch (COMException e)
		{
			Console.WriteLine("COM error: " + e.Message);
		}
		finally
		{
			kn.Dispose();
		}
	}

	static string Texto(object datos)
	{
		object[] arreglo = datos as object[];
		return arreglo == null ? Convert.ToString(datos) : "[" + string.Join(", ", arreglo) + "]";
	}
}

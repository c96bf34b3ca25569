/*
 * Runs KNmIcomf against a Servidor on the loopback address and checks that each call's result, out
 * and ref values come back as the server's Sesion produced them. xUnit builds one ServidorFixture
 * per test class and shares it across that class's tests, so one server, its session counter and
 * its provider store serve every test here. Tests take a client from Nuevo, or from Conectar when
 * the call needs a logged-in session. Server exceptions are expected to arrive as COMException
 * carrying the fault text, and SinTiempo reaches the client's private channel field by reflection
 * to force a timeout.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KNmIcomfBD;
using Xunit;

namespace KNmIcomfBD.Tests
{
	public class ServidorFixture : IDisposable
	{
		/// <summary>
		/// Port 0 lets Start take a free port and store it in Servidor.Port, which Nuevo reads
		/// afterwards.
		/// </summary>
		public readonly Servidor Servidor = new Servidor(0);

		public ServidorFixture()
		{
			Servidor.Start();
		}

		public void Dispose()
		{
			Servidor.Stop();
		}

		/// <summary>A KNmIcomf joined to the stand-in, as the COM client creates it.</summary>
		public KNmIcomf Nuevo()
		{
			KNmIcomf kn = new KNmIcomf();
			kn.Set_Appserver("127.0.0.1", Servidor.Port.ToString());
			return kn;
		}

		/// <summary>A KNmIcomf joined to the stand-in and logged in.</summary>
		public KNmIcomf Conectar()
		{
			KNmIcomf kn = Nuevo();
			object datos;
			string error;
			// The server's ProgramLogin returns 0 for any non-empty user and password; a failure
			// here fails the calling test before its own checks.
			Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
			return kn;
		}

		/// <summary>Gives the channel of kn a timeout that no reply can meet, as a slow server would.</summary>
		public static void SinTiempo(KNmIcomf kn)
		{
			((IContextChannel)typeof(KNmIcomf).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kn)).OperationTimeout = TimeSpan.FromTicks(1);
		}
	}

	public class KNmIcomfTests : IClassFixture<ServidorFixture>
	{
		readonly ServidorFixture f;

		public KNmIcomfTests(ServidorFixture f)
		{
			this.f = f;
		}

		[Fact]
		public void LoginDevuelveLosDatosDelServidor()
		{
			KNmIcomf kn = f.Nuevo();
			object datos;
			string error;
			Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
			Assert.Equal("ana", ((object[])datos)[0]);
			// The second item is the server-wide login counter, whose value depends on how many
			// logins ran earlier, so only its type is checked.
			Assert.IsType<int>(((object[])datos)[1]);
			Assert.Equal("", error);
		}

		[Fact]
		public void LoginRechazadoDevuelveUnoYSinServidorCero()
		{
			KNmIcomf kn = f.Nuevo();
			object datos;
			string error;
			Assert.Equal(1, kn.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
			Assert.Equal("Empty password", error);

			// Binding port 0 gives a free port, which is released at once so the login below aims
			// at a port with no listener.
			TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
			kn.Set_Appserver("127.0.0.1", puerto.ToString());
			// With no server the call is expected to give 0, with 0 in datos and the connection
			// error in error, so a caller must check error and not the result alone.
			Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
			Assert.Equal(0, datos);
			Assert.Contains("Could not connect", error);
		}

		[Fact]
		public void UnaLlamadaSinLoginEsUnErrorCOM()
		{
			KNmIcomf kn = f.Nuevo();
			// Responder throws for any operation but ProgramLogin on a session not logged in, and
			// the exception message becomes the fault reason the COMException should carry.
			Assert.Contains("not logged in", Assert.Throws<COMException>(() => kn.GenerarRMT(new object[] { 1 })).Message);
		}

		[Fact]
		public void GenericDevuelveResultadoYDatos()
		{
			object datos;
			Assert.Equal(2, f.Conectar().Generic(new object[] { "a", 7 }, out datos));
			Assert.Equal(new object[] { "a", 7 }, datos);
		}

		[Fact]
		public void DBNullSeEnviaComoArregloConCadenaVacia()
		{
			KNmIcomf kn = f.Conectar();
			object datos;
			// DBNull is expected to reach the server as a one-item array holding "", so Generic
			// returns 1 and both calls echo that array.
			Assert.Equal(1, kn.Generic(DBNull.Value, out datos));
			Assert.Equal(new object[] { "" }, datos);
			Assert.Equal(new object[] { "" }, kn.AS_DataRequest("p", DBNull.Value));
		}

		[Fact]
		public void BuscarFechaServidorDevuelveElRelojDelServidor()
		{
			// The server answers DateTime.Now on the same machine, so a minute either side covers
			// the round trip.
			Assert.InRange(f.Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void ActualizarSalidasLlegaAlServidor()
		{
			KNmIcomf kn = f.Conectar();
			kn.ActualizarSalidas("P01");
			// "" makes the server throw ArgumentException, whose message is expected to be the
			// whole COMException message.
			Assert.Equal("Empty program code", Assert.Throws<COMException>(() => kn.ActualizarSalidas("")).Message);
		}

		[Fact]
		public void BuscarPathProgramaArregloDaUnaRutaPorPrograma()
		{
			object datos;
			f.Conectar().BuscarPathProgramaArreglo(new object[] { "nomina", "rrhh" }, "c:", "A", "ana", out datos);
			// Each program gives params, user type, user code and program joined by "/": "c:",
			// "A", "ana", "nomina" make "c:/A/ana/nomina".
			Assert.Equal(new object[] { "c:/A/ana/nomina", "c:/A/ana/rrhh" }, datos);
		}

		[Fact]
		public void GenerarRMTDevuelveElResultado()
		{
			Assert.Equal(3, f.Conectar().GenerarRMT(new object[] { 1, 2, 3 }));
		}

		[Fact]
		public void AsignaEmpresaLlegaAlServidor()
		{
			KNmIcomf kn = f.Conectar();
			kn.AsignaEmpresa(new object[] { "E01" });
			Assert.Equal("Empty company", Assert.Throws<COMException>(() => kn.AsignaEmpresa(new object[0])).Message);
		}

		[Fact]
		public void EjecutarSQLDevuelveResultadoYDatos()
		{
			object datos;
			string error;
			// EjecutarSQL runs Generic with error "", so one statement gives 1 and is echoed.
			Assert.Equal(1, f.Conectar().EjecutarSQL(new object[] { "select 1" }, out datos, out error));
			Assert.Equal(new object[] { "select 1" }, datos);
			Assert.Equal("", error);

			// A timed-out statement may already run on the server, so it is not sent again.
			KNmIcomf kn = f.Conectar();
			// A one-tick timeout should fail the call with a COMException whose message begins
			// with the timeout exception's type name.
			ServidorFixture.SinTiempo(kn);
			Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => kn.EjecutarSQL(new object[] { "insert" }, out datos, out error)).Message);
		}

		[Fact]
		public void ProcesarDevuelveResultadoYDatos()
		{
			object datos;
			string error;
			// Procesar and Progreso both run EjecutarSQL on the server, so the result is the item
			// count.
			Assert.Equal(2, f.Conectar().Procesar(new object[] { "a", "b" }, out datos, out error));
			Assert.Equal(new object[] { "a", "b" }, datos);
		}

		[Fact]
		public void ProgresoDevuelveResultadoYDatos()
		{
			object datos;
			string error;
			Assert.Equal(1, f.Conectar().Progreso(new object[] { 50 }, out datos, out error));
			Assert.Equal(new object[] { 50 }, datos);
		}

		[Fact]
		public void ApplyUpdatesGuardaLoQueGetRecordsYGetProviderNamesDevuelven()
		{
			KNmIcomf kn = f.Conectar();
			object owner = "o";
			int errores, registros;
			// The server stores the delta under the provider name and returns null, which is
			// expected back as DBNull.Value.
			Assert.Equal(DBNull.Value, kn.AS_ApplyUpdates("clientes", new object[] { 1, "x" }, 0, out errores, ref owner));
			Assert.Equal(0, errores);

			object parametros = DBNull.Value;
			// The stored delta comes back with RecsOut 1, and the ref parameter sent as DBNull is
			// expected back as "".
			Assert.Equal(new object[] { 1, "x" }, kn.AS_GetRecords("clientes", -1, out registros, 0, null, ref parametros, ref owner));
			Assert.Equal(1, registros);
			Assert.Equal("", parametros);
			// Proveedores belongs to the server and outlives each session, so other tests may have
			// added names and only membership is checked.
			Assert.Contains("clientes", ((string)kn.AS_GetProviderNames()).Split(','));

			// A timed-out delta may already be applied on the server, so it is not sent again.
			ServidorFixture.SinTiempo(kn);
			Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(() => kn.AS_ApplyUpdates("clientes", new object[] { 2 }, 0, out errores, ref owner)).Message);
		}

		[Fact]
		public void DataRequestDevuelveLaRespuesta()
		{
			Assert.Equal(new object[] { 1, 2 }, f.Conectar().AS_DataRequest("p", new object[] { 1, 2 }));
		}

		[Fact]
		public void GetParamsDevuelveLaRespuesta()
		{
			object owner = "dueno";
			Assert.Equal("dueno", f.Conectar().AS_GetParams("p", ref owner));
		}

		[Fact]
		public void RowRequestDevuelveLaRespuesta()
		{
			object owner = null;
			Assert.Equal("fila", f.Conectar().AS_RowRequest("p", "fila", 1, ref owner));
		}

		[Fact]
		public void ExecuteDevuelveLaRespuesta()
		{
			object parametros = new object[] { 1 };
			object owner = null;
			f.Conectar().AS_Execute("p", "borrar", ref parametros, ref owner);
			// AS_Execute puts the command text into the ref owner data, which is expected back at
			// the caller.
			Assert.Equal("borrar", owner);
		}

		[Fact]
		public void DisposeTerminaLaSesion()
		{
			KNmIcomf kn = f.Conectar();
			// The server decrements the count before writing its end record back, so a Dispose
			// that waits for that reply sees exactly one fewer session.
			int abiertas = f.Servidor.SesionesAbiertas;
			kn.Dispose();
			Assert.Equal(abiertas - 1, f.Servidor.SesionesAbiertas);
		}
	}
}

/*
 * Checks how KNmIcomf behaves when its session is lost: each call is made on a client whose server
 * was stopped and started again on the same port after login. Some calls are expected to log in
 * again and return their result, others to report the drop, and a stored rejected login is
 * expected to fail the reconnect.
 */
using System;
using System.Runtime.InteropServices;
using KNmIcomfBD;
using Xunit;

namespace KNmIcomfBD.Tests
{
	/// <summary>Each case drops every session by stopping the stand-in and starting it again.</summary>
	public class ReconexionTests : IClassFixture<ServidorFixture>
	{
		readonly ServidorFixture f;

		public ReconexionTests(ServidorFixture f)
		{
			this.f = f;
		}

		/// <summary>
		/// Stop closes every connection and Start listens again on the kept Port, so the old
		/// address still answers, but with a new session that is not logged in.
		/// </summary>
		KNmIcomf ConectarYCaer()
		{
			KNmIcomf kn = f.Conectar();
			f.Servidor.Stop();
			f.Servidor.Start();
			return kn;
		}

		[Fact]
		public void LasLlamadasQueReintentanVuelvenAEntrarYDevuelvenElResultado()
		{
			object datos, parametros = DBNull.Value, owner = null;
			string error;
			int registros;
			Assert.Equal(1, ConectarYCaer().EjecutarSQL(new object[] { "select 1" }, out datos, out error));
			Assert.Equal(new object[] { "select 1" }, datos);
			Assert.Equal(2, ConectarYCaer().Progreso(new object[] { 1, 2 }, out datos, out error));
			ConectarYCaer().AS_GetRecords("nada", -1, out registros, 0, "", ref parametros, ref owner);
			Assert.Equal(0, registros);
		}

		[Fact]
		public void LasLlamadasQueNoReintentanInformanLaCaida()
		{
			object datos, parametros = null, owner = null;
			string error;
			Assert.EndsWith("por favor ingrese nuevamente", Assert.Throws<COMException>(() => ConectarYCaer().Generic(new object[] { 1 }, out datos)).Message);
			// Procesar is expected to report the drop through a 0 result and a non-empty error
			// rather than by throwing.
			Assert.Equal(0, ConectarYCaer().Procesar(new object[] { 1 }, out datos, out error));
			Assert.NotEmpty(error);
			Assert.Throws<COMException>(() => ConectarYCaer().AS_Execute("p", "x", ref parametros, ref owner));
		}

		[Fact]
		public void UnLoginRechazadoAlReconectarEsUnErrorCOM()
		{
			KNmIcomf kn = f.Conectar();
			object datos;
			string error;
			Assert.Equal(1, kn.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
			// The last login sent used an empty password, so the reconnect is expected to repeat
			// it and surface its error as a COMException.
			f.Servidor.Stop();
			f.Servidor.Start();
			Assert.Equal("Empty password", Assert.Throws<COMException>(() => kn.EjecutarSQL(new object[] { 1 }, out datos, out error)).Message);
		}
	}
}

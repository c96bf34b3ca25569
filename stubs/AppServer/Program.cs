// Stand-in for the application server, which can't be had here. It is not the real service: it
// speaks net.tcp as NetTcpBinding(SecurityMode.None) does, on 127.0.0.1, answers the contract in
// src/ServiceReference with plain behaviour, and keeps one login per connection (session).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using KNmIcomfBD.ServiceReference;

namespace AppServer
{
	public class Program
	{
		public static void Main(string[] args)
		{
			Servidor servidor = new Servidor(int.Parse(args[0]));
			servidor.Start();
			Console.WriteLine("Stand-in server listening on net.tcp://127.0.0.1:" + servidor.Port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}

	public class Servidor
	{
		const string Ns = "http://kactus";
		static readonly BufferManager Buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
		internal readonly ConcurrentDictionary<string, object> Proveedores = new ConcurrentDictionary<string, object>();
		readonly List<TcpClient> conexiones = new List<TcpClient>();
		TcpListener listener;
		internal int UltimaSesion;
		int sesionesAbiertas;

		public Servidor(int port)
		{
			Port = port;
		}

		/// <summary>The port listened on; a port of 0 becomes a free one at Start, kept for a restart.</summary>
		public int Port { get; private set; }

		/// <summary>Sessions begun and not yet ended by the client or by a dropped connection.</summary>
		public int SesionesAbiertas { get { return sesionesAbiertas; } }

		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, Port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			TcpListener l = listener;
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient c;
					try { c = await l.AcceptTcpClientAsync(); }
					catch (Exception) { return; }
					lock (conexiones)
						conexiones.Add(c);
					new Thread(() => Atender(c)) { IsBackground = true }.Start();
				}
			});
		}

		/// <summary>Stops listening and drops every open connection, and with it every session.</summary>
		public void Stop()
		{
			listener.Stop();
			lock (conexiones)
			{
				foreach (TcpClient c in conexiones)
					c.Close();
				conexiones.Clear();
			}
		}

		void Atender(TcpClient c)
		{
			Stream s = c.GetStream();
			MessageEncoder encoder = null;
			Sesion sesion = null;
			try
			{
				while (true)
				{
					switch (Leer(s))
					{
						case 0x00: Leer(s); Leer(s); break;                       // version
						case 0x01: case 0x03: Leer(s); break;                     // mode, known encoding
						// The via and the encoding records are read and dropped, so this server
						// takes any address and any encoding and always decodes with the binary
						// session encoder, whereas a WCF net.tcp listener checks both and answers
						// a mismatch with a fault record.
						case 0x02: case 0x04: Leer(s, Tamano(s)); break;          // via, extensible encoding
						case 0x0C:                                                // preamble end
							encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
							sesion = new Sesion(this);
							Interlocked.Increment(ref sesionesAbiertas);
							s.WriteByte(0x0B);
							break;
						case 0x06:                                                // sized envelope
							Message pedido = encoder.ReadMessage(new ArraySegment<byte>(Leer(s, Tamano(s))), Buffers);
							ArraySegment<byte> respuesta = encoder.WriteMessage(Responder(sesion, pedido), int.MaxValue, Buffers);
							s.WriteByte(0x06);
							for (uint n = (uint)respuesta.Count; ; n >>= 7)
							{
								s.WriteByte((byte)(n > 0x7F ? (n & 0x7F) | 0x80 : n));
								if (n <= 0x7F)
									break;
							}
							s.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
							break;
						case 0x07:                                                // end
							Interlocked.Decrement(ref sesionesAbiertas);
							sesion = null;
							s.WriteByte(0x07);
							return;
						default:
							return;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (sesion != null)
					Interlocked.Decrement(ref sesionesAbiertas);
				c.Close();
			}
		}

		static int Leer(Stream s)
		{
			int b = s.ReadByte();
			if (b < 0)
				throw new EndOfStreamException();
			return b;
		}

		static byte[] Leer(Stream s, int tamano)
		{
			byte[] b = new byte[tamano];
			s.ReadExactly(b, 0, tamano);
			return b;
		}

		static int Tamano(Stream s)
		{
			int valor = 0;
			for (int desplazamiento = 0; ; desplazamiento += 7)
			{
				int b = Leer(s);
				valor |= (b & 0x7F) << desplazamiento;
				if ((b & 0x80) == 0)
					return valor;
			}
		}

		static DataContractSerializer Serializador(Type tipo, string nombre)
		{
			return new DataContractSerializer(tipo, nombre, Ns, new[] { typeof(object[]) });
		}

		static Message Responder(Sesion sesion, Message pedido)
		{
			string action = pedido.Headers.Action;
			string op = action.Substring(action.LastIndexOf('/') + 1);
			MethodInfo metodo = typeof(IAppServerService).GetMethod(op);
			ParameterInfo[] parametros = metodo.GetParameters();
			object[] args = new object[parametros.Length];
			XmlDictionaryReader r = pedido.GetReaderAtBodyContents();
			if (!r.IsEmptyElement)
			{
				r.ReadStartElement(op, Ns);
				while (r.IsStartElement())
				{
					ParameterInfo p = parametros.First(x => x.Name == r.LocalName);
					args[p.Position] = Serializador(p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType, p.Name).ReadObject(r);
				}
			}
			Message respuesta;
			try
			{
				if (op != "ProgramLogin" && !sesion.Logueado)
					throw new InvalidOperationException("Session not logged in: call ProgramLogin first");
				object resultado = metodo.Invoke(sesion, args);
				respuesta = Message.CreateMessage(pedido.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(op, parametros, metodo.ReturnType, resultado, args));
			}
			catch (Exception e)
			{
				respuesta = Message.CreateMessage(pedido.Version, FaultCode.CreateSenderFaultCode(new FaultCode("Error", Ns)), (e.InnerException ?? e).Message, "http://www.w3.org/2005/08/addressing/soap/fault");
			}
			respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
			return respuesta;
		}

		/// <summary>The body of a reply: the result, then the ref and out parameters in order.</summary>
		class Cuerpo : BodyWriter
		{
			readonly string op;
			readonly ParameterInfo[] parametros;
			readonly Type tipo;
			readonly object resultado;
			readonly object[] args;

			public Cuerpo(string op, ParameterInfo[] parametros, Type tipo, object resultado, object[] args) : base(true)
			{
				this.op = op;
				this.parametros = parametros;
				this.tipo = tipo;
				this.resultado = resultado;
				this.args = args;
			}

			protected override void OnWriteBodyContents(XmlDictionaryWriter w)
			{
				w.WriteStartElement(op + "Response", Ns);
				if (tipo != typeof(void))
					Serializador(tipo, op + "Result").WriteObject(w, resultado);
				foreach (ParameterInfo p in parametros.Where(x => x.ParameterType.IsByRef))
					Serializador(p.ParameterType.GetElementType(), p.Name).WriteObject(w, args[p.Position]);
				w.WriteEndElement();
			}
		}
	}

	/// <summary>What one session of the stand-in answers.</summary>
	class Sesion : IAppServerService
	{
		readonly Servidor servidor;
		public bool Logueado;

		public Sesion(Servidor servidor)
		{
			this.servidor = servidor;
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			string usuario = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
			string clave = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
			pDataOUT = null;
			pStError = usuario == "" ? "Empty user" : clave == "" ? "Empty password" : "";
			if (pStError != "")
				return 1;
			Logueado = true;
			pDataOUT = new object[] { usuario, Interlocked.Increment(ref servidor.UltimaSesion) };
			return 0;
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			pDataOUT = pDataIN;
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			if (string.IsNullOrEmpty(pStCodProg))
				throw new ArgumentException("Empty program code");
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			pDataOUT = pArrPrograma.Select(p => (object)string.Join("/", pStParams, pStTipUsua, pStCodUsua, p)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			return pDataIN.Length;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			if (pDataIN == null || pDataIN.Length == 0)
				throw new ArgumentException("Empty company");
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			pStError = "";
			return Generic(pDataIN, out pDataOUT);
		}

		public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
		{
			return EjecutarSQL(pDataIn, out pDataOut, out pStError);
		}

		public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
		{
			return EjecutarSQL(pDataIn, out pDataOut, out pStError);
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			servidor.Proveedores[ProviderName] = Delta;
			ErrorCount = 0;
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			object datos;
			RecsOut = servidor.Proveedores.TryGetValue(ProviderName, out datos) ? 1 : 0;
			return datos;
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			return Data;
		}

		public object AS_GetProviderNames()
		{
			return string.Join(",", servidor.Proveedores.Keys.OrderBy(k => k));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			return OwnerData;
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			return Row;
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			OwnerData = CommandText;
		}
	}
}

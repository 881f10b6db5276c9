// Stand-in for the Kactus application server's service IKNmPsegeWCF (the maker's own server, which can't be had):
// a plain ServiceHost on net.tcp://localhost:PORT/KNmPsegeWCF, run with mono, that answers each call from its own input.
// Mono's WCF formatter ignores the contract's known types, so the endpoint takes and returns Message and
// reads and writes each parameter of the IKNmPsegeWCF method itself.
using KNmPsegeBD.ServiceReference;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

namespace KNmPsegeWCF
{
    [ServiceContract(Namespace = Servidor.Ns, SessionMode = SessionMode.Required)]
    public interface IMensajes
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Procesar(Message peticion);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servidor : IMensajes, IKNmPsegeWCF
    {
        public const string Ns = "http://kactus";
        static readonly ConcurrentDictionary<string, object> datos = new ConcurrentDictionary<string, object>();
        static readonly ConcurrentDictionary<string, object> parametros = new ConcurrentDictionary<string, object>();
        string usuario;
        object empresa;

        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IMensajes), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/KNmPsegeWCF");
            host.Open();
            Console.WriteLine("Escuchando en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        public Message Procesar(Message peticion)
        {
            string accion = peticion.Headers.Action;
            string op = accion.Substring(accion.LastIndexOf('/') + 1);
            MethodInfo metodo = typeof(IKNmPsegeWCF).GetMethod(op);
            ParameterInfo[] pars = metodo.GetParameters();
            object[] args = new object[pars.Length];
            XmlDictionaryReader lector = peticion.GetReaderAtBodyContents();
            lector.ReadStartElement(op, Ns);
            while (lector.IsStartElement())
            {
                ParameterInfo par = pars.First(p => p.Name == lector.LocalName);
                Type tipo = par.ParameterType.IsByRef ? par.ParameterType.GetElementType() : par.ParameterType;
                args[par.Position] = Serializador(tipo, par.Name).ReadObject(lector);
            }
            object resultado;
            try
            {
                if (op != "ProgramLogin" && usuario == null) throw new Exception("Sesión no iniciada");
                resultado = metodo.Invoke(this, args);
            }
            catch (Exception ex)
            {
                // Mono sends no reply for a FaultException thrown here: the fault is built by hand
                return Message.CreateMessage(peticion.Version, MessageFault.CreateFault(new FaultCode("Sender"), (ex.InnerException ?? ex).Message), accion + "Fault");
            }
            return Message.CreateMessage(peticion.Version, accion + "Response", new Cuerpo(escritor =>
            {
                escritor.WriteStartElement(op + "Response", Ns);
                if (metodo.ReturnType != typeof(void)) Serializador(metodo.ReturnType, op + "Result").WriteObject(escritor, resultado);
                foreach (ParameterInfo par in pars.Where(p => p.ParameterType.IsByRef))
                    Serializador(par.ParameterType.GetElementType(), par.Name).WriteObject(escritor, args[par.Position]);
                escritor.WriteEndElement();
            }));
        }

        class Cuerpo : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escribir(escritor);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length < 2 || pDataIN.Take(2).Any(d => Convert.ToString(d) == ""))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("salida " + usuario + " " + pStCodProg);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sentencia = Convert.ToString(pDataIN[0]);
            if (sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            if (sentencia.StartsWith("waitfor delay ")) Thread.Sleep(TimeSpan.Parse(sentencia.Substring(14).Trim('\'')));
            pDataOUT = new object[] { sentencia, empresa };
            pStError = "";
            return 0;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            if (pDataIN.Length == 0) throw new Exception("Sin datos para el RMT");
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            datos[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object dato;
            if (!datos.TryGetValue(ProviderName, out dato)) throw new Exception("Proveedor desconocido: " + ProviderName);
            RecsOut = dato is object[] ? ((object[])dato).Length : 1;
            return dato;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(";", datos.Keys.OrderBy(n => n, StringComparer.Ordinal));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            parametros[ProviderName] = Params;
            OwnerData = CommandText;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object parametro;
            parametros.TryGetValue(ProviderName, out parametro);
            return parametro;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            OwnerData = RequestType;
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }
    }
}

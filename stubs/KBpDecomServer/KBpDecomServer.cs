// Stand-in for the application server that implements IKBpDecomWCF. It is not the real server: it
// keeps no database and answers each call from what the call brings, so that KBpDecom can be run and
// tested. Start: mono KBpDecomServer.exe PORT [PROVIDER ...]; it listens on
// net.tcp://127.0.0.1:PORT/KBpDecomWCF until it is stopped.
using System;
using System.Collections;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBpDecomBD.ServiceReference;

namespace KBpDecomServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBpDecomService : IKBpDecomWCF
    {
        /// <summary>
        /// The provider names given on the command line.
        /// </summary>
        public static string[] Proveedores = new string[0];

        private string usuario;

        public static void Main(string[] args)
        {
            Proveedores = args.Skip(1).ToArray();
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("KBpDecomServer listo en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            var host = new ServiceHost(typeof(KBpDecomService));
            host.AddServiceEndpoint(typeof(IKBpDecomWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + puerto + "/KBpDecomWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// Prints the call and returns it as text. Every operation but ProgramLogin needs a
        /// logged-in session.
        /// </summary>
        private string Registrar(string operacion, params object[] valores)
        {
            string texto = operacion + "(" + string.Join(", ", valores.Select(Texto)) + ")";
            Console.WriteLine("[" + usuario + "] " + texto);
            if (usuario == null && operacion != "ProgramLogin")
                throw new FaultException("Debe ingresar (ProgramLogin) antes de llamar a " + operacion);
            return texto;
        }

        private static string Texto(object valor)
        {
            if (valor == null)
                return "null";
            if (valor is IEnumerable && !(valor is string))
                return "[" + string.Join(", ", ((IEnumerable)valor).Cast<object>().Select(Texto)) + "]";
            return valor.ToString();
        }

        /// <summary>
        /// Registers the call and answers with its name followed by the values it received.
        /// </summary>
        private object[] Respuesta(string operacion, object[] datos)
        {
            Registrar(operacion, datos);
            return new object[] { operacion }.Concat(datos).ToArray();
        }

        /// <summary>
        /// Registers an AS_ call and returns it as text, after checking that its provider is known.
        /// </summary>
        private string Proveedor(string operacion, string ProviderName, params object[] valores)
        {
            string texto = Registrar(operacion, new object[] { ProviderName }.Concat(valores).ToArray());
            if (!Proveedores.Contains(ProviderName))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return texto;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Registrar("ProgramLogin", user);
            string clave = pDataIN != null && pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            pDataOUT = null;
            pStError = user == "" ? "Falta el usuario" : clave == "" ? "Falta la clave" : "";
            if (pStError != "")
                return 1;
            usuario = user;
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Proveedor("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return Proveedor("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Proveedor("AS_DataRequest", ProviderName, (object)Data);
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            return string.Join(",", Proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Proveedor("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Proveedor("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Proveedor("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Respuesta("Generic", pDataIN);
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Respuesta("BuscarPathProgramaArreglo", new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Proceso("EjecutarSQL", pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Proceso("Procesar", pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Proceso("Progreso", pDataIn, out pDataOut, out pStError);
        }

        private int Proceso(string operacion, object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = Respuesta(operacion, pDataIn);
            pStError = "";
            return pDataIn.Length;
        }
    }
}

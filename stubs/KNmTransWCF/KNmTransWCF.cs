// Stand-in for the Kactus application server KNmTransWCF (an ERP back end over a database, not
// rebuilt here): it serves the contract IKNmTransWCF with answers computed from what it is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmTransBD.ServiceReference;

namespace KNmTransWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmTransWCF : IKNmTransWCF
    {
        #region Variables
        // Lo que atendió el servidor: operación y entradas
        public static readonly List<string> Llamadas = new List<string>();
        // Proveedores en memoria, compartidos por todas las sesiones
        private static readonly Dictionary<string, List<object>> Registros = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();

        private bool sesionIniciada;
        private object empresa;
        #endregion

        #region Host
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KNmTransWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmTransWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNmTransWCF");
            ServiceWrapper<IKNmTransWCF>.ConocerArreglos(endpoint);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int puerto = int.Parse(args[0]);
            using (Abrir(puerto))
            {
                Console.WriteLine("KNmTransWCF escucha en net.tcp://localhost:" + puerto + "/KNmTransWCF");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        private void Atender(string operacion, params object[] entradas)
        {
            string linea = operacion + "(" + string.Join(", ", entradas.Select(Texto)) + ")";
            lock (Llamadas)
            {
                Llamadas.Add(linea);
            }
            Console.WriteLine(linea);
            if (!sesionIniciada && operacion != "ProgramLogin" && operacion != "BuscarFechaServidor")
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
        }
        #endregion

        #region AppServerMethods
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Atender("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (Registros)
            {
                if (!Registros.ContainsKey(ProviderName))
                {
                    Registros[ProviderName] = new List<object>();
                }
                Registros[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Atender("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] filas;
            lock (Registros)
            {
                List<object> lista;
                filas = Registros.TryGetValue(ProviderName, out lista) ? lista.ToArray() : new object[0];
            }
            if (Count >= 0)
            {
                filas = filas.Take(Count).ToArray();
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Atender("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Atender("AS_GetProviderNames");
            lock (Registros)
            {
                return Registros.Keys.Union(Parametros.Keys).OrderBy(n => n, StringComparer.Ordinal).ToArray<object>();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Atender("AS_GetParams", ProviderName, OwnerData);
            lock (Registros)
            {
                object parametros;
                return Parametros.TryGetValue(ProviderName, out parametros) ? parametros : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Atender("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Atender("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (Registros)
            {
                Parametros[ProviderName] = Params;
            }
        }
        #endregion

        #region Methods
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Atender("ProgramLogin", (object)pDataIN);
            pDataOUT = null;
            pStError = null;
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            sesionIniciada = true;
            pDataOUT = new object[] { pDataIN[0] };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Atender("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Atender("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Atender("ActualizarSalidas", pStCodProg);
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Código de programa vacío");
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Atender("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Atender("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Atender("AsignaEmpresa", (object)pDataIN);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Atender("EjecutarSQL", (object)pDataIN);
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0] };
            return 0;
        }
        #endregion
    }
}

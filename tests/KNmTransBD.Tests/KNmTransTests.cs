/*
 * Runs xUnit tests against the KNmTransWCF stub, which is hosted on a free loopback port when the
 * class is first used. Each test builds a KNmTrans and points it at the stub with Set_Appserver,
 * usually logging in through Conectar. It then checks the returned values or the call text the
 * stub recorded in its static Llamadas list. Tests that stop a server open their own host on a
 * fresh port, so the shared Host keeps serving the others. Server faults are expected to reach the
 * caller as COMException carrying the fault text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;
using Servidor = KNmTransWCF.KNmTransWCF;

namespace KNmTransBD.Tests
{
    // Cada prueba hace lo que el cliente Delphi: new KNmTrans(), Set_Appserver, ProgramLogin, y la llamada del trabajo.
    public class KNmTransTests
    {
        private static readonly int Puerto = PuertoLibre();
        /// <summary>
        /// Static initializers run in textual order, so Puerto is already set when Abrir uses it.
        /// </summary>
        private static readonly ServiceHost Host = Servidor.Abrir(Puerto);

        private static int PuertoLibre()
        {
            // Port 0 makes the system choose a free port; the listener is stopped at once so the
            // server host can bind that port.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        /// <summary>
        /// A puerto of 0 means the shared Host; any other value targets a host the test opened
        /// itself. Login must return 0, so a failed login fails the calling test at once.
        /// </summary>
        private static KNmTrans Conectar(int puerto = 0)
        {
            KNmTrans trans = new KNmTrans();
            trans.Set_Appserver("localhost", (puerto == 0 ? Puerto : puerto).ToString());
            object dataOut;
            string error;
            Assert.Equal(0, trans.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return trans;
        }

        /// <summary>
        /// Takes the same lock the stub takes when appending. The entry read is whatever was
        /// recorded last, and an empty list would throw ArgumentOutOfRangeException.
        /// </summary>
        private static string UltimaLlamada()
        {
            lock (Servidor.Llamadas)
            {
                return Servidor.Llamadas[Servidor.Llamadas.Count - 1];
            }
        }

        [Fact]
        public void Set_Appserver_abre_la_sesion_y_BuscarFechaServidor_responde()
        {
            // There is no login here, because BuscarFechaServidor is one of the two operations the
            // stub answers without a session.
            KNmTrans trans = new KNmTrans();
            trans.Set_Appserver("localhost", Puerto.ToString());
            Assert.InRange(trans.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramLogin_responde_0_o_1_con_el_texto_del_servidor()
        {
            KNmTrans trans = new KNmTrans();
            trans.Set_Appserver("localhost", Puerto.ToString());
            object dataOut;
            string error;
            Assert.Equal(0, trans.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            // An empty password makes the stub answer 1 with its error text, which must come back
            // unchanged in error.
            Assert.Equal(1, trans.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave vacíos", error);

            // Un servidor que corta la conexión: error de comunicación, no éxito
            TcpListener corta = new TcpListener(IPAddress.Loopback, 0);
            corta.Start();
            // Accepts one connection and closes it immediately, so the client meets a dropped
            // connection rather than a refused one.
            corta.BeginAcceptTcpClient(r => corta.EndAcceptTcpClient(r).Close(), null);
            trans.Set_Appserver("localhost", ((IPEndPoint)corta.LocalEndpoint).Port.ToString());
            // The broken connection must be reported as result 1, not thrown.
            Assert.Equal(1, trans.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            corta.Stop();
        }

        [Fact]
        public void AS_Execute_guarda_los_params_que_AS_GetParams_y_AS_GetProviderNames_ven()
        {
            KNmTrans trans = Conectar();
            object parametros = new object[] { 1, "a" };
            object ownerData = "od";
            // Both providers get the same params; ownerData travels by ref and must come back as
            // sent.
            trans.AS_Execute("zeta", "UPDATE", ref parametros, ref ownerData);
            trans.AS_Execute("alfa", "UPDATE", ref parametros, ref ownerData);
            Assert.Equal("od", ownerData);
            Assert.Equal(new object[] { 1, "a" }, trans.AS_GetParams("zeta", ref ownerData));
            object[] nombres = (object[])trans.AS_GetProviderNames();
            // The stub sorts names ordinally, so alfa comes before zeta even though zeta was
            // stored first; names stored by other tests may sit between them.
            Assert.True(Array.IndexOf(nombres, "alfa") < Array.IndexOf(nombres, "zeta"));
        }

        [Fact]
        public void AS_ApplyUpdates_y_AS_GetRecords_leen_lo_escrito()
        {
            KNmTrans trans = Conectar();
            int errores, recsOut;
            object ownerData = null;
            object delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // The stub returns null, and KNmTrans is expected to hand that back as DBNull.Value.
            Assert.Equal(DBNull.Value, trans.AS_ApplyUpdates("empleados", delta, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);

            object parametros = DBNull.Value;
            // Count 1 makes the stub Take only the first of the two stored rows.
            object filas = trans.AS_GetRecords("empleados", 1, out recsOut, 0, null, ref parametros, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "uno" } }, filas);
            Assert.Equal(1, recsOut);
            // Null CommandText and ownerData are recorded as empty text. The DBNull params show as
            // [], meaning they reached the server as an empty object[].
            Assert.Equal("AS_GetRecords(empleados, 1, 0, , [], )", UltimaLlamada());

            // A scalar param arrives as the one-item array [5]. Count -1 skips the Take, so both
            // stored rows are counted.
            parametros = 5;
            trans.AS_GetRecords("empleados", -1, out recsOut, 0, "SELECT", ref parametros, ref ownerData);
            Assert.Equal(2, recsOut);
            Assert.Equal("AS_GetRecords(empleados, -1, 0, SELECT, [5], )", UltimaLlamada());
        }

        [Fact]
        public void AS_DataRequest_y_AS_RowRequest_devuelven_lo_pedido()
        {
            KNmTrans trans = Conectar();
            // DBNull data reaches the stub as the one-item array {""}, which it echoes.
            Assert.Equal(new object[] { "" }, trans.AS_DataRequest("empleados", DBNull.Value));
            Assert.Equal(new object[] { "x", 1 }, trans.AS_DataRequest("empleados", new object[] { "x", 1 }));
            object ownerData = 7;
            Assert.Equal("fila", trans.AS_RowRequest("empleados", "fila", 0, ref ownerData));
            Assert.Equal(7, ownerData);
        }

        [Fact]
        public void Generic_envia_DBNull_como_cadena_vacia()
        {
            KNmTrans trans = Conectar();
            object dataOut;
            // The stub returns the array length, so DBNull sent as {""} gives 1.
            Assert.Equal(1, trans.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Equal(2, trans.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, dataOut);
        }

        [Fact]
        public void Llamadas_de_programa_llegan_al_servidor()
        {
            KNmTrans trans = Conectar();
            trans.ActualizarSalidas("KNm001");
            Assert.Equal("ActualizarSalidas(KNm001)", UltimaLlamada());
            trans.AsignaEmpresa(new object[] { "01" });
            Assert.Equal("AsignaEmpresa([01])", UltimaLlamada());
            object paths;
            // The stub appends .exe to each program, giving one path per item.
            trans.BuscarPathProgramaArreglo(new object[] { "KNm001", "KNm002" }, "", "A", "ana", out paths);
            Assert.Equal(new object[] { "KNm001.exe", "KNm002.exe" }, paths);
            // GenerarRMT returns the item count of the array sent, here 3.
            Assert.Equal(3, trans.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_responde_0_o_1_con_el_texto_del_servidor()
        {
            KNmTrans trans = Conectar();
            object dataOut;
            string error;
            Assert.Equal(0, trans.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            // An empty statement makes the stub answer 1 with its error text.
            Assert.Equal(1, trans.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }

        [Fact]
        public void Fallas_del_servidor_llegan_como_COMException()
        {
            KNmTrans trans = new KNmTrans();
            trans.Set_Appserver("localhost", Puerto.ToString());
            // Without a login the stub faults every operation except ProgramLogin and
            // BuscarFechaServidor, and the COMException message must equal the fault text.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => trans.AS_GetProviderNames()).Message);
            // After a login, the empty program code fault must come through the same way.
            Assert.Equal("Código de programa vacío", Assert.Throws<COMException>(() => Conectar().ActualizarSalidas("")).Message);
        }

        [Fact]
        public void Sin_servidor_las_llamadas_sin_reintento_dan_el_mensaje_de_inactividad()
        {
            // This test uses its own host, so aborting it leaves the shared Host up.
            int puerto = PuertoLibre();
            ServiceHost host = Servidor.Abrir(puerto);
            KNmTrans trans = Conectar(puerto);
            host.Abort();
            // A call that is not retried must fail against the aborted host with the idle-time
            // message instead of reconnecting.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => trans.BuscarFechaServidor()).Message);
            trans.Dispose();
        }

        [Fact]
        public void AS_GetRecords_reconecta_e_inicia_sesion_de_nuevo()
        {
            int puerto = PuertoLibre();
            ServiceHost host = Servidor.Abrir(puerto);
            KNmTrans trans = Conectar(puerto);
            int recsOut;
            object parametros = DBNull.Value, ownerData = null;
            // Count 0 makes the stub return no rows, so only the recorded calls matter here.
            trans.AS_GetRecords("empleados", 0, out recsOut, 0, null, ref parametros, ref ownerData);
            host.Abort();
            // The reopened host listens on the same port with a fresh session that is not logged
            // in.
            host = Servidor.Abrir(puerto);
            trans.AS_GetRecords("empleados", 0, out recsOut, 0, null, ref parametros, ref ownerData);
            // The retried AS_GetRecords must first replay ProgramLogin with the first login's
            // credentials. That leaves the login second-to-last and the retried call last.
            Assert.Equal("ProgramLogin([ana, clave])", Servidor.Llamadas[Servidor.Llamadas.Count - 2]);
            host.Close();
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            KNmTrans trans = Conectar();
            trans.Dispose();
            // After Dispose, a call must fail as a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => trans.BuscarFechaServidor()).Message);
        }
    }
}

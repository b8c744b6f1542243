using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KBpDecomServer;
using Xunit;

namespace KBpDecomBD.Tests
{
    /// <summary>
    /// Hosts the stand-in server on a free loopback port for one test. Each test gets its own host:
    /// Mono's net.tcp listener can drop a new connection that arrives while an earlier session on the
    /// same listener is being closed.
    /// </summary>
    public class Servidor : IDisposable
    {
        public readonly int Puerto;
        private ServiceHost host;

        public Servidor()
        {
            // Binding port 0 lets the system pick a free loopback port. The listener is stopped at
            // once so that the service host can bind that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // Proveedores is static, so every host shares it. The provider tests depend on exactly
            // these two names: AS_GetProviderNames must give "Clientes,Pedidos", and "Nada" must
            // be refused.
            KBpDecomService.Proveedores = new[] { "Clientes", "Pedidos" };
            host = KBpDecomService.Abrir(Puerto);
        }

        /// <summary>
        /// The server goes away and comes back on the same port: open sessions are lost.
        /// </summary>
        public void Reiniciar()
        {
            // Abort drops the host without closing its sessions. The client keeps a channel whose
            // server session, and the user logged in on it, no longer exist.
            host.Abort();
            host = KBpDecomService.Abrir(Puerto);
        }

        public void Dispose()
        {
            host.Abort();
        }
    }

    public class KBpDecomTests : IDisposable
    {
        private readonly Servidor servidor = new Servidor();
        private readonly List<KBpDecom> clientes = new List<KBpDecom>();

        private KBpDecom Conectar()
        {
            var kbp = new KBpDecom();
            // Each client is kept here so that Dispose ends its session, including clients created
            // inside an assertion's lambda.
            clientes.Add(kbp);
            kbp.Set_Appserver("localhost:" + servidor.Puerto, "KBpDecomWCF");
            return kbp;
        }

        /// <summary>
        /// Ends the sessions of the test, as the COM client does when it releases the object, and
        /// then the server.
        /// </summary>
        public void Dispose()
        {
            clientes.ForEach(kbp => kbp.Dispose());
            servidor.Dispose();
        }

        private KBpDecom Ingresar()
        {
            var kbp = Conectar();
            object dataOut;
            string error;
            // The server refuses every other operation on a session until ProgramLogin has
            // succeeded on it.
            Assert.Equal(0, kbp.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            return kbp;
        }

        [Fact]
        public void ProgramLoginReturnsTheServersAnswer()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Conectar().ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Assert.IsType<DateTime>(((object[])dataOut)[1]);

            // An empty user fails before the password is looked at. The result is 1 and the
            // message explains why.
            Assert.Equal(1, Conectar().ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Falta el usuario", error);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersDate()
        {
            Assert.InRange(Ingresar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GenericSendsTheDataAndDBNullAsOneEmptyItem()
        {
            var kbp = Ingresar();
            object dataOut;
            Assert.Equal(2, kbp.Generic(new object[] { "a", 2 }, out dataOut));
            Assert.Equal(new object[] { "Generic", "a", 2 }, dataOut);
            // DBNull reaches the server as a single empty string, so the item count comes back as
            // 1.
            Assert.Equal(1, kbp.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "Generic", "" }, dataOut);
        }

        [Fact]
        public void EjecutarSQLReturnsTheServersAnswerAndSendsNoStatementTwice()
        {
            var kbp = Ingresar();
            object dataOut;
            string error;
            Assert.Equal(1, kbp.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "EjecutarSQL", "select 1" }, dataOut);
            Assert.Equal("", error);
            servidor.Reiniciar();
            // The session was lost and EjecutarSQL is not retried. The update is never sent, and
            // the caller gets the inactivity message.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => kbp.EjecutarSQL(new object[] { "update t" }, out dataOut, out error)).Message);
        }

        [Fact]
        public void ProcesarAndProgresoReturnTheServersAnswer()
        {
            var kbp = Ingresar();
            object dataOut;
            string error;
            Assert.Equal(2, kbp.Procesar(new object[] { "P1", 3 }, out dataOut, out error));
            Assert.Equal(new object[] { "Procesar", "P1", 3 }, dataOut);
            Assert.Equal(1, kbp.Progreso(new object[] { "P1" }, out dataOut, out error));
            Assert.Equal(new object[] { "Progreso", "P1" }, dataOut);
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsTheServersAnswer()
        {
            object dataOut;
            Ingresar().BuscarPathProgramaArreglo(new object[] { "NOM01" }, "p", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "BuscarPathProgramaArreglo", new object[] { "NOM01" }, "p", "A", "ana" }, dataOut);
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresaReachTheSession()
        {
            var kbp = Ingresar();
            var salida = new StringWriter();
            var consola = Console.Out;
            // Console.SetOut affects the whole process, so the original writer is put back in
            // finally. The server prints "[user] call", which shows that the call ran in the
            // logged-in session.
            Console.SetOut(salida);
            try
            {
                kbp.ActualizarSalidas("NOM01");
                kbp.AsignaEmpresa(new object[] { "EMP1" });
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Contains("[ana] ActualizarSalidas(NOM01)", salida.ToString());
            Assert.Contains("[ana] AsignaEmpresa(EMP1)", salida.ToString());
        }

        [Fact]
        public void GenerarRMTReturnsTheServersAnswer()
        {
            Assert.Equal(2, Ingresar().GenerarRMT(new object[] { "2026", "12" }));
        }

        [Fact]
        public void AS_GetProviderNamesReturnsTheProviders()
        {
            Assert.Equal("Clientes,Pedidos", Ingresar().AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecordsAndAS_GetParamsReturnTheServersAnswer()
        {
            var kbp = Ingresar();
            int recsOut;
            object parametros = new object[] { 1, "x" };
            object ownerData = "od";
            // Count -1 is passed through unchanged. RecsOut is the number of items in Params, here
            // 2.
            Assert.Equal("AS_GetRecords(Clientes, -1, 0, select, [1, x], od)", kbp.AS_GetRecords("Clientes", -1, out recsOut, 0, "select", ref parametros, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("AS_GetParams(Clientes, od)", kbp.AS_GetParams("Clientes", ref ownerData));
        }

        [Fact]
        public void AS_GetRecordsSendsEmptyCommandTextAndParamsAsOneItem()
        {
            var kbp = Ingresar();
            int recsOut;
            object ownerData = null;
            object parametros = 5;
            // A null CommandText is sent as an empty string, and a scalar Params is sent as a
            // one-item array. On return, parametros holds an empty string.
            Assert.Equal("AS_GetRecords(Clientes, 0, 0, , [5], null)", kbp.AS_GetRecords("Clientes", 0, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            kbp.AS_GetRecords("Clientes", 0, out recsOut, 0, null, ref parametros, ref ownerData);
            // DBNull in Params also counts as one item.
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void AS_ApplyUpdatesTurnsNullIntoDBNullAndSendsNoDeltaTwice()
        {
            var kbp = Ingresar();
            int errores;
            object ownerData = null;
            // The server answers null, and the client hands back DBNull.Value instead.
            Assert.Equal(DBNull.Value, kbp.AS_ApplyUpdates("Pedidos", new byte[] { 1, 2 }, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            servidor.Reiniciar();
            // After the restart the delta is not sent again. The call fails with the inactivity
            // message.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => kbp.AS_ApplyUpdates("Pedidos", new byte[] { 3 }, 0, out errores, ref ownerData)).Message);
        }

        [Fact]
        public void AS_DataRequestAS_RowRequestAndAS_ExecuteReachTheServer()
        {
            var kbp = Ingresar();
            object ownerData = null;
            // Byte arrays are printed as item lists, so [[7, 8]] is one byte array inside the Data
            // array.
            Assert.Equal("AS_DataRequest(Pedidos, [[7, 8]])", kbp.AS_DataRequest("Pedidos", new object[] { new byte[] { 7, 8 } }));
            Assert.Equal("AS_RowRequest(Pedidos, [9], 1, null)", kbp.AS_RowRequest("Pedidos", new byte[] { 9 }, 1, ref ownerData));
            object parametros = new byte[] { 4 };
            kbp.AS_Execute("Pedidos", "delete", ref parametros, ref ownerData);
            // AS_Execute returns its answer through the ref Params argument.
            Assert.Equal("AS_Execute(Pedidos, delete, [4], null)", parametros);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var kbp = Ingresar();
            kbp.Dispose();
            Assert.Throws<COMException>(() => kbp.BuscarFechaServidor());
        }

        [Fact]
        public void ServerFaultsBecomeCOMExceptions()
        {
            // Server faults reach the caller as COMException, and the fault text becomes the
            // message exactly.
            Assert.Contains("Debe ingresar", Assert.Throws<COMException>(() => Conectar().BuscarFechaServidor()).Message);
            object ownerData = null;
            Assert.Equal("Proveedor desconocido: Nada", Assert.Throws<COMException>(() => Ingresar().AS_GetParams("Nada", ref ownerData)).Message);
        }

        [Fact]
        public void RecoveringCallsLogInAgainAfterTheServerComesBack()
        {
            var kbp = Ingresar();
            object dataOut;
            string error;
            servidor.Reiniciar();
            int recsOut;
            object parametros = "p";
            object ownerData = null;
            // After the restart AS_GetRecords logs in again and repeats the call. A new session
            // without a login would otherwise be refused.
            Assert.StartsWith("AS_GetRecords(Clientes", (string)kbp.AS_GetRecords("Clientes", 0, out recsOut, 0, "", ref parametros, ref ownerData));
            servidor.Reiniciar();
            Assert.Equal(1, kbp.Progreso(new object[] { "P1" }, out dataOut, out error));
        }

        [Fact]
        public void OtherCallsReportInactivityAfterTheServerGoesAway()
        {
            var kbp = Ingresar();
            servidor.Reiniciar();
            object dataOut;
            // Generic and BuscarFechaServidor do not log in again. They report inactivity instead.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => kbp.Generic(new object[] { "a" }, out dataOut)).Message);
            kbp = Ingresar();
            servidor.Reiniciar();
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => kbp.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ProgramLoginWithTheServerGoneReturnsZeroAndTheError()
        {
            var kbp = Ingresar();
            servidor.Reiniciar();
            object dataOut;
            string error;
            // With the session gone, ProgramLogin still returns 0. The failure shows only in
            // error, with dataOut set to 0.
            Assert.Equal(0, kbp.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }
    }
}

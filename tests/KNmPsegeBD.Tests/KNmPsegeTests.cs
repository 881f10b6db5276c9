/*
 * Drives KNmPsege end to end against the server process that the Servidor fixture starts; xUnit
 * creates that fixture once and shares it across these tests, so whatever the server keeps in its
 * static dictionaries carries over between them. Most tests open a logged-in session through
 * Conectar. The timeout and lost-session tests start a server of their own because they stall or
 * restart it. Each assertion follows the server's echo logic back through the client: return
 * values, out and ref parameters, DBNull handling, and server failures surfacing as COMException.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KNmPsegeBD.Tests
{
    public class KNmPsegeTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;

        public KNmPsegeTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_AceptaYRechaza()
        {
            using KNmPsege psege = new KNmPsege();
            psege.Set_Appserver("localhost:" + servidor.Puerto, "KNmPsegeWCF");
            // The first login has an empty password, so the server answers 1 with its error text
            // and an empty array; the second login gives 0 and echoes only the user name back as
            // the out array.
            Assert.Equal(1, psege.ProgramLogin(new object[] { "ana", "" }, out object salida, out string error));
            Assert.Equal("Usuario o clave vacíos", error);
            Assert.Equal(0, psege.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(new object[] { "ana" }, (object[])salida);
        }

        [Fact]
        public void AS_ApplyUpdates_AS_GetRecords_AS_GetProviderNames()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            object dueno = null;
            // The server stores the Delta under "clientes" and returns null, which reaches the
            // caller as DBNull.Value; AS_GetRecords then reads that same entry, so the order of
            // these two calls matters.
            Assert.Same(DBNull.Value, psege.AS_ApplyUpdates("clientes", new object[] { "a", "b" }, 0, out _, ref dueno));
            object parametros = new object[] { "p" };
            // RecsOut comes back as 2 because the stored Delta is a two-element array; a stored
            // value that is not an array would give 1.
            object registros = psege.AS_GetRecords("clientes", -1, out int cuantos, 0, null, ref parametros, ref dueno);
            Assert.Equal(new object[] { "a", "b" }, (object[])registros);
            Assert.Equal(2, cuantos);
            Assert.Equal("", parametros);
            // The provider list is shared by every session on this server process, so the test
            // checks membership rather than the whole semicolon-joined string.
            Assert.Contains("clientes", ((string)psege.AS_GetProviderNames()).Split(';'));
        }

        [Fact]
        public void AS_Execute_AS_GetParams()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            object parametros = new object[] { "p1", 7 };
            object dueno = null;
            // The server keeps Params under "ventas" and writes CommandText into OwnerData, which
            // is why dueno then holds the SQL text and AS_GetParams returns the same two values.
            psege.AS_Execute("ventas", "update ventas", ref parametros, ref dueno);
            Assert.Equal("update ventas", dueno);
            Assert.Equal(new object[] { "p1", 7 }, (object[])psege.AS_GetParams("ventas", ref dueno));
        }

        [Fact]
        public void AS_RowRequest_AS_DataRequest()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            object dueno = null;
            // The server echoes Row unchanged and puts the RequestType, 3, into OwnerData.
            Assert.Equal(new object[] { "fila" }, (object[])psege.AS_RowRequest("ventas", new object[] { "fila" }, 3, ref dueno));
            Assert.Equal(3, dueno);
            Assert.Equal(new object[] { "dato" }, (object[])psege.AS_DataRequest("ventas", new object[] { "dato" }));
        }

        [Fact]
        public void Generic()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            // The server puts the session's user and company in front of the input; no
            // AsignaEmpresa ran in this session, so the company is null and {"x",5} becomes
            // {"ana",null,"x",5}, while the return value is the input length, 2.
            Assert.Equal(2, psege.Generic(new object[] { "x", 5 }, out object salida));
            Assert.Equal(new object[] { "ana", null, "x", 5 }, (object[])salida);
        }

        [Fact]
        public void AsignaEmpresa_EjecutarSQL()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            // The company is kept per session and shows up as the second element of EjecutarSQL's
            // output.
            psege.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal(0, psege.EjecutarSQL(new object[] { "select 1" }, out object salida, out string error));
            Assert.Equal(new object[] { "select 1", "E01" }, (object[])salida);
            Assert.Equal("", error);
            // a reply later than the channel's timeout: the sentence ran on the server and is not sent again
            // (on a server of its own: Mono's stops answering once a client drops a connection it is still answering)
            using Servidor propio = new Servidor();
            using KNmPsege lento = propio.Conectar("ana");
            ((IContextChannel)typeof(KNmPsege).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lento)).OperationTimeout = TimeSpan.FromSeconds(1);
            // The server sleeps for the 3 seconds parsed from the sentence, longer than the
            // 1-second OperationTimeout set through the private com field, so the call is expected
            // to fail with a COMException whose text includes TimeoutException.
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => lento.EjecutarSQL(new object[] { "waitfor delay '00:00:03'" }, out _, out _)).Message);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            // Client and server run on the same machine, so a one-minute window on either side
            // covers the round trip.
            Assert.InRange(psege.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            using KNmPsege psege = servidor.Conectar("beto");
            psege.ActualizarSalidas("NOM01");
            // The server's line reaches Salida asynchronously through its redirected stdout, so
            // the test polls for up to 50 × 100 ms = 5 seconds before asserting.
            for (int i = 0; i < 50 && !servidor.Salida.Contains("salida beto NOM01"); i++) Thread.Sleep(100);
            Assert.Contains("salida beto NOM01", servidor.Salida);
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            psege.BuscarPathProgramaArreglo(new object[] { "nomina", "cartera" }, "", "A", "ana", out object salida);
            Assert.Equal(new object[] { "nomina.exe", "cartera.exe" }, (object[])salida);
        }

        [Fact]
        public void GenerarRMT()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            Assert.Equal(3, psege.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void Dispose_CierraLaSesion()
        {
            KNmPsege psege = servidor.Conectar("ana");
            psege.Dispose();
            // After Dispose the session is closed, and any further call is expected to surface as
            // a COMException.
            Assert.Throws<COMException>(() => psege.BuscarFechaServidor());
        }

        [Fact]
        public void DBNull_LlegaComoCadenaVacia()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            // A DBNull argument is expected to reach the server as a one-element array holding an
            // empty string, so AS_DataRequest echoes {""} and Generic counts 1.
            Assert.Equal(new object[] { "" }, (object[])psege.AS_DataRequest("ventas", DBNull.Value));
            Assert.Equal(1, psege.Generic(DBNull.Value, out object salida));
            Assert.Equal(new object[] { "ana", null, "" }, (object[])salida);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            using KNmPsege psege = servidor.Conectar("ana");
            object parametros = DBNull.Value, dueno = null;
            // Exceptions thrown inside the server's methods come back as COMException carrying
            // exactly the server's message text.
            Assert.Equal("Proveedor desconocido: nadie", Assert.Throws<COMException>(() => psege.AS_GetRecords("nadie", -1, out _, 0, "", ref parametros, ref dueno)).Message);
            Assert.Equal("Sin datos para el RMT", Assert.Throws<COMException>(() => psege.GenerarRMT(new object[0])).Message);
        }

        [Fact]
        public void SesionPerdida_SeAbreDeNuevoConElPrimerLogin()
        {
            Servidor propio = new Servidor();
            KNmPsege psege = propio.Conectar("carla");
            // Restarting drops every server-side session, so the first call fails; the client is
            // expected to log in again with the credentials of its first ProgramLogin, which is
            // why EjecutarSQL then returns 0 and Generic reports carla as the user.
            propio.Reiniciar();
            try
            {
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => psege.Generic(new object[] { "x" }, out _)).Message);
                Assert.Equal(0, psege.EjecutarSQL(new object[] { "select 1" }, out object salida, out string error));
                psege.Generic(new object[0], out salida);
                Assert.Equal("carla", ((object[])salida)[0]);
            }
            finally
            {
                // The finally block kills this private server even when an assertion fails, since
                // no fixture owns it.
                propio.Dispose();
            }
        }
    }
}

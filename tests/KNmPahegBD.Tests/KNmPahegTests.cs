using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KNmPahegBD.Tests
{
    /// <summary>
    /// Each operation of KNmPaheg, called as a COM caller does, against the stand-in server.
    /// </summary>
    [Collection("Servidor")]
    public class KNmPahegTests
    {
        /// <summary>
        /// This text follows the WCF exception's type name when a lost session is not retried:
        /// directly in Generic's message, and after two spaces in BuscarFechaServidor's.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly Servidor servidor;

        public KNmPahegTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// The login result is ignored, so an empty usuario leaves a KNmPaheg whose login failed;
        /// SesionPerdida_IngresoRepetidoFallidoLanzaSuError relies on this.
        /// </summary>
        KNmPaheg Conectar(string usuario = "ana")
        {
            var paheg = new KNmPaheg();
            paheg.Set_Appserver("localhost", servidor.Puerto);
            paheg.ProgramLogin(new object[] { usuario, "clave" }, out _, out _);
            return paheg;
        }

        static int Sesion(KNmPaheg paheg)
        {
            paheg.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out _);
            return (int)((object[])salida)[1];
        }

        [Fact]
        public void SetAppserver_AbreUnaSesionNuevaCadaVez()
        {
            var paheg = new KNmPaheg();
            paheg.Set_Appserver("localhost", servidor.Puerto);
            int primera = Sesion(paheg);
            // Two logins on one channel give the same number, so ProgramLogin by itself does not
            // open a session.
            Assert.Equal(primera, Sesion(paheg));
            paheg.Set_Appserver("localhost", servidor.Puerto);
            Assert.True(SpinWait.SpinUntil(() => { lock (servidor.Lineas) return servidor.Lineas.Contains("Fin de la sesion " + primera); }, TimeSpan.FromSeconds(10)));
            Assert.NotEqual(primera, Sesion(paheg));
        }

        [Fact]
        public void ProgramLogin_DevuelveLaSesionOElError()
        {
            var paheg = new KNmPaheg();
            paheg.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, paheg.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out _));
            Assert.Equal("ana", ((object[])salida)[0]);
            Assert.Equal(1, paheg.ProgramLogin(new object[] { "", "clave" }, out _, out string error));
            Assert.Equal("Usuario vacio", error);
        }

        [Fact]
        public void ProgramLogin_SinServidorDevuelveUnoConElMensaje()
        {
            var paheg = new KNmPaheg();
            // This instance signs in while the server is up, so after Detener it holds a broken
            // channel.
            var conectado = Conectar();
            servidor.Detener();
            try
            {
                paheg.Set_Appserver("localhost", servidor.Puerto);
                // With no server listening, ProgramLogin does not throw: it returns 1, the output
                // is the int 0 rather than an array, and error holds a non-empty message.
                Assert.Equal(1, paheg.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out string error));
                Assert.Equal(0, salida);
                Assert.NotEmpty(error);
                Assert.NotEmpty(Assert.Throws<COMException>(() => conectado.AS_GetProviderNames()).Message);
            }
            finally
            {
                // The server restarts on the same port even if an assertion fails, so later tests
                // in the collection still reach it.
                servidor.Iniciar();
            }
        }

        [Fact]
        public void ASGetProviderNamesYASGetParams_DevuelvenLoGuardado()
        {
            var paheg = Conectar();
            object owner = null;
            // Storing a delta under "Cargos" makes it a provider name. AS_Execute then stores the
            // Params array, which AS_GetParams returns unchanged.
            paheg.AS_ApplyUpdates("Cargos", new object[] { "Jefe" }, 0, out _, ref owner);
            Assert.Contains("Cargos", (object[])paheg.AS_GetProviderNames());
            object parametros = new object[] { "01", 2 };
            paheg.AS_Execute("Cargos", "UPDATE", ref parametros, ref owner);
            Assert.Equal(new object[] { "01", 2 }, paheg.AS_GetParams("Cargos", ref owner));
        }

        [Fact]
        public void ASGetRecords_EnviaParametrosComoArregloYLosDejaVacios()
        {
            var paheg = Conectar();
            object owner = null;
            paheg.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, 0, out _, ref owner);
            // Params is tried as DBNull, a single string and an array. Each time both records come
            // back, the count is 2, and Params is an empty string afterwards.
            foreach (object enviado in new object[] { DBNull.Value, "01", new object[] { "01", 2 } })
            {
                object parametros = enviado;
                var registros = paheg.AS_GetRecords("Empleados", -1, out int cuantos, 0, null, ref parametros, ref owner);
                Assert.Equal(new object[] { "Ana", "Luis" }, registros);
                Assert.Equal(2, cuantos);
                Assert.Equal("", parametros);
            }
        }

        [Fact]
        public void ASRowRequestYASDataRequest_DevuelvenLoEnviado()
        {
            var paheg = Conectar();
            object owner = null;
            Assert.Equal("fila", paheg.AS_RowRequest("Empleados", "fila", 1, ref owner));
            Assert.Equal(new object[] { "a", 1 }, paheg.AS_DataRequest("Empleados", new object[] { "a", 1 }));
            Assert.Equal(new object[] { "" }, paheg.AS_DataRequest("Empleados", DBNull.Value));
        }

        [Fact]
        public void ASApplyUpdates_GuardaElDeltaYDevuelveDBNull()
        {
            var paheg = Conectar();
            object owner = null;
            Assert.Equal(DBNull.Value, paheg.AS_ApplyUpdates("Areas", new object[] { "Ventas" }, 0, out int errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = DBNull.Value;
            Assert.Equal(new object[] { "Ventas" }, paheg.AS_GetRecords("Areas", -1, out _, 0, "", ref parametros, ref owner));
        }

        [Fact]
        public void Generic_DevuelveLoEnviado()
        {
            var paheg = Conectar();
            Assert.Equal(2, paheg.Generic(new object[] { "a", 1 }, out object salida));
            Assert.Equal(new object[] { "a", 1 }, salida);
            Assert.Equal(1, paheg.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            var paheg = Conectar();
            // The server and the test run on one machine, so the server's clock must be within a
            // minute of the test's.
            Assert.InRange(paheg.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            var paheg = Conectar();
            paheg.ActualizarSalidas("NOM042");
            lock (servidor.Lineas)
                Assert.Contains("ActualizarSalidas NOM042", servidor.Lineas);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            var paheg = Conectar();
            paheg.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "p=1", "A", "ana", out object rutas);
            Assert.Equal(new object[] { "A/ana/NOM001?p=1", "A/ana/NOM002?p=1" }, rutas);
        }

        [Fact]
        public void GenerarRMT_CuentaLosElementos()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresaYEjecutarSQL_UsanLaEmpresaDeLaSesion()
        {
            var paheg = Conectar();
            // The company is kept per session, and EjecutarSQL returns { statement, company }; an
            // empty statement returns 1 with "Sentencia vacia".
            paheg.AsignaEmpresa(new object[] { "07" });
            Assert.Equal(0, paheg.EjecutarSQL(new object[] { "SELECT 1" }, out object salida, out _));
            Assert.Equal(new object[] { "SELECT 1", "07" }, salida);
            Assert.Equal(1, paheg.EjecutarSQL(new object[] { "" }, out _, out string error));
            Assert.Equal("Sentencia vacia", error);
        }

        [Fact]
        public void Errores_LleganComoCOMException()
        {
            var paheg = new KNmPaheg();
            paheg.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal("La sesion no ha ingresado: llame primero a ProgramLogin", Assert.Throws<COMException>(() => paheg.BuscarFechaServidor()).Message);
            // A string where an array is expected fails inside KNmPaheg, and that message starts
            // with the exception type name and two spaces.
            Assert.StartsWith("System.InvalidCastException  ", Assert.Throws<COMException>(() => paheg.GenerarRMT("x")).Message);
        }

        [Fact]
        public void SesionPerdida_ReconectaYRepiteElIngreso()
        {
            var paheg = Conectar();
            paheg.AsignaEmpresa(new object[] { "07" });
            // The restart loses the session, yet EjecutarSQL returns 0 because KNmPaheg reconnects
            // and repeats the login. The company is not assigned again, so the second element is
            // null.
            servidor.Reiniciar();
            Assert.Equal(0, paheg.EjecutarSQL(new object[] { "SELECT 1" }, out object salida, out _));
            Assert.Equal(new object[] { "SELECT 1", null }, salida);
            // After another restart the retried call reaches a new process with no stored
            // providers. Its fault arrives as a FaultException, not a COMException.
            servidor.Reiniciar();
            object parametros = DBNull.Value, owner = null;
            var falla = Assert.Throws<FaultException>(() => paheg.AS_GetRecords("Empleados", -1, out _, 0, "", ref parametros, ref owner));
            Assert.Equal("Proveedor desconocido: Empleados", falla.Message);
        }

        [Fact]
        public void SesionPerdida_SinReintentoEnASExecuteGenericYBuscarFechaServidor()
        {
            var execute = Conectar();
            var generic = Conectar();
            var fecha = Conectar();
            servidor.Reiniciar();
            object parametros = null, owner = null;
            // AS_Execute on a lost session throws a COMException whose message neither starts with
            // "System." nor contains Inactividad.
            Assert.DoesNotMatch("^System\\.|" + Inactividad, Assert.Throws<COMException>(() => execute.AS_Execute("Cargos", "", ref parametros, ref owner)).Message);
            // Generic and BuscarFechaServidor are not retried, so the message is the WCF exception
            // type name followed by Inactividad.
            Assert.Matches("^System\\.ServiceModel\\.[A-Za-z]+Exception" + Inactividad + "$", Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out _)).Message);
            Assert.Matches("^System\\.ServiceModel\\.[A-Za-z]+Exception  " + Inactividad + "$", Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
            // A second call fails too, so the failed call did not reconnect.
            Assert.Throws<COMException>(() => fecha.BuscarFechaServidor());
            // Dispose does not throw on the broken channel.
            fecha.Dispose();
        }

        [Fact]
        public void SesionPerdida_IngresoRepetidoFallidoLanzaSuError()
        {
            var paheg = Conectar("");
            servidor.Reiniciar();
            object parametros = DBNull.Value, owner = null;
            Assert.Equal("Usuario vacio", Assert.Throws<COMException>(() => paheg.AS_GetRecords("Empleados", -1, out _, 0, "", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // Dispose does not throw on an instance that never connected.
            new KNmPaheg().Dispose();
            var paheg = Conectar();
            paheg.Dispose();
            Assert.StartsWith("System.ObjectDisposedException  ", Assert.Throws<COMException>(() => paheg.BuscarFechaServidor()).Message);
        }
    }
}

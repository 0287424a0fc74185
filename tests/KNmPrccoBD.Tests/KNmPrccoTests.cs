/*
 * Drives each public KNmPrcco method against a Servicio host opened on a free loopback port, and
 * checks return, out and ref values as well as the lines Servicio writes to its Log. xUnit builds
 * a new instance per test, so each test gets its own port, host, log writer and a client that is
 * already logged in, and Dispose then closes them. Table names carry the port because every
 * session shares one in-memory database. Reiniciar closes and reopens the host to make a session
 * get lost.
 */
namespace KNmPrccoBD.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    using KNmPrccoWCF;

    using Xunit;

    /// <summary>KNmPrcco as a host uses it, against the stand-in application server on a free loopback port.</summary>
    public class KNmPrccoTests : IDisposable
    {
        #region Fields

        /// <summary>
        /// Chosen once in the constructor; Reiniciar reopens the host on this same port so that
        /// existing clients still point at it.
        /// </summary>
        private readonly int puerto;

        /// <summary>
        /// Not readonly because Reiniciar replaces it.
        /// </summary>
        private ServiceHost host;

        /// <summary>
        /// Becomes Servicio.Log, whose lines read "user company operation arguments"; tests search
        /// it to see that a call reached the server.
        /// </summary>
        private readonly StringWriter log = new StringWriter();

        /// <summary>
        /// Logged-in client used by most tests; Conectar makes fresh ones that have not logged in.
        /// </summary>
        private readonly KNmPrcco cliente;

        /// <summary>
        /// Passed by ref as OwnerData to the AS_ methods; none of the Servicio methods shown read
        /// or assign it.
        /// </summary>
        private object owner;

        #endregion

        #region Constructors

        public KNmPrccoTests()
        {
            // Port 0 lets the system pick a free loopback port, and the listener is stopped at
            // once so that Servicio.Abrir can bind that port.
            var _escucha = new TcpListener(IPAddress.Loopback, 0);
            _escucha.Start();
            puerto = ((IPEndPoint)_escucha.LocalEndpoint).Port;
            _escucha.Stop();
            // Set before Abrir and the login so that every line the server writes during this test
            // goes to this test's writer.
            Servicio.Log = log;
            host = Servicio.Abrir(puerto);
            cliente = Conectar();
            // Servicio.Registrar rejects every operation but ProgramLogin until the session has a
            // user, so the shared client logs in here with a non-empty user and key.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "usuario", "clave" }, out _, out _));
        }

        #endregion

        #region Tests

        [Fact]
        public void ProgramLogin_InicioSesion()
        {
            // Each call uses a new client and so a new session: the first pDataOUT value echoes
            // the user, and an empty key makes the server return 1 with its message.
            Assert.Equal(0, Conectar().ProgramLogin(new object[] { "usuario", "clave" }, out var _datos, out _));
            Assert.Equal("usuario", ((object[])_datos)[0]);
            Assert.Equal(1, Conectar().ProgramLogin(new object[] { "usuario", "" }, out _, out var _error));
            Assert.Equal("Usuario o clave no válidos", _error);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFecha()
        {
            // The server returns its own DateTime.Now; one minute either side leaves room for the
            // round trip.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AS_GetProviderNames_ListaLasTablas()
        {
            // The server lists every table in sqlite_master joined by commas, so tables from other
            // tests may appear too and only containment is checked.
            Assert.Contains(CrearTabla(), ((string)cliente.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetRecords_LeeRegistros()
        {
            var _tabla = CrearTabla();
            object _params = DBNull.Value;
            // Count -1 keeps all rows, since the trimming loop in Servicio.AS_GetRecords runs only
            // for Count >= 0, and a null CommandText makes the server select the whole table,
            // three rows.
            var _todos = (string)cliente.AS_GetRecords(_tabla, -1, out var _cuenta, 0, null, ref _params, ref owner);
            Assert.Equal(3, _cuenta);
            Assert.Contains("<nombre>Eva</nombre>", _todos);

            // The single value 2 is bound to the ? placeholder, so only Luis's row comes back.
            _params = new object[] { 2 };
            var _uno = (string)cliente.AS_GetRecords(_tabla, -1, out _cuenta, 0, "SELECT * FROM " + _tabla + " WHERE codigo = ?", ref _params, ref owner);
            Assert.Equal(1, _cuenta);
            Assert.Contains("<nombre>Luis</nombre>", _uno);

            // Empty CommandText again selects the whole table, and Count 2 removes rows from index
            // 2 on, so Eva, the third row, is dropped.
            var _dos = (string)cliente.AS_GetRecords(_tabla, 2, out _cuenta, 0, "", ref _params, ref owner);
            Assert.Equal(2, _cuenta);
            Assert.DoesNotContain("Eva", _dos);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaLasFilas()
        {
            var _tabla = CrearTabla();
            // Read by DataSet.ReadXml on the server: each Table element becomes one row, inserted
            // by its column names.
            var _delta = "<NewDataSet><Table><codigo>4</codigo><nombre>Rosa</nombre></Table></NewDataSet>";
            // Servicio returns null when no insert fails; the test expects that to reach the
            // caller as DBNull.Value, with 0 errors.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates(_tabla, _delta, -1, out var _errores, ref owner));
            Assert.Equal(0, _errores);
            // The row is read back with EjecutarSQL, whose first out value is the result written
            // as DataSet XML.
            cliente.EjecutarSQL(new object[] { "SELECT nombre FROM " + _tabla + " WHERE codigo = 4" }, out var _filas, out _);
            Assert.Contains("Rosa", (string)((object[])_filas)[0]);
        }

        [Fact]
        public void AS_GetParams_DevuelveLasColumnas()
        {
            // Servicio takes the names from a LIMIT 0 query, in the order the columns were
            // created.
            Assert.Equal("codigo,nombre", cliente.AS_GetParams(CrearTabla(), ref owner));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            // The value 2 is matched against the first column, codigo.
            var _fila = (string)cliente.AS_RowRequest(CrearTabla(), 2, 0, ref owner);
            Assert.Contains("Luis", _fila);
            Assert.DoesNotContain("Ana", _fila);
        }

        [Fact]
        public void AS_DataRequest_EnviaLosDatos()
        {
            Assert.Equal("a,b", cliente.AS_DataRequest("p", new object[] { "a", "b" }));
            // Servicio joins Data with commas; the test expects DBNull.Value as Data to come back
            // as an empty string.
            Assert.Equal("", cliente.AS_DataRequest("p", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_DevuelveLasFilasCambiadas()
        {
            var _tabla = CrearTabla();
            // Params is both the one bound value and, on return, what AS_Execute writes back:
            // ExecuteNonQuery's count of changed rows, here codigo 2 and 3.
            object _params = 1;
            cliente.AS_Execute(_tabla, "UPDATE " + _tabla + " SET nombre = 'X' WHERE codigo > ?", ref _params, ref owner);
            Assert.Equal(2, _params);
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOError()
        {
            var _tabla = CrearTabla();
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT * FROM " + _tabla }, out var _filas, out _));
            Assert.Contains("<nombre>Luis</nombre>", (string)((object[])_filas)[0]);
            // A SQLite error is not thrown to the caller: the server returns 1 and puts SQLite's
            // message in pStError.
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT * FROM no_existe" }, out _filas, out var _error));
            Assert.Contains("no such table", _error);
        }

        [Fact]
        public void Generic_DevuelveLosDatos()
        {
            // Generic echoes pDataIN and returns its length; the test expects a DBNull.Value
            // argument to arrive as one element.
            Assert.Equal(2, cliente.Generic(new object[] { "a", "b" }, out var _datos));
            Assert.Equal(new object[] { "a", "b" }, _datos);
            Assert.Equal(1, cliente.Generic(DBNull.Value, out _));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            cliente.ActualizarSalidas("PRG01");
            // ActualizarSalidas only logs on the server, so the log line is the only sign of the
            // call.
            Assert.Contains("ActualizarSalidas PRG01", log.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLasRutas()
        {
            // The server joins its own assembly folder, each program name plus .exe, and the
            // parameters after a space; user type and user code are only logged.
            cliente.BuscarPathProgramaArreglo(new object[] { "NMPRG", "RHPRG" }, "-p", "A", "usuario", out var _rutas);
            var _carpeta = Path.GetDirectoryName(typeof(Servicio).Assembly.Location);
            Assert.Equal(new object[] { Path.Combine(_carpeta, "NMPRG.exe") + " -p", Path.Combine(_carpeta, "RHPRG.exe") + " -p" }, _rutas);
        }

        [Fact]
        public void GenerarRMT_CuentaLosDatos()
        {
            // GenerarRMT returns the number of elements it received.
            Assert.Equal(3, cliente.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_QuedaEnLaSesion()
        {
            // The company is kept in the server session, so later log lines carry it right after
            // the user.
            cliente.AsignaEmpresa(new object[] { "EMP01" });
            cliente.ActualizarSalidas("PRG01");
            Assert.Contains("usuario EMP01 ActualizarSalidas", log.ToString());
        }

        [Fact]
        public void Dispose_CierraLaConexion()
        {
            // After Dispose, the test expects any call to fail as a COMException.
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            // A fresh client has not logged in, so Registrar's FaultException must arrive as a
            // COMException with the same message.
            var _ex = Assert.Throws<COMException>(() => Conectar().BuscarFechaServidor());
            Assert.Equal("Sesión no iniciada", _ex.Message);
        }

        /// <summary>Under Mono a lost session shows on the next call as a TimeoutException: the methods
        /// that retry on it connect and log in again; those that don't answer with the inactivity message.</summary>
        [Fact]
        public void ConexionPerdida_ReconectaOAvisa()
        {
            var _tabla = CrearTabla();
            // The server drops Params whose text is empty before binding, so the whole-table query
            // gets no parameters.
            object _params = "";
            Func<object>[] _llamadas =
            {
                () => cliente.AS_GetRecords(_tabla, 1, out _, 0, "", ref _params, ref owner),
                () => cliente.AS_ApplyUpdates(_tabla, "<NewDataSet><Table><codigo>5</codigo></Table></NewDataSet>", -1, out _, ref owner),
                () => cliente.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _),
            };
            // The host restarts before each call so that every call meets a lost session.
            foreach (var _llamada in _llamadas)
            {
                Reiniciar();
                Assert.NotNull(_llamada());
            }
            Reiniciar();
            // BuscarFechaServidor is the case expected not to reconnect.
            var _ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", _ex.Message);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs after each test; the host it closes may be one that Reiniciar opened.
        /// </summary>
        public void Dispose()
        {
            cliente.Dispose();
            host.Close();
        }

        private KNmPrcco Conectar()
        {
            // Only host and port are given and no login is done, so the new client's session has
            // no user.
            var _cliente = new KNmPrcco();
            _cliente.Set_Appserver("localhost", puerto.ToString());
            return _cliente;
        }

        private string CrearTabla()
        {
            // The port in the name keeps tests from creating the same table in the shared
            // in-memory database.
            var _tabla = "empleados" + puerto;
            // CREATE and INSERT go to the server in one EjecutarSQL call; the results are ignored.
            cliente.EjecutarSQL(new object[] { "CREATE TABLE " + _tabla + " (codigo INTEGER, nombre TEXT); INSERT INTO " + _tabla + " VALUES (1, 'Ana'), (2, 'Luis'), (3, 'Eva')" }, out _, out _);
            return _tabla;
        }

        /// <summary>Loses the connection: the stand-in's host closes and a new one opens on the same port.</summary>
        private void Reiniciar()
        {
            // Closing the host ends every server session, and reopening on the same port lets
            // clients reach it again.
            host.Close();
            host = Servicio.Abrir(puerto);
        }

        #endregion
    }
}

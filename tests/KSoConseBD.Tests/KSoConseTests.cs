/*
 * Runs the KSoConse client against the stub server hosted in the same process, on a loopback port
 * picked for each test instance. xUnit builds a new instance for every test, so the constructor
 * opens a host, points the client at it and logs in as "ana", and Dispose closes that host. The
 * server's in-memory database is static and outlives each host, so tables made by one test are
 * still there for the next. For that reason, tests that create tables use names no other test
 * uses. Server faults and client timeouts are expected to reach the caller as COMException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSoConseBD;
using Xunit;

public class KSoConseTests : IDisposable
{
    /// <summary>
    /// Binding port 0 lets the system choose a free loopback port; the listener is stopped at once
    /// so that Abrir can bind that port.
    /// </summary>
    static int PuertoLibre()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return puerto;
    }

    readonly int puerto = PuertoLibre();
    ServiceHost host;
    readonly KSoConse k = new KSoConse();
    /// <summary>
    /// Never assigned, so it stays null; it is passed by ref to every AS_ call.
    /// </summary>
    object owner;

    public KSoConseTests()
    {
        host = KSoConseWCF.Program.Abrir(puerto);
        k.Set_Appserver("localhost", puerto.ToString());
        object salida;
        string error;
        Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
        Assert.Equal(new object[] { "ana" }, (object[])salida);
    }

    public void Dispose()
    {
        host.Close();
    }

    object[] Sql(string sql)
    {
        object salida;
        string error;
        // Fails the test with the server's error text when the result is negative. The values come
        // back flat, row after row: "SELECT 1, NULL" gives { 1L, null }, because SQLite integers
        // arrive as Int64.
        Assert.True(k.EjecutarSQL(new object[] { sql }, out salida, out error) >= 0, error);
        return (object[])salida;
    }

    string Tabla(string nombre)
    {
        // There is no primary key and no IF NOT EXISTS, so a second call with the same name fails
        // on CREATE.
        Sql("CREATE TABLE " + nombre + "(ID, NOMBRE)");
        Sql("INSERT INTO " + nombre + " VALUES (1, 'uno'), (2, 'dos')");
        return nombre;
    }

    // Una tabla cuya inserción tarda unos dos segundos en el servidor.
    string TablaLenta(string nombre)
    {
        Sql("CREATE TABLE " + nombre + "(ID)");
        // Fills the _N table with 120 rows through a recursive CTE. The trigger then counts a
        // four-way cross join of it, 120^4 = 207,360,000 rows, on every insert, which makes each
        // insert slow.
        Sql("CREATE TABLE " + nombre + "_N AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 120) SELECT x FROM c");
        Sql("CREATE TRIGGER " + nombre + "_T AFTER INSERT ON " + nombre + " BEGIN SELECT count(*) FROM " + nombre + "_N a, " + nombre + "_N b, " + nombre + "_N c, " + nombre + "_N d; END");
        return nombre;
    }

    /// <summary>
    /// Reads KSoConse's private field "com" by reflection and cuts its OperationTimeout to 0.5 s,
    /// below the slow insert. If that field is renamed, GetField returns null and this throws
    /// NullReferenceException.
    /// </summary>
    void PlazoCorto()
    {
        ((IContextChannel)typeof(KSoConse).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(k)).OperationTimeout = TimeSpan.FromSeconds(0.5);
    }

    [Fact]
    public void ProgramLoginRechazaClaveVacia()
    {
        object salida;
        string error;
        Assert.Equal(1, k.ProgramLogin(new object[] { "ana", "" }, out salida, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void ASGetRecordsDevuelveElPaquete()
    {
        int filas;
        object parametros = DBNull.Value;
        // A null CommandText must still read the whole table, as the empty string does. With Count
        // 1, the server's loop stops once the header and one row are in, so filas is 1.
        Assert.Equal("ID\tNOMBRE\n1\tuno", k.AS_GetRecords(Tabla("REC"), 1, out filas, 0, null, ref parametros, ref owner));
        Assert.Equal(1, filas);
        Assert.Equal("", parametros);
        Assert.Equal("NOMBRE\ndos", k.AS_GetRecords("REC", -1, out filas, 0, "SELECT NOMBRE FROM REC WHERE ID = 2", ref parametros, ref owner));
    }

    [Fact]
    public void ASApplyUpdatesGuardaLasFilasYCuentaLosErrores()
    {
        Sql("CREATE TABLE APL(ID PRIMARY KEY, NOMBRE)");
        int errores;
        // The server returns null when there are no errors; the client is expected to turn it into
        // DBNull.Value.
        Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("APL", "ID\tNOMBRE\n1\tuno\n2\tdos", 0, out errores, ref owner));
        Assert.Equal(0, errores);
        // The delta's values are bound as strings and the columns have no declared type, so they
        // read back as "1" and "2", not integers.
        Assert.Equal(new object[] { "1", "uno", "2", "dos" }, Sql("SELECT * FROM APL"));
        // Column X does not exist, so the single row fails and the error text names it.
        Assert.Contains("X", (string)k.AS_ApplyUpdates("APL", "ID\tX\n3\tz", 0, out errores, ref owner));
        Assert.Equal(1, errores);
        PlazoCorto();
        // The call times out on the client, but the later count shows the server still finished
        // the insert, exactly once.
        Assert.Throws<COMException>(() => k.AS_ApplyUpdates(TablaLenta("APL2"), "ID\n1", 0, out errores, ref owner));
        Assert.Equal(new object[] { 1L }, Sql("SELECT COUNT(*) FROM APL2"));
    }

    [Fact]
    public void ASGetProviderNamesListaLasTablas()
    {
        Assert.Contains("PROGRAMAS", ((string)k.AS_GetProviderNames()).Split('\n'));
    }

    [Fact]
    public void ASGetParamsDevuelveSoloLasColumnas()
    {
        // The server's filter rejects every row, leaving only the header line.
        Assert.Equal("ID\tNOMBRE", k.AS_GetParams(Tabla("PAR"), ref owner));
    }

    [Fact]
    public void ASRowRequestYASDataRequestFiltranPorLaPrimeraColumna()
    {
        // Rows are matched on their first column as text, so 2 matches the stored 2.
        Assert.Equal("ID\tNOMBRE\n2\tdos", k.AS_RowRequest(Tabla("FIL"), 2, 0, ref owner));
        Assert.Equal("ID\tNOMBRE\n1\tuno\n2\tdos", k.AS_DataRequest("FIL", new object[] { 1, 2 }));
        // A DBNull.Value in place of an array is expected to match no rows.
        Assert.Equal("ID\tNOMBRE", k.AS_DataRequest("FIL", DBNull.Value));
    }

    [Fact]
    public void ASExecuteEjecutaElComando()
    {
        object parametros = "";
        k.AS_Execute("EXE", "CREATE TABLE EXE(ID)", ref parametros, ref owner);
        Assert.Contains("EXE", ((string)k.AS_GetProviderNames()).Split('\n'));
    }

    [Fact]
    public void GenericDevuelveLoRecibido()
    {
        object salida;
        Assert.Equal(2, k.Generic(new object[] { "a", 1 }, out salida));
        Assert.Equal(new object[] { "a", 1 }, (object[])salida);
    }

    [Fact]
    public void BuscarFechaServidorDevuelveElReloj()
    {
        Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidasRegistraAlUsuario()
    {
        k.ActualizarSalidas("P01");
        // The server keeps the user from ProgramLogin for the session, and that user is what gets
        // stored with the program code.
        Assert.Equal(new object[] { "ana" }, Sql("SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = 'P01'"));
    }

    [Fact]
    public void BuscarPathProgramaArregloDevuelveLasRutas()
    {
        Sql("INSERT INTO PROGRAMAS VALUES ('P02', '/bin/p02')");
        object salida;
        k.BuscarPathProgramaArreglo(new object[] { "P02", "NADA" }, "-x", "A", "ana", out salida);
        // A known code gives its path, a space and the parameters; an unknown code gives "" rather
        // than an error.
        Assert.Equal(new object[] { "/bin/p02 -x", "" }, (object[])salida);
    }

    [Fact]
    public void GenerarRMTUsaLaEmpresaAsignada()
    {
        // The company must be assigned earlier in the same session. GenerarRMT returns the new
        // row's number and stores the data joined by tabs.
        k.AsignaEmpresa(new object[] { "E1" });
        int numero = k.GenerarRMT(new object[] { "a", "b" });
        Assert.Equal(new object[] { "E1", "a\tb" }, Sql("SELECT EMPRESA, DATOS FROM RMT WHERE NUMERO = " + numero));
    }

    [Fact]
    public void EjecutarSQLDevuelveFilasNulosYErrores()
    {
        Assert.Equal(new object[] { 1L, null }, Sql("SELECT 1, NULL"));
        object salida;
        string error;
        Assert.Equal(-1, k.EjecutarSQL(new object[] { "SELECT * FROM NO_HAY" }, out salida, out error));
        Assert.Contains("NO_HAY", error);
        PlazoCorto();
        Assert.Throws<COMException>(() => k.EjecutarSQL(new object[] { "INSERT INTO " + TablaLenta("LEN") + " VALUES (1)" }, out salida, out error));
        Assert.Equal(new object[] { 1L }, Sql("SELECT COUNT(*) FROM LEN"));
    }

    [Fact]
    public void FalloDelServidorLlegaComoCOMException()
    {
        int filas;
        object parametros = "";
        // A missing table raises an SQLite error on the server, which is expected to reach the
        // client as a COMException whose message names the table.
        Assert.Contains("NO_HAY", Assert.Throws<COMException>(() => k.AS_GetRecords("NO_HAY", -1, out filas, 0, "", ref parametros, ref owner)).Message);
    }

    [Fact]
    public void DisposeCierraElCanal()
    {
        k.Dispose();
        Assert.Throws<COMException>(() => k.BuscarFechaServidor());
    }

    [Fact]
    public void TrasReiniciarElServidorVuelveAEntrarSolo()
    {
        Tabla("REI");
        host.Close();
        host = KSoConseWCF.Program.Abrir(puerto);
        int filas;
        object parametros = "";
        // After the first restart, AS_GetRecords succeeds at once, and the rows created before the
        // restart are still there.
        Assert.Equal("ID\tNOMBRE\n1\tuno\n2\tdos", k.AS_GetRecords("REI", -1, out filas, 0, "", ref parametros, ref owner));
        host.Close();
        host = KSoConseWCF.Program.Abrir(puerto);
        // After the second restart, EjecutarSQL is expected to fail once and then succeed on the
        // next call.
        Assert.Throws<COMException>(() => Sql("SELECT COUNT(*) FROM REI"));
        Assert.Equal(new object[] { 2L }, Sql("SELECT COUNT(*) FROM REI"));
    }
}

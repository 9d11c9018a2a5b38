/*
 * Drives KactusClient against the KactusService from the stub, hosted in this process on a fixed
 * loopback port with the password "secret". xUnit builds a new instance for each test: field
 * initialisers open the host, the constructor points the client at it and logs in, and Dispose
 * closes the host. The stub's SQLite database is static and stays open from the first Open
 * onwards, so tables outlive a test. Each test therefore creates a table under its own name,
 * because a second CREATE TABLE with the same name would fail Sql's assertion. Reopen drops the
 * server session in the middle of a test, which the reconnection tests rely on.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KactusBridge;
using Xunit;

/// <summary>
/// Each test opens the stand-in application server on loopback and a KactusClient logged in to it,
/// as a COM client would: Set_Appserver, then ProgramLogin.
/// </summary>
public class KactusClientTests : IDisposable
{
    /// <summary>
    /// Every test binds this same port. That works because xUnit runs the tests of one class one
    /// after another, and Dispose closes the host before the next test opens it again.
    /// </summary>
    const string Address = "net.tcp://127.0.0.1:47811/kactus";
    const string Endpoint = "NetTcpBinding_IKNmRsfacWCF";

    /// <summary>
    /// Not readonly, because Reopen replaces it. Open sets the stub's static Password, so the most
    /// recent Open decides which password every later login has to match.
    /// </summary>
    ServiceHost host = KactusService.Open(Address, "secret");
    readonly KactusClient client = new KactusClient();
    /// <summary>
    /// Passed by ref as OwnerData to each IAppServer call; it starts as null.
    /// </summary>
    object owner;

    public KactusClientTests()
    {
        client.Set_Appserver(Endpoint, Address);
        object dataOut;
        string error;
        // A refused login here fails every test, because each one needs a logged-in session.
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
    }

    public void Dispose()
    {
        host.Close();
    }

    /// <summary>
    /// Closing the host ends the client's session, and with it the stub's per-session instance that
    /// held the user. The new host then accepts only the password given here, so the client's next
    /// call meets a session with no login.
    /// </summary>
    void Reopen(string password)
    {
        host.Close();
        host = KactusService.Open(Address, password);
    }

    /// <summary>
    /// Builds pDataIN as the SQL followed by args, which the stub binds to its ? marks in order.
    /// For example, Sql("SELECT 1 + ?, ?", 2, "x") sends {"SELECT 1 + ?, ?", 2, "x"}. A nonzero
    /// return code fails the test.
    /// </summary>
    object[] Sql(string sql, params object[] args)
    {
        var dataIn = new object[args.Length + 1];
        dataIn[0] = sql;
        args.CopyTo(dataIn, 1);
        object dataOut;
        string error;
        Assert.Equal(0, client.EjecutarSQL(dataIn, out dataOut, out error));
        return (object[])dataOut;
    }

    object[] GetRecords(string provider, int count, string commandText, object parameters, out int recsOut)
    {
        // Whatever Params holds going in, DBNull.Value or an array, each call through this helper
        // requires it to come back as an empty string.
        var result = (object[])client.AS_GetRecords(provider, count, out recsOut, 0, commandText, ref parameters, ref owner);
        Assert.Equal("", parameters);
        return result;
    }

    [Fact]
    public void ProgramLogin_IsAcceptedWithThePasswordAndRefusedWithAnother()
    {
        object dataOut;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        Assert.Equal(new object[] { "ana" }, (object[])dataOut);
        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "wrong" }, out dataOut, out error));
        Assert.Equal("Login refused for user ana", error);
    }

    [Fact]
    public void AS_GetRecords_ReadsAllRowsOrSelectsByParamsUpToCount()
    {
        Sql("CREATE TABLE getrecords(codigo, nombre)");
        Sql("INSERT INTO getrecords VALUES (1, 'a'), (2, 'b'), (3, 'c')");
        int recsOut;
        Assert.Equal(3, GetRecords("getrecords", -1, null, DBNull.Value, out recsOut).Length);
        var rows = GetRecords("getrecords", -1, "SELECT nombre FROM getrecords WHERE codigo = ?", new object[] { 2 }, out recsOut);
        Assert.Equal(new object[] { "b" }, (object[])rows[0]);
        // The table holds three rows, but Count 2 stops the stub's reader after two, and RecsOut
        // reports 2.
        Assert.Equal(2, GetRecords("getrecords", 2, "", DBNull.Value, out recsOut).Length);
        Assert.Equal(2, recsOut);
    }

    [Fact]
    public void AS_ApplyUpdates_InsertsTheRowsAndCountsTheRefusedOnes()
    {
        Sql("CREATE TABLE applyupdates(codigo PRIMARY KEY, nombre)");
        int errorCount;
        object delta = new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } };
        // The stub returns null when no row fails; the client is required to hand that back as
        // DBNull.Value.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("applyupdates", delta, 0, out errorCount, ref owner));
        Assert.Equal(0, errorCount);
        int recsOut;
        // SQLite gives integers back as long, hence 2L rather than 2.
        Assert.Equal(new object[] { 2L, "b" }, (object[])GetRecords("applyupdates", -1, "", DBNull.Value, out recsOut)[1]);
        // codigo is the primary key, so inserting key 1 again breaks the constraint. The stub
        // catches that error and counts it, which makes errorCount 1.
        client.AS_ApplyUpdates("applyupdates", new object[] { new object[] { 1, "x" } }, 0, out errorCount, ref owner);
        Assert.Equal(1, errorCount);
    }

    [Fact]
    public void AS_DataRequest_CountsByKeyOrAllAndCastsDataBeforeTheCall()
    {
        Sql("CREATE TABLE datarequest(codigo, nombre)");
        Sql("INSERT INTO datarequest VALUES ('k', 'a'), ('k', 'b'), ('m', 'c')");
        // 'k' appears in two of the three rows, so the count is 2. The stub counts every row only
        // when the first item is "", and the DBNull.Value on the next line has to produce that
        // count of 3.
        Assert.Equal(2L, client.AS_DataRequest("datarequest", new object[] { "k" }));
        Assert.Equal(3L, client.AS_DataRequest("datarequest", DBNull.Value));
        // A plain string is refused by the client itself, with InvalidCastException, before any
        // call is made.
        Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("datarequest", "k"));
    }

    [Fact]
    public void AS_GetProviderNames_NamesTheTables()
    {
        Sql("CREATE TABLE providernames(codigo)");
        Assert.Contains("providernames", ((string)client.AS_GetProviderNames()).Split(';'));
    }

    [Fact]
    public void AS_GetParams_ListsTheColumns()
    {
        Sql("CREATE TABLE getparams(codigo, nombre)");
        Assert.Equal(new object[] { "codigo", "nombre" }, (object[])client.AS_GetParams("getparams", ref owner));
    }

    [Fact]
    public void AS_RowRequest_ReturnsTheRowForTheKey()
    {
        Sql("CREATE TABLE rowrequest(codigo, nombre)");
        Sql("INSERT INTO rowrequest VALUES ('k', 'a'), ('m', 'b')");
        // The stub compares the key with the table's first column, codigo here.
        Assert.Equal(new object[] { "m", "b" }, (object[])client.AS_RowRequest("rowrequest", "m", 0, ref owner));
    }

    [Fact]
    public void AS_Execute_RunsTheCommandAndRaisesTheServersError()
    {
        Sql("CREATE TABLE execute(codigo, nombre)");
        Sql("INSERT INTO execute VALUES ('k', 'a'), ('m', 'b')");
        object parameters = new object[] { "k" };
        client.AS_Execute("execute", "DELETE FROM execute WHERE codigo = ?", ref parameters, ref owner);
        // The DELETE removed the 'k' row, so only 'm' remains. The count comes back as long.
        Assert.Equal(new object[] { 1L }, Sql("SELECT count(*) FROM execute")[0]);
        // The SQLite error raised on the server reaches the caller as a COMException that carries
        // its text.
        var e = Assert.Throws<COMException>(() => client.AS_Execute("execute", "DELETE FROM missing", ref parameters, ref owner));
        Assert.Contains("no such table: missing", e.Message);
    }

    [Fact]
    public void Generic_SendsTheItemsAndAsignaEmpresaSetsTheCompany()
    {
        client.AsignaEmpresa(new object[] { "acme" });
        object dataOut;
        Assert.Equal(2, client.Generic(new object[] { "x", 7 }, out dataOut));
        // The stub puts the session's user and the company set by AsignaEmpresa in front of the
        // items, and returns the number of items.
        Assert.Equal(new object[] { "ana", "acme", "x", 7 }, (object[])dataOut);
        Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        // DBNull.Value must reach the server as a single empty string, which gives 1 item.
        Assert.Equal(new object[] { "ana", "acme", "" }, (object[])dataOut);
    }

    [Fact]
    public void BuscarFechaServidor_ReturnsTheServersDate()
    {
        // Server and test share one clock here, so a minute either side is enough.
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_RecordsTheProgramAndTheUser()
    {
        client.ActualizarSalidas("P-SALIDAS");
        // salidas is created by the first Open; the user recorded is the session's login, "ana".
        Assert.Equal(new object[] { "ana" }, Sql("SELECT usuario FROM salidas WHERE programa = ?", "P-SALIDAS")[0]);
    }

    [Fact]
    public void BuscarPathProgramaArreglo_ReturnsTheRutaOfEachProgram()
    {
        Sql("INSERT INTO programas VALUES (?, ?)", "P-PATH", "/opt/p");
        object dataOut;
        client.BuscarPathProgramaArreglo(new object[] { "P-PATH", "P-NONE" }, "", "", "", out dataOut);
        // P-NONE has no row in programas, so the stub falls back to "".
        Assert.Equal(new object[] { "/opt/p", "" }, (object[])dataOut);
    }

    [Fact]
    public void GenerarRMT_ReturnsTheNumberOfItems()
    {
        Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
    }

    [Fact]
    public void EjecutarSQL_ReturnsRowsOrTheErrorText()
    {
        // The bound 2 gives 1 + 2 = 3, read back as long.
        Assert.Equal(new object[] { 3L, "x" }, Sql("SELECT 1 + ?, ?", 2, "x")[0]);
        object dataOut;
        string error;
        // The stub catches the SQLite syntax error and returns 1 with its message instead of
        // throwing.
        Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT FROM" }, out dataOut, out error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void ACallBeforeLogin_RaisesTheServersFault()
    {
        var other = new KactusClient();
        other.Set_Appserver(Endpoint, Address);
        // other never called ProgramLogin, so the stub's CheckLogin throws a FaultException, which
        // the client raises as a COMException that keeps the text.
        var e = Assert.Throws<COMException>(() => other.GenerarRMT(new object[0]));
        Assert.Contains("There is no login on this session", e.Message);
    }

    [Fact]
    public void Set_Appserver_AgainReleasesThePreviousConnection()
    {
        client.Set_Appserver(Endpoint, Address);
        client.Set_Appserver(Endpoint, Address);
        var connections = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections();
        // The constructor plus these two calls make three Set_Appserver calls. Only connections
        // whose remote port is the server's are counted, which is the client side, and exactly one
        // of them may still be established.
        Assert.Single(connections, c => c.RemoteEndPoint.Port == new Uri(Address).Port && c.State == TcpState.Established);
    }

    [Fact]
    public void ADroppedSession_IsRebuiltAndLoggedInAgainByTheRetryingCalls()
    {
        Sql("CREATE TABLE reconnect(codigo)");
        int recsOut;
        Reopen("secret");
        // Reopen dropped the session. The call must still succeed, and the table is still there
        // because the database is static.
        Assert.Empty(GetRecords("reconnect", -1, "", DBNull.Value, out recsOut));
        Reopen("secret");
        Assert.Empty(Sql("SELECT * FROM reconnect"));
        Reopen("other");
        // After a drop with a changed password, logging in again fails, and the stub's refusal
        // text becomes the message of the exception.
        var e = Assert.Throws<COMException>(() => GetRecords("reconnect", -1, "", DBNull.Value, out recsOut));
        Assert.Equal("Login refused for user ana", e.Message);
        Reopen("other");
        object dataOut;
        // Generic, after the same kind of drop, is expected to fail with the message asserted
        // below rather than with the login refusal.
        e = Assert.Throws<COMException>(() => client.Generic(new object[0], out dataOut));
        Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
    }

    [Fact]
    public void ProgramLogin_WithNoServer_ReturnsZeroAndTheLinkError()
    {
        var other = new KactusClient();
        // Nothing listens on port 47812. ProgramLogin must still return 0, set dataOut to 0 and
        // put the connection error in error, which is why Program.cs checks error as well as the
        // result.
        other.Set_Appserver(Endpoint, "net.tcp://127.0.0.1:47812/kactus");
        object dataOut;
        string error;
        Assert.Equal(0, other.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
        Assert.Equal(0, dataOut);
        Assert.NotEmpty(error);
        other.Dispose();
    }

    [Fact]
    public void Dispose_ClosesALiveLinkAndDoesNotThrowOnADroppedOne()
    {
        client.Dispose();
        var e = Assert.Throws<COMException>(() => client.GenerarRMT(new object[0]));
        // After Dispose, a call raises a COMException whose message names ObjectDisposedException.
        Assert.Contains("ObjectDisposedException", e.Message);
        var other = new KactusClient();
        other.Set_Appserver(Endpoint, Address);
        object dataOut;
        string error;
        other.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error);
        Reopen("secret");
        // Reopen dropped other's session, so this call fails, and the Dispose after it must not
        // throw.
        Assert.Throws<COMException>(() => other.GenerarRMT(new object[0]));
        other.Dispose();
    }
}

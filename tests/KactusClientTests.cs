using System;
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
    const string Address = "net.tcp://127.0.0.1:47811/kactus";
    const string Endpoint = "NetTcpBinding_IKNmRsfacWCF";

    ServiceHost host = KactusService.Open(Address, "secret");
    readonly KactusClient client = new KactusClient();
    object owner;

    public KactusClientTests()
    {
        client.Set_Appserver(Endpoint, Address);
        object dataOut;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
    }

    public void Dispose()
    {
        host.Close();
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
}

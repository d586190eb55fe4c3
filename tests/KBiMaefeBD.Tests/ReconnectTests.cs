using System.Runtime.InteropServices;
using Xunit;

namespace KBiMaefeBD.Tests;

/// <summary>What KBiMaefe does when the app server goes down and comes back on the same address.</summary>
public class ReconnectTests
{
    static readonly object[] One = { new object[] { 1L } };

    static object GetRecords(KBiMaefe com)
    {
        object parameters = "", owner = null!;
        return com.AS_GetRecords("", -1, out _, 0, "select 1", ref parameters, ref owner);
    }

    [Fact]
    public void CallsThatRetryReconnectAndLogInAgainTheOthersRaise()
    {
        using var server = new AppServerProcess();
        using var com = new KBiMaefe();
        com.Set_Appserver(server.Address, "KBiMaefe");
        Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
        server.Stop();
        Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => com.BuscarFechaServidor()).Message);
        server.Start();
        object parameters = "", owner = null!;
        Assert.Throws<COMException>(() => com.AS_Execute("", "create table x (a)", ref parameters, ref owner));
        Assert.Equal(One, GetRecords(com));
        com.ActualizarSalidas("PRG-RECONNECT");
        Assert.Equal(1, com.EjecutarSQL(new object[] { "select * from salidas where usuario = 'ana'" }, out _, out _));
        server.Stop();
        server.Start();
        Assert.Equal(1, com.EjecutarSQL(new object[] { "select 1" }, out object rows, out _));
        Assert.Equal(One, rows);
    }

    [Fact]
    public void LoginWhileTheServerIsDownIsReplayedOnceItIsUp()
    {
        using var server = new AppServerProcess();
        server.Stop();
        using var com = new KBiMaefe();
        com.Set_Appserver(server.Address, "KBiMaefe");
        Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "secreto" }, out _, out string error));
        Assert.Contains(server.Address.TrimEnd('/'), error);
        server.Start();
        Assert.Equal(One, GetRecords(com));
    }

    [Fact]
    public void AReplayedLoginThatTheServerRefusesRaisesItsText()
    {
        using var server = new AppServerProcess();
        using var com = new KBiMaefe();
        com.Set_Appserver(server.Address, "KBiMaefe");
        Assert.Equal(1, com.ProgramLogin(new object[] { "ana", "" }, out _, out string refusal));
        server.Stop();
        server.Start();
        Assert.Equal(refusal, Assert.Throws<COMException>(() => GetRecords(com)).Message);
    }
}

/*
 * Each test starts its own server process and stops or restarts it under a live KBiMaefe client; a
 * restart also empties the server's in-memory database and its sessions. Together the tests show
 * that GetRecords is sent again after a reconnect. BuscarFechaServidor, AS_Execute and EjecutarSQL
 * raise instead, and EjecutarSQL reconnects on the next call. Updates whose reply is lost are not
 * resent. The last login is replayed, even one made while the server was down or one the server
 * refused.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace KBiMaefeBD.Tests;

/// <summary>What KBiMaefe does when its connection to the app server drops, or the server goes down and comes back.</summary>
public class ReconnectTests
{
    /// <summary>
    /// SQLite's integer 1 arrives as long, so select 1 reads back as one row holding 1L.
    /// </summary>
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
        // AS_Execute is not retried, so the first call made after the restart raises.
        Assert.Throws<COMException>(() => com.AS_Execute("", "create table x (a)", ref parameters, ref owner));
        Assert.Equal(One, GetRecords(com));
        com.ActualizarSalidas("PRG-RECONNECT");
        // The count is 1 only because the reconnect logged ana in again; the restarted server
        // starts with no user in the session.
        Assert.Equal(1, com.EjecutarSQL(new object[] { "select * from salidas where usuario = 'ana'" }, out _, out _));
        server.Stop();
        server.Start();
        // The first call after this restart raises instead of being sent again, and the next call
        // reconnects and runs.
        Assert.Throws<COMException>(() => com.EjecutarSQL(new object[] { "select 1" }, out _, out _));
        Assert.Equal(1, com.EjecutarSQL(new object[] { "select 1" }, out object rows, out _));
        Assert.Equal(One, rows);
    }

    [Fact]
    public void AnUpdateOrStatementWhoseReplyIsLostIsNotSentAgain()
    {
        using var server = new AppServerProcess();
        using var relay = new Relay(server.Address);
        using var com = new KBiMaefe();
        com.Set_Appserver(relay.Address, "KBiMaefe");
        Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
        object owner = null!;
        relay.DropNextReply = true;
        Assert.Throws<COMException>(() => com.AS_ApplyUpdates("pedidos", new object[] { new object[] { 1 } }, 0, out _, ref owner));
        relay.DropNextReply = true;
        Assert.Throws<COMException>(() => com.EjecutarSQL(new object[] { "insert into pedidos values (2)" }, out _, out _));
        // Two rows show that the apply's row 1 and the insert's row 2 each reached the table
        // exactly once, even though both calls raised.
        Assert.Equal(2, com.EjecutarSQL(new object[] { "select * from pedidos" }, out _, out _));
    }

    [Fact]
    public void LoginWhileTheServerIsDownIsReplayedOnceItIsUp()
    {
        using var server = new AppServerProcess();
        server.Stop();
        using var com = new KBiMaefe();
        com.Set_Appserver(server.Address, "KBiMaefe");
        Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "secreto" }, out _, out string error));
        // The login still returns 0 while the server is down, and its error text names the address
        // it tried.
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
        // The replayed refusal raises with the same text the first login returned.
        Assert.Equal(refusal, Assert.Throws<COMException>(() => GetRecords(com)).Message);
    }
}

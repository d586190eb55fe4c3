/*
 * Drives each KBiMaefe call as a COM caller would, against one server process that the xUnit class
 * fixture shares across the whole class. That server keeps one in-memory database for all
 * sessions, so rows persist between tests, and each test uses its own program codes and table
 * names to stay apart. Connect gives a fresh client pointed at the server and logged in. Rows runs
 * SQL through EjecutarSQL and fails the test on a negative result, with the server's error text as
 * the assertion message.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace KBiMaefeBD.Tests;

/// <summary>Each job of KBiMaefe as a COM caller uses it, against one app server stand-in.</summary>
public class KBiMaefeTests(AppServerProcess server) : IClassFixture<AppServerProcess>
{
    KBiMaefe Connect()
    {
        var com = new KBiMaefe();
        com.Set_Appserver(server.Address, "KBiMaefe");
        // The login sets the session's user, which the server stores with the rows that
        // ActualizarSalidas and GenerarRMT write.
        Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
        return com;
    }

    static object[] Rows(KBiMaefe com, string sql)
    {
        Assert.True(com.EjecutarSQL(new object[] { sql }, out object rows, out string error) >= 0, error);
        return (object[])rows;
    }

    [Fact]
    public void ProgramLoginReturnsTheUserOrTheRefusal()
    {
        using var com = new KBiMaefe();
        com.Set_Appserver(server.Address, "KBiMaefe");
        Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "secreto" }, out object data, out _));
        Assert.Equal(new object[] { "ana" }, data);
        // An empty password is refused: the result is 1 and the error carries the server's text.
        Assert.Equal(1, com.ProgramLogin(new object[] { "ana", "" }, out _, out string error));
        Assert.Contains("no válidos", error);
    }

    [Fact]
    public void ActualizarSalidasRecordsTheSessionsUserAndCompany()
    {
        using var com = Connect();
        com.AsignaEmpresa(new object[] { "EMP1" });
        com.ActualizarSalidas("PRG-SALIDAS");
        // The row holds the user from Connect's login and the company set just before, both of
        // which the server keeps per session.
        Assert.Equal(new object[] { new object[] { "ana", "EMP1" } },
            Rows(com, "select usuario, empresa from salidas where programa = 'PRG-SALIDAS'"));
    }

    [Fact]
    public void EjecutarSQLReturnsRowsOrTheError()
    {
        using var com = Connect();
        Assert.Equal(2, com.EjecutarSQL(new object[] { "select 1, 'a' union all select 2, 'b'" }, out object rows, out _));
        // SQLite integers come back as long, so the values 1 and 2 compare as 1L and 2L.
        Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, rows);
        // A SQL error does not raise here: it gives -1 and puts the server's message in the error
        // text.
        Assert.Equal(-1, com.EjecutarSQL(new object[] { "selec 1" }, out _, out string error));
        Assert.Contains("syntax error", error);
    }

    [Fact]
    public void GenericSendsTheDataAndDBNullAsAnEmptyString()
    {
        using var com = Connect();
        var data = new object[] { "x", 2, new object[] { "y", 3 } };
        Assert.Equal(3, com.Generic(data, out object echoed));
        Assert.Equal(data, echoed);
        // DBNull.Value as the data goes out as an array holding one empty string, so the count is
        // 1 and the echo is that array.
        Assert.Equal(1, com.Generic(DBNull.Value, out echoed));
        Assert.Equal(new object[] { "" }, echoed);
    }

    [Fact]
    public void BuscarFechaServidorReturnsTheServersTime()
    {
        using var com = Connect();
        Assert.InRange(com.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void BuscarPathProgramaArregloReturnsEachProgramsPath()
    {
        using var com = Connect();
        Rows(com, "insert into programas values ('PRG-PATH', '/bin/prg')");
        com.BuscarPathProgramaArreglo(new object[] { "PRG-PATH", "PRG-NONE" }, "", "A", "ana", out object paths);
        // A code with no row in programas gives null in its slot, so the result keeps the input's
        // order and length.
        Assert.Equal(new object[] { "/bin/prg", null }, paths);
    }

    [Fact]
    public void GenerarRMTReturnsTheIdOfTheRowHoldingTheValues()
    {
        using var com = Connect();
        int id = com.GenerarRMT(new object[] { "rmt", 7 });
        // The server stores the values joined with a bar, so { "rmt", 7 } reads back as rmt|7,
        // next to the logged-in user.
        Assert.Equal(new object[] { new object[] { "rmt|7", "ana" } }, Rows(com, $"select datos, usuario from rmt where id = {id}"));
    }

    [Fact]
    public void EnviarCorreoWritesTheMailOrReturnsTheError()
    {
        using var com = Connect();
        Assert.Equal(0, com.EnviarCorreo(new object[] { "luis@example.com", "Asunto", "Cuerpo" }, out object sent, out _));
        Assert.Equal(new object[] { "luis@example.com" }, sent);
        // Single holds only because no other test in the class writes mail into the shared outbox.
        Assert.Contains("luis@example.com", File.ReadAllText(Assert.Single(Directory.GetFiles(server.Outbox, "*.eml"))));
        // An empty recipient fails to build the message, which gives 1 and a non-empty error.
        Assert.Equal(1, com.EnviarCorreo(new object[] { "", "Asunto", "Cuerpo" }, out _, out string error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void AppliedRowsAreReadBackByGetRecords()
    {
        using var com = Connect();
        object owner = null!, delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" }, new object[] { 3, "tres" } };
        // With no failed rows the server returns null, which arrives here as DBNull.Value. This
        // first apply creates table apply with columns c1 and c2.
        Assert.Equal(DBNull.Value, com.AS_ApplyUpdates("apply", delta, 0, out int errors, ref owner));
        Assert.Equal(0, errors);
        object parameters = DBNull.Value;
        // Count 2 stops the read after the first two inserted rows. A null command text reads the
        // whole table.
        var rows = com.AS_GetRecords("apply", 2, out int recsOut, 0, null!, ref parameters, ref owner);
        Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, rows);
        Assert.Equal(2, recsOut);
        Assert.Equal("", parameters);
        parameters = "single";
        rows = com.AS_GetRecords("apply", -1, out recsOut, 0, "select c2 from apply where c1 = 3", ref parameters, ref owner);
        Assert.Equal(new object[] { new object[] { "tres" } }, rows);
        Assert.Equal("", parameters);
    }

    [Fact]
    public void ProviderCallsDescribeAndEchoTheProvider()
    {
        using var com = Connect();
        object owner = null!, delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
        com.AS_ApplyUpdates("provider", delta, 0, out _, ref owner);
        Assert.Contains("provider", ((string)com.AS_GetProviderNames()).Split(','));
        // AS_ApplyUpdates names the columns c1 to cN by the width of the first delta row, so a
        // two-wide delta gives c1 and c2.
        Assert.Equal(new object[] { "c1", "c2" }, com.AS_GetParams("provider", ref owner));
        // The row is looked up by its first column, so the key 2 finds { 2, dos }.
        Assert.Equal(new object[] { 2L, "dos" }, com.AS_RowRequest("provider", 2, 0, ref owner));
        Assert.Equal(new object[] { "a", 1 }, com.AS_DataRequest("provider", new object[] { "a", 1 }));
        // DBNull.Value goes out as one empty string, as it does with Generic.
        Assert.Equal(new object[] { "" }, com.AS_DataRequest("provider", DBNull.Value));
    }

    [Fact]
    public void ExecuteChangesTheTableOrRaisesTheServersError()
    {
        using var com = Connect();
        object owner = null!, parameters = "", delta = new object[] { new object[] { 1 }, new object[] { 2 } };
        com.AS_ApplyUpdates("execute", delta, 0, out _, ref owner);
        com.AS_Execute("execute", "delete from execute where c1 = 1", ref parameters, ref owner);
        Assert.Equal(new object[] { new object[] { 2L } }, Rows(com, "select * from execute"));
        // Unlike EjecutarSQL, AS_Execute turns the server's SQL fault into a COMException that
        // carries the fault's text.
        Assert.Contains("syntax error", Assert.Throws<COMException>(() => com.AS_Execute("execute", "delet", ref parameters, ref owner)).Message);
    }

    [Fact]
    public void DisposeClosesTheChannel()
    {
        var com = Connect();
        com.Dispose();
        // Once the client is disposed, any call raises a COMException whose message mentions
        // Disposed.
        Assert.Contains("Disposed", Assert.Throws<COMException>(() => com.BuscarFechaServidor()).Message);
    }
}

/*
 * Runs the app server program under Mono on a localhost port that was free a moment before, with
 * its own new temporary outbox. It can stop and restart the server on the same address and outbox,
 * so a client keeps working against one address across restarts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KBiMaefeBD.Tests;

/// <summary>The app server stand-in (stubs/AppServer) under Mono on a free localhost port.</summary>
public sealed class AppServerProcess : IDisposable
{
    static readonly DirectoryInfo Output = new(AppContext.BaseDirectory); // tests/KBiMaefeBD.Tests/bin/<config>/net10.0
    /// <summary>
    /// Five parents up from bin/Debug/net10.0 is the repository root, so a Debug test run picks
    /// stubs/AppServer/bin/Debug/net48/AppServer.exe.
    /// </summary>
    static readonly string Exe = Path.Combine(Output.Parent!.Parent!.Parent!.Parent!.Parent!.FullName,
        "stubs", "AppServer", "bin", Output.Parent.Name, "net48", "AppServer.exe");

    public string Address { get; }
    public string Outbox { get; } = Directory.CreateTempSubdirectory().FullName;
    Process process;

    public AppServerProcess()
    {
        // Port 0 makes the OS choose a free port, and the listener is stopped so the server can
        // bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Address = $"net.tcp://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        Start();
    }

    public void Start()
    {
        process = Process.Start(new ProcessStartInfo("mono", [Exe, Address, Outbox]) { RedirectStandardOutput = true })!;
        // Blocks on the server's first output line and throws unless it starts with Listening,
        // which includes the case where the output ends with no line.
        if (process.StandardOutput.ReadLine()?.StartsWith("Listening") != true)
            throw new InvalidOperationException("the app server stand-in did not start: " + Exe);
    }

    public void Stop()
    {
        process?.Kill();
        process?.WaitForExit();
    }

    public void Dispose() => Stop();
}

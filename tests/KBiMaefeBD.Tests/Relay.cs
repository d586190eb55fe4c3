using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace KBiMaefeBD.Tests;

/// <summary>
/// Passes the bytes of each connection on to the app server and back; when DropNextReply is set, the server's next
/// reply is not passed on and its connection is closed, as when the connection drops after the server did the work.
/// </summary>
sealed class Relay : IDisposable
{
    readonly TcpListener listener = new(IPAddress.Loopback, 0);
    public string Address => $"net.tcp://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
    public volatile bool DropNextReply;

    public Relay(string serverAddress)
    {
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                var server = new TcpClient();
                await server.ConnectAsync(IPAddress.Loopback, new Uri(serverAddress).Port);
                _ = Pipe(client, server, false);
                _ = Pipe(server, client, true);
            }
        });
    }

    async Task Pipe(TcpClient from, TcpClient to, bool replies)
    {
        var buffer = new byte[65536];
        try
        {
            for (int read; (read = await from.GetStream().ReadAsync(buffer)) > 0;)
            {
                if (replies && DropNextReply)
                {
                    DropNextReply = false;
                    break;
                }
                await to.GetStream().WriteAsync(buffer.AsMemory(0, read));
            }
        }
        catch (Exception)
        {
            // the other direction has closed the connection
        }
        from.Close();
        to.Close();
    }

    public void Dispose() => listener.Stop();
}

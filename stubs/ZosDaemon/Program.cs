// Stands in for the z/OS debugger daemon launcher (ZOS8Launcher.exe), which the routine debugger's
// ZOS8DaemonManager starts as: -vscdaemon -nosecurity -daemonname <name> "<daemon program>" <port>.
// The first call serves the daemon on 127.0.0.1:<port>, prints the ready line the manager waits for and runs
// until stopped; the same call again, with the port taken, stops that daemon and exits.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 6 || args[0] != "-vscdaemon")
        {
            Console.Error.WriteLine("usage: -vscdaemon -nosecurity -daemonname <name> <daemon program> <port>");
            return 2;
        }
        string name = args[3], program = args[4].Trim('"');
        int port = int.Parse(args[5]);
        if (!File.Exists(program))
        {
            Console.Error.WriteLine("daemon program not found: " + program);
            return 1;
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        try
        {
            listener.Start();
        }
        catch (SocketException)
        {
            // A daemon serves this port already: ask it to stop.
            using (TcpClient client = new TcpClient("127.0.0.1", port))
                client.GetStream().WriteByte(0);
            Console.WriteLine("daemon " + name + " on port " + port + " stopped");
            return 0;
        }
        Console.WriteLine("CDB5303I daemon " + name + " (" + program + ") started on port " + port);
        Console.Out.Flush();
        using (TcpClient client = listener.AcceptTcpClient())
            client.GetStream().ReadByte();
        listener.Stop();
        return 0;
    }
}

/*
 * Wraps a Session whose printed output goes to a StringWriter, seeds PlayerPrefs before Start, and
 * runs host commands through Do, capturing only what they print. Online stands up a loopback HTTP
 * responder and points http_proxy at it for the life of a using block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the game through the host's scenes and commands, as a player types them.
public class Play
{
    readonly StringWriter output = new StringWriter();
    public readonly Session session;

    public Play(bool touch = false, bool firstLaunch = false)
    {
        session = new Session(output, 7, null, touch);
        if (!firstLaunch)
        {
            PlayerPrefs.SetInt("PrivacyPolicy", 1);
        }
        session.Start();
    }

    // Runs the commands and returns what the host printed meanwhile.
    public string Do(params string[] commands)
    {
        // Clearing the buffer first makes each Do return only its own commands' output.
        output.GetStringBuilder().Clear();
        foreach (string c in commands) session.Execute(c);
        return output.ToString();
    }

    public string Show() => Do("show");

    public static int Pref(string key) => PlayerPrefs.GetInt(key);

    // Internet for the game's checks: a local responder answering 200, reached through http_proxy.
    public sealed class Online : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, read back from LocalEndpoint after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public Online()
        {
            listener.Start();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Task.Run(Serve);
        }

        async Task Serve()
        {
            try
            {
                while (true)
                {
                    using TcpClient client = await listener.AcceptTcpClientAsync();
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // Reads header lines up to the blank line or end of stream, then answers 200
                    // with body ok whatever was asked.
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok"));
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("http_proxy", null);
            listener.Stop();
        }
    }
}

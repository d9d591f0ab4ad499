// Stand-in for the statistics server: listens on 127.0.0.1, keeps each record posted to it and
// answers with the send interval and message it was started with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace StandIn.Device
{
    public sealed class StatisticsServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _reply;

        public StatisticsServer(int sendInterval, int msgId, string msg)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/beta/gamestatistics";
            _reply = JsonSerializer.Serialize(new { SendInterval = sendInterval, MsgId = msgId, Msg = msg });
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public string Url { get; }

        /// <summary>Each record posted, with whether it came signed.</summary>
        public List<(string Body, bool Signed)> Records { get; } = new List<(string, bool)>();

        async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    string body = await reader.ReadToEndAsync();
                    // A record counts as signed from the AWS Signature Version 4 scheme name
                    // alone; the signature itself is not checked, unlike AWS services, which
                    // reject a request whose signature does not match.
                    bool signed = context.Request.Headers["Authorization"]?.StartsWith("AWS4-HMAC-SHA256 ") == true;
                    lock (Records)
                    {
                        Records.Add((body, signed));
                    }
                    Host.Print($"statistics server: {(signed ? "signed" : "unsigned")} record {body}");
                }
                byte[] reply = Encoding.UTF8.GetBytes(_reply);
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(reply);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}

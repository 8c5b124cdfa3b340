/*
 * Starts the program once on a free local port and checks the bodies returned for GET paths, e.g.
 * "a//b/" gives "a\nb".
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using GameMode;
using Xunit;

public class ServeTests
{
  // One running program for all tests, started as the README's start command starts it.
  static readonly string Prefix = Start();

  static string Start()
  {
    // Port 0 asks the OS for a free port, which is released so the program can bind it.
    TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    int port = ((IPEndPoint) probe.LocalEndpoint).Port;
    probe.Stop();
    string prefix = $"http://localhost:{port}/";
    new Thread(() => Program.Main(new[] { prefix })) { IsBackground = true }.Start();
    // A fixed wait, with no readiness check, for the listener to start.
    Thread.Sleep(1000);
    return prefix;
  }

  static string Get(string path) => new HttpClient().GetStringAsync(Prefix + path).Result;

  [Fact]
  public void ServesOneRequestAfterAnother()
  {
    Assert.Equal("first", Get("first"));
    Assert.Equal("second", Get("second"));
  }

  [Fact]
  public void AnswersWithPathSegmentsDroppingEmptyOnes()
  {
    Assert.Equal("a\nb", Get("a//b/"));
  }
}

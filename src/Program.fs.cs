/*
 * Listens for HTTP on the prefix given as the first argument, else localhost port 8080, and blocks
 * until WebManager.Serve completes, then exits with 0.
 */
using System.Net;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

#nullable disable
namespace GameMode;

[CompilationMapping(SourceConstructFlags.Module)]
public static class Program
{
  public static int Main(string[] argv)
  {
    HttpListener listener = new HttpListener();
    listener.Prefixes.Add(argv.Length > 0 ? argv[0] : "http://localhost:8080/");
    listener.Start();
    FSharpAsync.RunSynchronously<Unit>(WebManager.Serve<Unit>(listener, null), FSharpOption<int>.None, FSharpOption<CancellationToken>.None);
    return 0;
  }
}

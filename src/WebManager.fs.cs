/*
 * Runs an endless asynchronous HTTP loop that answers every request with its URL path segments as
 * UTF-8 plain text, one segment per line, with empty segments dropped. Serve delays a ServeLoop
 * step. That step awaits the next context from the listener and binds it, through BindContext, to
 * HandleRequest. HandleRequest writes the reply, closes the response and returns a new Serve. The
 * loop therefore repeats once per request and has no exit of its own.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Operators = Microsoft.FSharp.Core.Operators;
using Unchecked = Microsoft.FSharp.Core.Operators.Unchecked;
using System.Reflection.Emit;
using Microsoft.FSharp.Collections;
using System.ComponentModel.DataAnnotations;

#nullable disable
namespace GameMode;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class WebManager
{
  internal static FSharpAsync<TResult> Serve<TResult>(HttpListener listener, Unit unitVar0)
  {
    // Because of Delay, the listener is only asked for a context when the returned async actually
    // runs, not when Serve is called.
    return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<TResult>(new WebManager.ServeLoop<TResult>(listener));
  }

  internal static void handle(HttpListenerContext context)
  {
    // Example: the path "/a//b/" splits into "", "a", "", "b", "" and filters down to "a" and "b",
    // giving the body "a\nb". A root path "/" gives an empty body.
    string[] segments = ArrayModule.Filter<string>(WebManager.IsNotEmpty.Instance, context.Request.Url.AbsolutePath.Split('/'));
    byte[] bytes = Encoding.UTF8.GetBytes(string.Join("\n", segments));
    context.Response.ContentType = "text/plain";
    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
  }

  [Serializable]
  internal sealed class IsNotEmpty : FSharpFunc<string, bool>
  {
    [DebuggerNonUserCode]
    internal IsNotEmpty()
    {
    }

    /// <summary>
    /// This is an ordinal comparison, so only zero-length segments are dropped and segments made of
    /// whitespace are kept.
    /// </summary>
    public override bool Invoke(string s) => !string.Equals(s, "");

    internal static readonly WebManager.IsNotEmpty Instance = new WebManager.IsNotEmpty();
  }

  [Serializable]
  internal sealed class HandleRequest<TResult> : FSharpFunc<HttpListenerContext, FSharpAsync<TResult>>
  {
    public HttpListener listener;

    [DebuggerNonUserCode]
    internal HandleRequest(HttpListener listener) => this.listener = listener;

    public override FSharpAsync<TResult> Invoke(HttpListenerContext context)
    {
      WebManager.handle(context);
      // Closing here ends this response before the loop recurses to wait for the next request.
      context.Response.Close();
      return WebManager.Serve<TResult>(listener, null);
    }
  }

  [Serializable]
  internal sealed class BindContext<TResult> : FSharpFunc<AsyncActivation<TResult>, AsyncReturn>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpAsync<HttpListenerContext> computation;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public FSharpFunc<HttpListenerContext, FSharpAsync<TResult>> binder;

    [DebuggerNonUserCode]
    internal BindContext(FSharpAsync<HttpListenerContext> computation, FSharpFunc<HttpListenerContext, FSharpAsync<TResult>> binder)
    {
      this.computation = computation;
      this.binder = binder;
    }

    public override AsyncReturn Invoke(AsyncActivation<TResult> ctxt)
    {
      // Bind waits for the GetContextAsync task and passes its context to the binder. If that task
      // faults, the binder never runs and the loop ends with the exception.
      return AsyncPrimitives.Bind<TResult, HttpListenerContext>(ctxt, this.computation, this.binder);
    }
  }

  [Serializable]
  internal sealed class ServeLoop<TResult> : FSharpFunc<Unit, FSharpAsync<TResult>>
  {
    public HttpListener listener;

    [DebuggerNonUserCode]
    internal ServeLoop(HttpListener listener) => this.listener = listener;

    public override FSharpAsync<TResult> Invoke(Unit unitVar)
    {
      return AsyncPrimitives.MakeAsync<TResult>(new WebManager.BindContext<TResult>(FSharpAsync.AwaitTask<HttpListenerContext>(this.listener.GetContextAsync()), new WebManager.HandleRequest<TResult>(this.listener)));
    }
  }
}

/*
 * Pings a set of hosts with ten worker tasks that pull host names from a shared queue, storing
 * each reply by host name. Failed pings are logged and skipped, and cancellation stops the workers
 * early, so the result may hold fewer entries than the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Musketeer.Server
{
  public class PingHelper
  {
    public static Task<PingReply> SendPing(string ip, int timeout)
    {
      using(Ping pingSender = new Ping())
      {
        return pingSender.SendPingAsync(ip, timeout);
      }
    }

    public static async Task<IDictionary<string, PingReply>> SendPings(IEnumerable<string> hostNames, int timeout, CancellationToken token)
    {
      var requests = new BlockingCollection<string>();
      foreach(var hostName in hostNames)
      {
        requests.Add(hostName);
      }
      // Completing the queue lets each worker's loop end once it drains instead of blocking.
      requests.CompleteAdding();
      var replies = new ConcurrentDictionary<string, PingReply>();
      const int n = 10;
      // Ten workers share one queue, so at most ten pings run at once.
      var pingers = Enumerable.Range(0, n).Select(_ => Task.Run(async () =>
      {
        try
        {
          foreach(var ip in requests.GetConsumingEnumerable())
          {
            token.ThrowIfCancellationRequested();
            try
            {
              PingReply reply = await SendPing(ip, timeout);
              // A duplicate host name overwrites its earlier reply.
              replies[ip] = reply;
            }
            catch(Exception e)
            {
              RILCommonDebug.ErrorLog(e);
            }
          }
        }
        catch(OperationCanceledException)
        {
        }
        catch(Exception e)
        {
          RILCommonDebug.ErrorLog(e);
        }
      }, token));
      try
      {
        await Task.WhenAll(pingers);
      }
      catch(OperationCanceledException)
      {
      }
      catch (Exception e)
      {
        RILCommonDebug.ErrorLog(e);
      }
      // Replies gathered before cancellation or errors are still returned.
      return replies;
    }
  }
}

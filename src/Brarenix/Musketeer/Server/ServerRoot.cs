/*
 * Runs the server process. Main holds a named mutex so that only one instance runs; a second
 * instance logs an error and returns. The first instance sets up metrics reporting, initializes
 * the database, starts hosting on a background task and then loops: it starts the engine, waits
 * for its thread, and unless Stop is set does database work, pauses, collects garbage and restarts
 * the engine. Once Stop is true the loop exits and hosting is stopped.
 */
using Hosting;
using Licensing3;
using Metrics;
using Metrics.Reports;
using Resources;
using Brarenix.Musketeer.Shared.ACEntities;
using Brarenix.Musketeer.Shared.RILShared;
using ServiceConsumptionObject;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Brarenix.Musketeer.Server
{
  [LicenseProvider(typeof (LicenseKeyProvider))]
  public sealed class ServerRoot
  {
    private const string ServerName = "Axtrax.NET Server";
    /// <summary>
    /// Main's loop reads this after each engine run to choose between restarting and shutting down.
    /// </summary>
    private static bool stop;
    /// <summary>
    /// Copied into MainEngine before each engine start.
    /// </summary>
    private static bool isService;
    private static CompanySolutionInfo companySolution;

    public static bool Stop
    {
      get => ServerRoot.stop;
      set
      {
        ServerRoot.stop = value;
        if (!ServerRoot.stop)
          return;
        // Setting true stops the engine; setting false only clears the flag.
        MainEngine.Instance.StopEngine();
      }
    }

    public static bool IsService
    {
      get => ServerRoot.isService;
      set => ServerRoot.isService = value;
    }

    public static CompanySolutionInfo CompanySolution
    {
      get => ServerRoot.companySolution;
      private set => ServerRoot.companySolution = value;
    }

    [STAThread]
    public static void Main()
    {
      // When this returns true, Main exits without starting anything.
      if (CryptoHelper.IsEnabled(1220))
        return;
      // createdNew is false when the named mutex already exists, meaning another instance is
      // running. The mutex is disposed when the using block ends.
      using (new System.Threading.Mutex(true, CryptoHelper.LookupString(89180), out bool createdNew))
      {
        // Created before the instance check because the error message uses its tSoftwareName.
        ServerRoot.CompanySolution = new CompanySolutionInfo();
        if (!createdNew)
        {
          InvalidOperationException e = new InvalidOperationException(ServerRoot.CompanySolution.tSoftwareName + CryptoHelper.LookupString(89218));
          RILCommonDebug.ErrorLog((Exception) e, true, CryptoHelper.LookupString(89276), CryptoHelper.LookupString(89288));
          return;
        }
        else
        {
          System.Threading.Thread.CurrentThread.Name = CryptoHelper.LookupString(89382);
          // Ctrl+C (SIGINT) at the console stops the server cleanly instead of killing it.
          Console.CancelKeyPress += (sender, e) => { e.Cancel = true; ServerRoot.Stop = true; };
          try
          {
            RILCommonDebug.DBG(CryptoHelper.LookupString(89394) + PortListner.GetLocalIP() + CryptoHelper.LookupString(89460), false, CryptoHelper.LookupString(89276), CryptoHelper.LookupString(89288));
            // Registers application performance counters and writes a text-file metrics report
            // every minute.
            PerformanceCountersConfigExtensions.WithAppCounters(Metric.Config.WithReporting((Action<MetricsReports>) (report => report.WithTextFileReport(CryptoHelper.LookupString(94606), TimeSpan.FromMinutes(1.0)))), CryptoHelper.LookupString(89494));
            // The database's static constructor reads the settings file, whose RemotingPort the
            // hosting listens on: run before the hosting starts.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ServerDatabase).TypeHandle);
            // Hosting starts on a thread-pool task. The engine starts after a fixed 5 s pause, not
            // after any signal that hosting is up.
            Task.Run(new Action(() => ServerRoot.StartHosting())).ConfigureAwait(false);
            System.Threading.Thread.Sleep(5000);
            while (true)
            {
              MainEngine.Instance.IsService = ServerRoot.IsService;
              MainEngine.Instance.StartEngine();
              // Blocks until the engine thread ends, whether through StopEngine or on its own.
              MainEngine.Instance.Engine.Join();
              if (!ServerRoot.Stop)
              {
                MainEngine.Instance.DoDbWork();
                System.Threading.Thread.Sleep(20000);
                // Waiting for finalizers before and after the collection lets objects released by
                // finalizers be reclaimed as well.
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
              }
              else
                break;
            }
            // Reached only when the loop exits normally; an exception is logged and skips this
            // call.
            ServerRoot.StopHosting();
          }
          catch (Exception ex)
          {
            RILCommonDebug.ErrorLog(ex, true, CryptoHelper.LookupString(89276), CryptoHelper.LookupString(89288));
          }
        }
      }
      // Runs after the mutex is released and only clears the flag.
      ServerRoot.Stop = false;
    }

    private static void StartHosting()
    {
      if (HostingManager.GetInstance().IsHosting())
        return;
      HostingManager.GetInstance().StartHosting();
    }

    private static void StopHosting()
    {
      if (!HostingManager.GetInstance().IsHosting())
        return;
      // The pooling service is disposed before hosting stops.
      PoolingServiceHandling.Instance.Dispose();
      HostingManager.GetInstance().StopHosting();
    }

    static ServerRoot() => LicenseManager.Validate(typeof (ServerRoot));
  }
}

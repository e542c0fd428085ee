// Stand-in for the Metrics.NET library (namespaces Metrics and Metrics.Reports), which is not served
// on NuGet. It holds only the members the server calls: named contexts with meters, timers and
// gauges, the application counters, and a text-file report that rewrites the file with the
// current values at a fixed interval.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Metrics.Reports;

namespace Metrics
{
    /// <summary>
    /// Entry point: the configuration and the named contexts.
    /// </summary>
    public static class Metric
    {
        private static readonly DefaultMetricsContext root = new DefaultMetricsContext("");
        private static readonly MetricsConfig config = new MetricsConfig(root);

        public static MetricsConfig Config
        {
            get { return config; }
        }

        /// <summary>
        /// Returns the context of this name, creating it on first use.
        /// </summary>
        public static MetricsContext Context(string contextName)
        {
            return root.Context(contextName);
        }
    }

    public sealed class MetricsConfig
    {
        private readonly DefaultMetricsContext context;
        private readonly MetricsReports reports;

        internal MetricsConfig(DefaultMetricsContext context)
        {
            this.context = context;
            this.reports = new MetricsReports(context);
        }

        internal DefaultMetricsContext RootContext
        {
            get { return context; }
        }

        public MetricsConfig WithReporting(Action<MetricsReports> reportsConfig)
        {
            reportsConfig(reports);
            return this;
        }
    }

    public static class PerformanceCountersConfigExtensions
    {
        /// <summary>
        /// Adds gauges of the server process (memory, threads, processor time) in a context of
        /// the given name.
        /// </summary>
        public static MetricsConfig WithAppCounters(this MetricsConfig config, string context = "Application")
        {
            MetricsContext app = config.RootContext.Context(context);
            // The library's application counters read Windows performance counters, while this
            // stub reads the current process's Process properties each time the report is written;
            // Processor Time here is the total processor seconds used so far.
            app.Gauge("Working Set", () => Process.GetCurrentProcess().WorkingSet64 / (1024.0 * 1024.0), Unit.MegaBytes);
            app.Gauge("Private Bytes", () => Process.GetCurrentProcess().PrivateMemorySize64 / (1024.0 * 1024.0), Unit.MegaBytes);
            app.Gauge("Threads", () => Process.GetCurrentProcess().Threads.Count, Unit.Threads);
            app.Gauge("Processor Time", () => Process.GetCurrentProcess().TotalProcessorTime.TotalSeconds, Unit.Seconds);
            return config;
        }
    }

    public interface MetricsContext
    {
        Meter Meter(string name, Unit unit, TimeUnit rateUnit = TimeUnit.Seconds, MetricTags tags = default(MetricTags));

        Timer Timer(string name, Unit unit);

        void Gauge(string name, Func<double> valueProvider, Unit unit);
    }

    public interface Meter
    {
        void Mark(string item);
    }

    public interface Timer
    {
        TimerContext NewContext(string userValue = null);
    }

    /// <summary>
    /// Times one use; the time is recorded when it is disposed.
    /// </summary>
    public sealed class TimerContext : IDisposable
    {
        private readonly TimerMetric timer;
        private readonly string userValue;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private bool disposed;

        internal TimerContext(TimerMetric timer, string userValue)
        {
            this.timer = timer;
            this.userValue = userValue;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            stopwatch.Stop();
            timer.Record(stopwatch.Elapsed, userValue);
        }
    }

    public sealed class Unit
    {
        public static readonly Unit Requests = new Unit("Requests");
        public static readonly Unit Events = new Unit("Events");
        public static readonly Unit Items = new Unit("Items");
        public static readonly Unit Commands = new Unit("Commands");
        internal static readonly Unit MegaBytes = new Unit("MB");
        internal static readonly Unit Threads = new Unit("Threads");
        internal static readonly Unit Seconds = new Unit("s");

        private Unit(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Only three units here, while the library's TimeUnit also has units shorter than a second and
    /// days.
    /// </summary>
    public enum TimeUnit
    {
        Seconds,
        Minutes,
        Hours
    }

    /// <summary>
    /// Empty, unlike the library's MetricTags, which carries string tags; a tag given to this stub
    /// is not kept anywhere.
    /// </summary>
    public struct MetricTags
    {
    }

    /// <summary>
    /// A named set of metrics; the same name always gives the same metric.
    /// </summary>
    internal sealed class DefaultMetricsContext : MetricsContext
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, DefaultMetricsContext> children = new Dictionary<string, DefaultMetricsContext>();
        private readonly Dictionary<string, MeterMetric> meters = new Dictionary<string, MeterMetric>();
        private readonly Dictionary<string, TimerMetric> timers = new Dictionary<string, TimerMetric>();
        private readonly Dictionary<string, GaugeMetric> gauges = new Dictionary<string, GaugeMetric>();

        internal DefaultMetricsContext(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        internal DefaultMetricsContext Context(string name)
        {
            name = name ?? "";
            lock (sync)
            {
                DefaultMetricsContext child;
                if (!children.TryGetValue(name, out child))
                {
                    child = new DefaultMetricsContext(name);
                    children.Add(name, child);
                }
                return child;
            }
        }

        public Meter Meter(string name, Unit unit, TimeUnit rateUnit = TimeUnit.Seconds, MetricTags tags = default(MetricTags))
        {
            name = name ?? "";
            lock (sync)
            {
                MeterMetric meter;
                if (!meters.TryGetValue(name, out meter))
                {
                    meter = new MeterMetric(unit, rateUnit);
                    meters.Add(name, meter);
                }
                return meter;
            }
        }

        public Timer Timer(string name, Unit unit)
        {
            name = name ?? "";
            lock (sync)
            {
                TimerMetric timer;
                if (!timers.TryGetValue(name, out timer))
                {
                    timer = new TimerMetric(unit);
                    timers.Add(name, timer);
                }
                return timer;
            }
        }

        public void Gauge(string name, Func<double> valueProvider, Unit unit)
        {
            name = name ?? "";
            lock (sync)
            {
                // A second gauge of the same name replaces the first, so the latest provider is
                // the one read.
                gauges[name] = new GaugeMetric(valueProvider, unit);
            }
        }

        /// <summary>
        /// Writes this context and its children as indented text.
        /// </summary>
        internal void WriteTo(StringBuilder text, string indent)
        {
            KeyValuePair<string, MeterMetric>[] meterList;
            KeyValuePair<string, TimerMetric>[] timerList;
            KeyValuePair<string, GaugeMetric>[] gaugeList;
            DefaultMetricsContext[] childList;
            lock (sync)
            {
                meterList = meters.OrderBy(m => m.Key).ToArray();
                timerList = timers.OrderBy(t => t.Key).ToArray();
                gaugeList = gauges.OrderBy(g => g.Key).ToArray();
                childList = children.Values.OrderBy(c => c.Name).ToArray();
            }
            foreach (var gauge in gaugeList)
                text.AppendLine(indent + gauge.Key + " = " + gauge.Value.Report());
            foreach (var meter in meterList)
                meter.Value.WriteTo(text, indent, meter.Key);
            foreach (var timer in timerList)
                timer.Value.WriteTo(text, indent, timer.Key);
            foreach (DefaultMetricsContext child in childList)
            {
                text.AppendLine(indent + "[" + child.Name + "]");
                child.WriteTo(text, indent + "    ");
            }
        }
    }

    /// <summary>
    /// Counts marks, in total and per item, since it was created.
    /// </summary>
    internal sealed class MeterMetric : Meter
    {
        private readonly object sync = new object();
        private readonly Unit unit;
        private readonly TimeUnit rateUnit;
        private readonly DateTime started = DateTime.Now;
        private readonly Dictionary<string, long> items = new Dictionary<string, long>();
        private long count;

        internal MeterMetric(Unit unit, TimeUnit rateUnit)
        {
            this.unit = unit;
            this.rateUnit = rateUnit;
        }

        /// <summary>
        /// Counts marks per item but keeps no rate for each item, unlike the library's meter, which
        /// also reports rates per item.
        /// </summary>
        public void Mark(string item)
        {
            lock (sync)
            {
                count++;
                if (item != null)
                {
                    long itemCount;
                    items.TryGetValue(item, out itemCount);
                    items[item] = itemCount + 1;
                }
            }
        }

        /// <summary>
        /// Writes the count and the mean rate since creation only; the library's meter also keeps
        /// one-, five- and fifteen-minute rates, which this stub never computes.
        /// </summary>
        internal void WriteTo(StringBuilder text, string indent, string name)
        {
            lock (sync)
            {
                double seconds = Math.Max((DateTime.Now - started).TotalSeconds, 1.0);
                double perUnit = rateUnit == TimeUnit.Hours ? 3600.0 : rateUnit == TimeUnit.Minutes ? 60.0 : 1.0;
                string per = rateUnit == TimeUnit.Hours ? "h" : rateUnit == TimeUnit.Minutes ? "min" : "s";
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1}: count = {2} {3}, mean rate = {4:0.00} {3}/{5}",
                    indent, name, count, unit, count / seconds * perUnit, per));
                foreach (var item in items.OrderBy(i => i.Key))
                    text.AppendLine(indent + "    " + item.Key + ": " + item.Value.ToString(CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// Counts timed uses and their total and longest time, in total and per user value.
    /// </summary>
    internal sealed class TimerMetric : Timer
    {
        private readonly object sync = new object();
        private readonly Unit unit;
        private readonly Dictionary<string, long> items = new Dictionary<string, long>();
        private long count;
        private TimeSpan total;
        private TimeSpan longest;

        internal TimerMetric(Unit unit)
        {
            this.unit = unit;
        }

        public TimerContext NewContext(string userValue = null)
        {
            return new TimerContext(this, userValue);
        }

        internal void Record(TimeSpan elapsed, string userValue)
        {
            lock (sync)
            {
                count++;
                total += elapsed;
                if (elapsed > longest)
                    longest = elapsed;
                if (userValue != null)
                {
                    long itemCount;
                    items.TryGetValue(userValue, out itemCount);
                    items[userValue] = itemCount + 1;
                }
            }
        }

        /// <summary>
        /// Writes the count, the mean and the longest time only; the library's timer also keeps a
        /// histogram of durations with percentiles and a rate of calls, which this stub does not
        /// track.
        /// </summary>
        internal void WriteTo(StringBuilder text, string indent, string name)
        {
            lock (sync)
            {
                double mean = count > 0 ? total.TotalMilliseconds / count : 0.0;
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}{1}: count = {2} {3}, mean = {4:0.00} ms, max = {5:0.00} ms",
                    indent, name, count, unit, mean, longest.TotalMilliseconds));
                foreach (var item in items.OrderBy(i => i.Key))
                    text.AppendLine(indent + "    " + item.Key + ": " + item.Value.ToString(CultureInfo.InvariantCulture));
            }
        }
    }

    internal sealed class GaugeMetric
    {
        private readonly Func<double> valueProvider;
        private readonly Unit unit;

        internal GaugeMetric(Func<double> valueProvider, Unit unit)
        {
            this.valueProvider = valueProvider;
            this.unit = unit;
        }

        internal string Report()
        {
            try
            {
                return valueProvider().ToString("0.##", CultureInfo.InvariantCulture) + " " + unit;
            }
            catch (Exception e)
            {
                // A gauge reads live objects; one that fails is reported, not fatal to the report.
                return "unavailable (" + e.GetType().Name + ")";
            }
        }
    }
}

namespace Metrics.Reports
{
    public sealed class MetricsReports
    {
        private readonly DefaultMetricsContext context;
        private readonly List<System.Threading.Timer> schedules = new List<System.Threading.Timer>();

        internal MetricsReports(DefaultMetricsContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Rewrites the file with all current values every interval. A relative path is taken
        /// from the program's folder.
        /// </summary>
        public MetricsReports WithTextFileReport(string filePath, TimeSpan interval)
        {
            string path = Path.IsPathRooted(filePath) ? filePath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
            object writing = new object();
            System.Threading.Timer timer = new System.Threading.Timer(state =>
            {
                lock (writing)
                {
                    try
                    {
                        StringBuilder text = new StringBuilder();
                        text.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                        context.WriteTo(text, "");
                        File.WriteAllText(path, text.ToString());
                    }
                    catch (IOException)
                    {
                        // The next interval tries again.
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // The next interval tries again.
                    }
                }
            }, null, interval, interval);
            lock (schedules)
            {
                // The timers are kept here so they are not collected while the program runs.
                schedules.Add(timer);
            }
            return this;
        }
    }
}

namespace Metrics.ConstantVariables
{
    /// <summary>
    /// The server imports this namespace (ServerDatabase.Inputs.cs) but uses nothing from it; a
    /// namespace exists in a library only through a type it holds.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

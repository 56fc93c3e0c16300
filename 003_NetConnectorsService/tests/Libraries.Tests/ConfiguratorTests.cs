/*
 * Tests a file-watching configurator on a temporary config file. After a rewrite, only the
 * properties whose values changed are pushed to their subscribers. A file that no longer parses
 * raises OnConfigError and leaves the last good config in place.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using ConfigManager;
using ConfigManager.ConfigEntities;
using ConfigManager.Entites;
using Xunit;

namespace Libraries.Tests
{
    public class ConfiguratorTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Fact]
        public void FileRewrite_PushesOnlyChangedProperties_BrokenFileRaisesErrorAndKeepsConfig()
        {
            // A GUID-named temporary folder keeps runs apart, and the finally block removes it
            // with its contents.
            string dir = Path.Combine(Path.GetTempPath(), "libtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "ConnectorConfig.json");
            File.WriteAllText(path, @"{""ConnectorName"":""NetConnector"",""LogLevel"":1,""RabbitMQQueues"":[{""RabbitMQReceiveQueue"":""q1""}]}");
            try
            {
                using (var configurator = new Configurator<ConfigInstance>(path))
                {
                    var pushed = new ConcurrentQueue<string>();
                    var queuesPushed = new ManualResetEventSlim();
                    // Subscribed first, so it is compared before the queues' push signals the end of a reload
                    configurator.OnPropertyChanged(c => c.ConnectorName).Subscribe(v => pushed.Enqueue("ConnectorName=" + v));
                    configurator.OnPropertyChanged(c => c.LogLevel).Subscribe(v => pushed.Enqueue("LogLevel=" + v));
                    configurator.OnPropertyChanged(c => c.RabbitMQQueues).Subscribe(v =>
                    {
                        pushed.Enqueue("RabbitMQQueues=" + string.Join(",", v.Select(q => q.GetStringValue("RabbitMQReceiveQueue"))));
                        queuesPushed.Set();
                    });

                    // ConnectorName stays the same, LogLevel goes from 1 to 3 and the queue from
                    // q1 to q2. So two pushes are expected, in subscription order, and none for
                    // the name.
                    File.WriteAllText(path, @"{""ConnectorName"":""NetConnector"",""LogLevel"":3,""RabbitMQQueues"":[{""RabbitMQReceiveQueue"":""q2""}]}");

                    Assert.True(queuesPushed.Wait(Timeout), "no push after the file changed");
                    Assert.Equal(new[] { "LogLevel=3", "RabbitMQQueues=q2" }, pushed.ToArray());
                    // Config already holds the new value by the time its push has arrived.
                    Assert.Equal(3, configurator.Config.LogLevel);

                    var errorRaised = new ManualResetEventSlim();
                    LogRecordEntity error = null;
                    configurator.OnConfigError += (s, e) => { error = e; errorRaised.Set(); };
                    // Truncated JSON that cannot be parsed.
                    File.WriteAllText(path, @"{""LogLevel"":");

                    Assert.True(errorRaised.Wait(Timeout), "no OnConfigError for a broken file");
                    Assert.NotNull(error.Exception);
                    // After the broken write, values and push count are unchanged, so a failed
                    // reload replaces nothing and notifies no subscriber.
                    Assert.Equal(3, configurator.Config.LogLevel);
                    Assert.Equal("q2", configurator.Config.RabbitMQQueues.Single().GetStringValue("RabbitMQReceiveQueue"));
                    Assert.Equal(2, pushed.Count);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

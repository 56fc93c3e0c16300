/*
 * Tests the log manager's level filter and routing, and the JSON password hider. Two recording
 * providers store each record as one pipe-joined line, under a lock on their list.
 */
using System.Collections.Generic;
using LogCmdlet.API;
using LogCmdlet.API.Enums;
using LogCmdlet.API.Workers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedModels.Interfaces;
using SharedModels.LogModel.Interfaces;
using Xunit;

namespace Libraries.Tests
{
    internal class RecordingLog : ILogProvider
    {
        public readonly List<string> Records = new List<string>();

        public void WriteLog(string message, int logLevel, string eventSource, string requestID, string identityValue)
        {
            // Fields are joined as level, message, source, request id, identity, so absent
            // optional values show as empty segments, as in '4|all|||'.
            lock (Records) Records.Add($"{logLevel}|{message}|{eventSource}|{requestID}|{identityValue}");
        }
    }

    internal class RecordingEventLog : IEventLogProvider
    {
        public readonly List<string> Records = new List<string>();

        public void WriteLog(string message, int logLevel, string eventSource, string requestID, string identityValue)
        {
            lock (Records) Records.Add($"{logLevel}|{message}|{eventSource}|{requestID}|{identityValue}");
        }
    }

    public class LogCmdletTests
    {
        [Fact]
        public void LogManager_WritesRecordsAtOrAboveItsLevel_ToTheProviderOfEachWrite()
        {
            var eventLog = new RecordingEventLog();
            var log = new RecordingLog();
            // Minimum level 2, then the system event log provider, then the DB log provider.
            // Records below level 2 are dropped.
            var manager = new LogManager(2, eventLog, log);

            manager.WriteDBLog(1, "db below");
            manager.WriteSystemEventLog(1, "event below");
            manager.WriteToAllLogs(1, "all below");
            manager.WriteDBLog(2, "db", "source", "req-1", "alice");
            manager.WriteSystemEventLog(3, "event");
            manager.WriteToAllLogs(4, "all");

            // Level 1 writes reach no provider. WriteDBLog goes only to the DB log,
            // WriteSystemEventLog only to the event log, and WriteToAllLogs to both.
            Assert.Equal(new[] { "2|db|source|req-1|alice", "4|all|||" }, log.Records);
            Assert.Equal(new[] { "3|event|||", "4|all|||" }, eventLog.Records);
        }

        [Fact]
        public void HidePassword_MasksNestedPasswords_AndNonJsonRaisesOnErrorReturningNothing()
        {
            var hider = new JSONHidePassword();
            var errors = new List<string>();
            hider.OnError += (s, e) => errors.Add(e);

            var hidden = JObject.Parse(hider.HidePassword(
                @"{""name"":""alice"",""attributes"":[{""password"":""s3cret"",""meta"":{""userPassword"":""x"",""id"":7}}]}",
                Formatting.None, PasswordBehavior.DoNotPassword));

            Assert.Equal("alice", (string)hidden["name"]);
            // Values of password-named keys at any depth are expected to change, while other keys
            // such as name and id keep their values.
            Assert.NotEqual("s3cret", (string)hidden["attributes"][0]["password"]);
            Assert.NotEqual("x", (string)hidden["attributes"][0]["meta"]["userPassword"]);
            Assert.Equal(7, (int)hidden["attributes"][0]["meta"]["id"]);
            Assert.DoesNotContain("s3cret", hidden.ToString());
            Assert.Empty(errors);

            // For input that is not JSON, the hider is expected to return an empty string and
            // report exactly one error whose text leaves out the secret.
            string result = hider.HidePassword("password=s3cret");

            Assert.Equal(string.Empty, result);
            Assert.DoesNotContain("s3cret", Assert.Single(errors));
        }
    }
}

/*
 * Checks two rules the service's jobs depend on, using components resolved from a freshly built
 * service container. The first test feeds a provision request to the request parameter creator. It
 * checks how fields are mapped and that the request validates, then runs malformed requests that
 * must each fail with a given error prefix. The second test changes one connection setting at a
 * time against a baseline. It checks which changes call for a broker reconnect, a broadcast
 * reconnect, or both.
 */
using System;
using Autofac;
using NetConnectors.Communication.Interfaces;
using RabbitMQOperator.Entities;
using Xunit;

// The service tests share the config file beside the program and the container builder's static container
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetConnectors.Tests
{
    /// <summary>
    /// Rules the jobs rest on, taken from the service's own container
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void RequestParamCreatorMapsFieldsAndValidatesRequests()
        {
            // Each test builds its own container and disposes it when the using block ends.
            using (var container = AutofacContainerBuilder.BuildContainer())
            {
                var creator = container.Resolve<IRequestParamCreator>();
                const string request = "{\"parentAuditLogId\":\"pa-1\",\"provisionRequestId\":\"pr-1\",\"requestCreatedForSyncId\":\"sy-1\"," +
                                       "\"attributes\":[{\"identityValue\":\"alice\",\"type\":\"USER\",\"metaData\":{\"requestID\":\"r-1\",\"managedSystemId\":\"ms-1\"}}]}";

                var requestParams = creator.Create(request);

                // The seven mapped values are compared as one array in this order, so a failure
                // shows which position differs.
                Assert.Equal(new[] { "alice", "r-1", "USER", "ms-1", "pa-1", "pr-1", "sy-1" },
                    new[] { requestParams.IdentityValue, requestParams.RequestId, requestParams.ObjType, requestParams.ManagedSystemId,
                        requestParams.ParentAuditLogId, requestParams.ProvisionRequestId, requestParams.RequestCreatedForSyncId });
                // Only the "@host" suffix of ApplicationID is fixed here; the part before it is
                // not checked.
                Assert.EndsWith("@" + ConnectorApplication.GetHostAddress(), requestParams.ApplicationID);
                Assert.True(creator.ValidateRequest(request, out var error));
                // A valid request leaves the error as an empty string, not null.
                Assert.Equal(string.Empty, error);

                // Each case breaks one step of the path attributes → metaData → requestID: first
                // missing, then null, then empty. StartsWith lets the message carry extra detail
                // after the expected text.
                foreach (var (invalid, expected) in new[]
                         {
                             ("{\"id\":\"1\"}", "The 'attributes' property not exist"),
                             ("{\"attributes\":null}", "The 'attributes' property is null"),
                             ("{\"attributes\":[]}", "The 'attributes' property is empty"),
                             ("{\"attributes\":[{}]}", "The 'metaData' property not exist"),
                             ("{\"attributes\":[{\"metaData\":{}}]}", "The 'metaData' property is empty"),
                             ("{\"attributes\":[{\"metaData\":{\"requestID\":null}}]}", "The 'requestID' property is null"),
                             ("{\"attributes\":[{\"metaData\":{\"requestID\":\"\"}}]}", "The 'requestID' property is empty"),
                         })
                {
                    Assert.False(creator.ValidateRequest(invalid, out error));
                    Assert.StartsWith(expected, error);
                }
            }
        }

        [Fact]
        public void ConnectionParamsHelperTellsWhichChangesNeedReconnect()
        {
            using (var container = AutofacContainerBuilder.BuildContainer())
            {
                var helper = container.Resolve<IRabbitMQConnectionParamsHelper>();
                var existing = Params(p => { });

                // LogLevel and ResponseQueueName need no reconnect. The receive queue and
                // concurrency need only a broker reconnect. Password and the enabled flag need
                // both.
                foreach (var (change, broker, broadcast) in new (Action<RabbitMQConnectionParams>, bool, bool)[]
                         {
                             (p => p.LogLevel = 0, false, false),
                             (p => p.ResponseQueueName = "other.responses", false, false),
                             (p => p.ReceiveQueueName = "other", true, false),
                             (p => p.Concurrency = 4, true, false),
                             (p => p.Password = "other", true, true),
                             (p => p.IsRabbitMQEnabled = false, true, true),
                         })
                {
                    // Each change is applied to a new baseline, so exactly one field differs from
                    // existing.
                    var changed = Params(change);
                    Assert.Equal(broker, helper.CheckIfBrokerReconnectRequired(changed, existing));
                    Assert.Equal(broadcast, helper.CheckIfBroadcastReconnectRequired(changed, existing));
                }

                // A null new parameter set must throw rather than count as a change.
                Assert.Throws<ArgumentNullException>(() => helper.CheckIfBrokerReconnectRequired(null, existing));
            }
        }

        /// <summary>
        /// Builds the baseline settings and then applies the caller's change; passing p =&gt; { }
        /// yields the unchanged baseline.
        /// </summary>
        private static RabbitMQConnectionParams Params(Action<RabbitMQConnectionParams> change)
        {
            var connectionParams = new RabbitMQConnectionParams
            {
                BrokerHost = "localhost", Port = 5672, UserName = "guest", Password = "guest", VirtualHost = "/",
                IsRabbitMQEnabled = true, ReceiveQueueName = "requests", ResponseQueueName = "responses", Concurrency = 1, LogLevel = 1
            };
            change(connectionParams);
            return connectionParams;
        }
    }
}

/*
 * Builds the Autofac container that the service resolves everything from. Create registers
 * loggers, configuration, RabbitMQ builders and managers, IPC readers, crypto workers and field
 * mappers, then builds the container and stores it in a static field. BuildContainer is the entry
 * point and goes through the single static builder instance. The container registers itself
 * through a lambda that reads that static field, so a component asking for IContainer gets
 * whatever Create stored. SingleInstance types are shared by every lifetime scope, while
 * InstancePerDependency types are created fresh on each resolve.
 */
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Threading;
using Autofac;
using CryptCmdlet;
using CryptCmdlet.API;
using CryptCmdlet.Interfaces;
using CryptCmdlet.Workers;
using IPCommunicator;
using IPCommunicator.Interfaces;
using LogCmdlet;
using LogCmdlet.API;
using LogCmdlet.API.Interfaces;
using LogCmdlet.API.Workers;
using LogCmdlet.Helpers;
using NetConnectors.Communication;
using NetConnectors.Communication.FieldsMap;
using NetConnectors.Communication.Interfaces;
using NetConnectors.Configuration;
using NetConnectors.Helpers;
using NetConnectors.Interfaces;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;
using RabbitMQOperator.Workers;
using SharedModels.Enums;
using SharedModels.Interfaces;
using ConfigManager;
using NetConnectors.IPC;
using NetConnectors.IPC.Interfaces;
using SharedModels.Helpers;
using SharedModels.LogModel.Interfaces;
using SharedModels.Providers;

namespace NetConnectors
{
	/// <summary>
	/// Autofac container initiator
	/// </summary>
	internal class AutofacContainerBuilder : IContainerBuilder
	{
		/// <summary>
		/// Single builder instance, set by the static constructor; BuildContainer calls Create
		/// through it via the IContainerBuilder interface.
		/// </summary>
		private static IContainerBuilder _builder;
		/// <summary>
		/// Most recent container built by Create; the self-registration returns whatever this field
		/// holds at resolve time.
		/// </summary>
		private static IContainer _container;

		/// <summary>
		/// Runs once, before any static member is used, so _builder is set before BuildContainer
		/// can run.
		/// </summary>
		static AutofacContainerBuilder()
		{
			_builder = new AutofacContainerBuilder();
		}

		/// <summary>
		/// Constructs the container in stative fashion,
		/// as it should only be done once, to ensure singleton mechanisms are working properly
		/// </summary>
		/// <returns>Built container</returns>
		internal static IContainer BuildContainer()
		{
			// Each call builds a new container and replaces the one held in _container;
			// ConnectorService.OnStart keeps the returned instance.
			return _builder.Create();
		}

		/// <summary>
		/// Constructs the container object
		/// </summary>
		public IContainer Create()
		{
			// Registrations only take effect when Build runs at the end. For a single resolve, the
			// last registration of a service wins, while all the IFieldMapper registrations are
			// available together as a collection. ITimer is ExternallyOwned, so disposing the
			// container does not dispose the timer; ConnectorService disposes it itself.
			var builder = new ContainerBuilder();

			// Registering timer mechanism, which will be rotated automatically
			builder.RegisterType<ServiceTimer>()
				.As<ITimer>()
				.ExternallyOwned();

			// One shared resolver for the container's lifetime.
			builder.RegisterType<LogDBPathResolver>()
				.As<ILogDBPathResolver>().SingleInstance();

			// The Configurator is constructed here, while Create runs, and reads
			// Constants.ConfigPath at that moment. Every later resolve gets this same object,
			// including the lambdas below that read ConnectorName, LogLevel and
			// SearchResponseBatchSize from it.
			builder.RegisterInstance(new Configurator<ConfigManager.ConfigInstance>(Constants.ConfigPath)).SingleInstance();

			// Shared across all lifetime scopes, so the manager that ConnectorService updates on
			// config change, checks on each timer tick and disposes on stop is one object.
			builder.RegisterType<RabbitMQManager>()
				.As<IRabbitMQManager>().SingleInstance();

			// A new instance is made for each resolve.
			builder.RegisterType<JSONHidePassword>()
				.As<IJSONHidePassword>().InstancePerDependency();

			// As a singleton, this reads the connector name from the configuration once, when the
			// log provider is first resolved.
			builder.Register(component =>
					new ServiceLogProvider(
						component.Resolve<Configurator<ConfigManager.ConfigInstance>>().Config.ConnectorName))
				.As<ILogProvider>().SingleInstance();

			// Registering configuration manager
			builder.RegisterType<global::NetConnectors.Configuration.ConfigManager>()
				.As<IConfigManager>().SingleInstance();

			// Registering event log handler
			builder.Register(component =>
					new SystemLogProvider(
						component.Resolve<Configurator<ConfigInstance>>().Config.ConnectorName))
				.As<IEventLogProvider>();

			// Registering self as parameter, as it might be required as class member for objects when resolving
			builder.Register(c => _container).SingleInstance();

			// Registering log manager
			builder.Register(component => 
					new LogManager(
						component.Resolve<Configurator<ConfigManager.ConfigInstance>>().Config.LogLevel, 
						component.Resolve<IEventLogProvider>(), 
						component.Resolve<ILogProvider>())
			).As<ILogManager>().InstancePerDependency();

			// Registering RabbitMQWorkerBuilder
			builder.RegisterType<RabbitMQWorkerBuilder>()
				.As<IRabbitMQWorkerBuilder>().InstancePerDependency();

			// Registering RabbitMQWorkerBroadcastBuilder
			builder.RegisterType<RabbitMQWorkerBroadcastBuilder>()
				.As<IRabbitMQWorkerBroadcastBuilder>().InstancePerDependency();

			// Registering RabbitMQContextBuilder
			builder.RegisterType<RabbitMQContextBuilder>()
				.As<IRabbitMQContextBuilder>().InstancePerDependency();

			// Registering PipesClient
			builder.RegisterType<PipesClient>()
				.As<IPipesClient>().InstancePerDependency();

			// Registering RabbitMQConnectionParamsBuilder
			builder.RegisterType<RabbitMQConnectionParamsBuilder>()
				.As<IRabbitMQConnectionParamsBuilder>().InstancePerDependency();

			// Registering ProcessProxy
			builder.RegisterType<ProcessProxy>()
				.As<IProcessProxy>().InstancePerDependency();

			// Registering RabbitMQHostBuilder
			builder.RegisterType<RabbitMQHostBuilder>()
				.As<IRabbitMQHostBuilder>().InstancePerDependency();

			// Registering BroadcastRequestValidator
			builder.RegisterType<BroadcastRequestValidator>()
				.As<IBroadcastRequestValidator>().InstancePerDependency();

			// Registering DPAPIWorker
			builder.RegisterType<DPAPIWorker>().As<ICryptoWorker>().InstancePerDependency();

			// Registering Crypt
			builder.Register(c => new SymmetricCrypt(c.Resolve<ICryptoWorker>())).InstancePerDependency();

			// Registering ResponseBuilder
			builder.Register(c => 
				new ResponseBuilder(
					c.Resolve<ILogManager>(), 
					c.Resolve<Configurator<ConfigManager.ConfigInstance>>().Config.SearchResponseBatchSize)
				).As<IResponseBuilder>();

			// Registering ResponseSender
			builder.RegisterType<ResponseSender>().As<IResponseSender>().InstancePerDependency();

			// Registering FieldsValidator
			builder.Register(c => new FieldsValidator(new IFieldValidator[]
			{
				new Communication.FieldsMap.Validators.AttributesValidator(),
				new Communication.FieldsMap.Validators.MetaDataValidator(),
				new Communication.FieldsMap.Validators.RequestIDValidator(),
			})).As<IFieldsValidator>();

			// Registering IdentityValueMapper
			builder.RegisterType<IdentityValueMapper>().As<IFieldMapper>().InstancePerDependency();

			// Registering RequestIDMapper
			builder.RegisterType<RequestIDMapper>().As<IFieldMapper>().InstancePerDependency();

			// Registering ObjTypeMapper
			builder.RegisterType<ObjTypeMapper>().As<IFieldMapper>().InstancePerDependency();

			// Registering ManagedSystemIdMapper
			builder.RegisterType<ManagedSystemIdMapper>().As<IFieldMapper>().InstancePerDependency();

			// Registering ParentAuditLogIdMapper
			builder.RegisterType<ParentAuditLogIdMapper>().As<IFieldMapper>().InstancePerDependency();

			// Registering ProvisionRequestIdMapper
			builder.RegisterType<ProvisionRequestIdMapper>().As<IFieldMapper>().InstancePerDependency();

			// Registering RequestCreatedForSyncIdMapper
			builder.RegisterType<RequestCreatedForSyncIdMapper>().As<IFieldMapper>().InstancePerDependency();

			// Registering RequestParamCreator
			builder.RegisterType<RequestParamCreator>().As<IRequestParamCreator>().InstancePerDependency();

			// Registering IPCStringReader
			builder.RegisterType<IPCStringReader>().As<IIPCStringReader>().InstancePerDependency();

			// Registering IPCJsonReader
			builder.RegisterType<IPCJsonReader>().As<IIPCJsonReader>().InstancePerDependency();

			// Registering DataReceiverCreator
			builder.RegisterType<DataReceiverCreator>().As<IDataReceiverCreator>().InstancePerDependency();

			// Registering DataBroadcastReceiverCreator
			builder.RegisterType<DataBroadcastReceiverCreator>().As<IDataBroadcastReceiverCreator>().InstancePerDependency();

			// Registering PipeHelper
			builder.RegisterType<PipeHelper>().As<IPipeHelper>().InstancePerDependency();

			// Registering RabbitMQDataSenderCreator
			builder.RegisterType<RabbitMQDataSenderCreator>().As<IRabbitMQDataSenderCreator>().InstancePerDependency();

			// Registering RabbitMQBroadcastSenderCreator
			builder.RegisterType<RabbitMQBroadcastSenderCreator>().As<IRabbitMQBroadcastSenderCreator>().InstancePerDependency();

			// Registering TimeHelper
			builder.RegisterType<TimeHelper>().As<ITimeHelper>().InstancePerDependency();

			// Registering GuidGenerator
			builder.RegisterType<GuidGenerator>().As<IGuidGenerator>().InstancePerDependency();

			// Registering IRabbitMQConnectionParamsHelper
			builder.RegisterType<RabbitMQConnectionParamsHelper>().As<IRabbitMQConnectionParamsHelper>().InstancePerDependency();

			// The assignment must happen before anything resolves IContainer. Until then the
			// self-registration lambda returns the field's earlier value, which is null on the
			// first call.
			_container = builder.Build();

			// The same instance is held in _container for the self-registration.
			return _container;
		}
	}
}

/*
 * Entry point. From an interactive session the service runs in the console until a line is
 * entered; otherwise the service control manager hosts a ConnectorService instance.
 */
using NetConnectors.Helpers;

namespace NetConnectors
{
    using System.ServiceProcess;

    internal static class Program
        {
            /// <summary>
            /// Program should be run as console if user interactive is set
            /// </summary>
            private static void Main()
            {
                ConnectorService service = new ConnectorService();

                if (System.Environment.UserInteractive)
                {
                    service.RunAsConsole(args: null);
                }
                else
                {
                    // ServiceBase.Run blocks until the service stops.
                    ServiceBase.Run(new ServiceBase[]
                    {
                        new ConnectorService()
                    });
                }
            }
        }
    }

/*
 * Handles the initNetFilter command by reading driverName from the request JSON. It stores that
 * value on the NetFilter SDK parameters resolved from the IoC container.
 */
using System;
using Hydra.Sdk.Windows.IoC;
using Newtonsoft.Json.Linq;
using WindowsService.Foundation.Firewall.NetFilter;
using WindowsService.Management.Commands.BaseClasses;

namespace WindowsService.Management.Commands
{
    class ManagementInitNetFilterCommand : ManagementCommand
    {
        public override bool CanHandle(string data)
        {
            return HasCommandName(data, "initNetFilter");
        }

        public override string Handle(string data)
        {
            try
            {
                // An exception from parsing the data, reading the field or resolving the
                // parameters is caught below and reported as an error result.
                var driverName = (string)GetJsonObject(data)["driverName"];

                HydraIoc.Container.Resolve<INetFilterSdkParameters>().DriverName = driverName;

                return SuccessResult();
            }
            catch (Exception)
            {
                return ErrorResult();
            }
        }
    }
}

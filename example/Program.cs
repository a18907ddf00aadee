using System;
using System.Threading.Tasks;
using AutoMapper;
using EVBERO.CommissionEngine.Persistence.OT;
using EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.OT;
using EVBERO.PluginHost.Common.DataContract;
using EVBERO.PluginHost.Common.DataContract.Adapter;
using EVBERO.PluginHost.Common.DataContract.Plugin;
using Microsoft.Extensions.Logging.Abstractions;

namespace Example
{
    /// <summary>
    /// Does the host's part: runs the plug-in once on the JSON data file named by the one argument
    /// and prints what it hands back.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            IBasePluginAsync plugin = new Plugin(new JsonFileUnitOfWork(args[0]), NullLogger<Plugin>.Instance, new MapperConfiguration(cfg => { }).CreateMapper());
            AdapterResult result = await plugin.RunAsync(new DataBag<object>());
            foreach (var entry in result.ResultBag.ContextData)
            {
                Console.WriteLine($"{entry.Key}: {entry.Value}");
            }
        }
    }
}

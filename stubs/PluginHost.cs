// Stand-in for the plug-in host's contract library: the data bag, the adapter result and the
// plug-in interface that the host loads.
using System.Collections.Generic;
using System.Threading.Tasks;
using EVBERO.PluginHost.Common.DataContract.Adapter;

namespace EVBERO.PluginHost.Common.DataContract
{
    public class DataBag<T>
    {
        public Dictionary<string, T> ContextData { get; } = new Dictionary<string, T>();
    }
}

namespace EVBERO.PluginHost.Common.DataContract.Adapter
{
    public class AdapterResult
    {
        public DataBag<object> ResultBag { get; } = new DataBag<object>();
    }
}

namespace EVBERO.PluginHost.Common.DataContract.Plugin
{
    public interface IBasePluginAsync
    {
        int PluginID { get; set; }

        Task<AdapterResult> RunAsync(DataBag<object> adapterDataBag);
    }
}

// Stand-in for the commission engine's shared contract library: the result keys and status values
// that a plug-in hands the host, and the log types.
namespace EVBERO.CommissionEngine.Common.DataContract
{
    public static class Constant
    {
        public const string Plugin_Process_Key_ProcessPayment = "ProcessPayment";
        public const string Plugin_Process_Status = "Status";
        public const string Plugin_Process_Status_Success = "Success";
        public const string Plugin_Process_Status_Faild = "Faild";
        public const string Plugin_Process_Status_Faild_Reason = "FaildReason";
    }

    public enum LogType
    {
        Info = 1
    }
}

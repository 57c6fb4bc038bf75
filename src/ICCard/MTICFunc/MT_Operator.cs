using LocalService.Service.ICCard.MHICFunc;

namespace LocalService.Service.ICCard.MTICFunc
{
    /// <summary>
    /// Serial M1 reader behind MT_32.dll at 9600 baud, driven through the same rf_* exports as
    /// MH_Operator.
    /// </summary>
    public class MT_Operator : MH_Operator
    {
        public MT_Operator() : base("MT_32.dll", 9600) { }
    }
}

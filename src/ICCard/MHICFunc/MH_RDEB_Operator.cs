namespace LocalService.Service.ICCard.MHICFunc
{
    /// <summary>
    /// The same serial reader family as MH_Operator, set to 115200 baud.
    /// </summary>
    public class MH_RDEB_Operator : MH_Operator
    {
        public MH_RDEB_Operator() : base("mwrf32.dll", 115200) { }
    }
}

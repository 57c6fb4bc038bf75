namespace LocalService.Service.ICCard.MHICFunc
{
    /// <summary>
    /// Serial M1 reader behind mwrf32.dll at 9600 baud. The flow is MH_RF_U010_Operator's; only the
    /// device is opened with rf_init on serial port Port and closed with rf_exit.
    /// </summary>
    public class MH_Operator : MH_RF_U010_Operator
    {
        //打开串口
        private delegate int MH_rf_initDelegate(int port, int baud);
        private MH_rf_initDelegate MH_rf_init;

        //关闭串口
        private delegate short MH_rf_exitDelegate(int icdev);
        private MH_rf_exitDelegate MH_rf_exit;

        private int baud;

        public MH_Operator() : this("mwrf32.dll", 9600) { }

        protected MH_Operator(string dllName, int baud) : base(dllName)
        {
            this.baud = baud;
        }

        /// <summary>
        /// Returns the device handle; zero or less means the port could not be opened.
        /// </summary>
        protected override int rf_usbopen()
        {
            MH_rf_init = Invoke("rf_init", typeof(MH_rf_initDelegate)) as MH_rf_initDelegate;
            if (MH_rf_init != null) return MH_rf_init(int.Parse(Port), baud);
            return 100;
        }

        /// <summary>
        /// UnLoadDll runs even when the rf_exit export is not found.
        /// </summary>
        protected override short rf_usbclose(int icdev)
        {
            short result = 100;
            MH_rf_exit = Invoke("rf_exit", typeof(MH_rf_exitDelegate)) as MH_rf_exitDelegate;
            if (MH_rf_exit != null) result = MH_rf_exit(icdev);
            UnLoadDll();
            return result;
        }
    }
}

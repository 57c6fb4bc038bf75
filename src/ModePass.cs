namespace LocalService.Service
{
    /// <summary>
    /// 参数传递方式
    /// </summary>
    public enum ModePass
    {
        /// <summary>
        /// 按值传递
        /// </summary>
        ByValue = 1,
        /// <summary>
        /// 按引用传递
        /// </summary>
        ByRef = 2
    }
}

namespace IdFenbeza.Comm
{
    /// <summary>
    /// 读卡器的硬件接口类型
    /// </summary>
    public enum ShengTypes
    {
        Lpt
    }
}

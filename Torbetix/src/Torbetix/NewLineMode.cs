namespace Torbetix
{
    public enum NewLineMode
    {
        /// <summary>
        /// None is 0; the rest follow in declared order.
        /// </summary>
        None,
        CrLf, // 0x0d0a \r\n
        Cr, // 0x0d \r
        Lf  // 0x0a \n
    }
}

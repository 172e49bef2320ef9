/*
 * Turns a reader port name into a number: only an LPT name on the Lpt interface yields one, and
 * anything else raises.
 */
using System;

namespace IdFenbeza.Comm
{
    public class Idport
    {
        /// <summary>
        /// 把端口名称转换成读卡器InitComm使用的端口号,如"LPT1"->1,不区分大小写
        /// </summary>
        public int ModeByHardface(ShengTypes type, string port)
        {
            if (type == ShengTypes.Lpt && port.StartsWith("LPT", StringComparison.OrdinalIgnoreCase))
            {
                // The rest of the name must parse as an integer, so "LPT" alone or "LPT1x" throws
                // FormatException.
                return int.Parse(port.Substring(3));
            }
            throw new ArgumentException("端口名称无效: " + port);
        }
    }
}

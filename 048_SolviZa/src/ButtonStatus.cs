/*
 * Byte-sized enum naming four button states: enable, disable, hide, show.
 */
using System.Windows.Forms;

namespace SolviZa
{
    public enum ButtonStatus : byte
    {
        /// <summary>
        /// Numbering starts at 1, so the default value zero matches no member.
        /// </summary>
        ButtonEnable = 1,
        ButtonDisable = 2,
        ButtonInvisible = 3,
        ButtonVisible = 4,
    }
}

/*
 * Lists the command identifiers of the printer language as one enum, grouped by region into
 * control codes, global settings, label, system-level and general barcode commands.
 */
namespace Garmerel.AvxPrint
{
    /// <summary>
    /// EPL203S语言
    /// </summary>
    public enum EPL201
    {
        #region 控制码
        /// <summary>
        /// No values are assigned, so members are numbered by position from zero: Null is 0 and is
        /// also default(EPL201). Inserting or reordering members shifts every later value.
        /// </summary>
        Null,
        End,
        CR,
        LF,
        FF,
        EM,
        Ctrl,
        PrintA,
        PrintK,
        PrintH,
        US,
        ESC_00,
        ESC_01,
        ESC_02,
        ESC_03,
        ESC_04,
        ESC_05,
        ESC_06,
        ESC_07,
        ESC_08,
        ESC_25h,
        ESC_A,
        ESC_H,
        ESC_T,
        ESC_W,
        ESC_c_1,
        ESC_e,
        ESC_K,
        ESC_F,
        ESC_M,
        ESC_X,
        ESC_Y,
        ESC__1,
        ESC__2,
        #endregion

        #region 全局设置命令
        /// <summary>
        /// Numbering carries on across regions: the 34 control codes take 0 to 33, so FS_02V is 34.
        /// </summary>
        FS_02V,
        FS_04L,
        FS_04S,
        FS_06M,
        FS_07S1,
        FS_0,
        #endregion
        #region 标签类命令
        FS_A,
        FS_B,
        FS_C,
        FS_D,
        FS_F,
        FS_G,
        #endregion
        #region 系统级命令
        FS_d160,
        FS_d240,
        FS_f,
        FS_h,
        FS_m,
        FS_w,
        #endregion
        #region 一般条码命令
        FS_p,
        FS_t,
        FS_3B,
        /// <summary>
        /// FS_b is the last member, with value 55.
        /// </summary>
        FS_b,
        #endregion
    }
}

/*
 * Holds one channel/range/segment's calibration gain and offset in both integer and float form,
 * together with segment boundary counts, status flags and the data needed for upload. Each K/B set
 * is kept three times: the live values, a "Before" snapshot and a "Saved" snapshot, and the
 * methods copy whole groups between them. The integer and float groups are copied by separate
 * methods, so a caller that uses both must call both.
 */
using System;
using System.Collections.Generic;

namespace Common.Cail.Calculate
{
    /// <summary>
    /// 一个通道一个量程一个分段的校准值(K/B)
    /// </summary>
    public class KBValue
    {
        public KBValue() { }

        //整型KB
        public int lDA_K;
        public int lDA_B;
        public int lAD_K;
        public int lAD_B;
        //浮点KB
        public float fDA_K;
        public float fDA_B;
        public float fAD_K;
        public float fAD_B;

        //分段高低点(DA/AD码值)
        public int nDALowPoint;
        public int nDAHighPoint;
        public int nADLowPoint;
        public int nADHighPoint;

        /// <summary>
        /// A new record is marked uninitialised until calibration code changes its state.
        /// </summary>
        public CailEnum.KBValueStatus nState = CailEnum.KBValueStatus.KB_VALUE_UNINIT;
        /// <summary>已计算出新的KB</summary>
        public bool bIsCalibrate;
        public bool bError;
        /// <summary>已写入通道</summary>
        public bool bWritten;

        //上传信息
        public byte byCaliType;
        public double rangeVal;
        /// <summary>
        /// Starts as null; it must be assigned before entries are added.
        /// </summary>
        public Dictionary<string, long> dicCaliTaskID;
        public int Devid;
        public ushort ZwjId;
        public string ZwjIP;
        public int Chlid;
        public DateTime StartTime;
        public double lowSetValue;
        public double highSetValue;
        public int segment_id;
        public short err_code;

        //计算前的值
        public int lDA_K_Before, lDA_B_Before, lAD_K_Before, lAD_B_Before;
        public float fDA_K_Before, fDA_B_Before, fAD_K_Before, fAD_B_Before;
        //最后一次写入通道的值
        public int lDA_K_Saved, lDA_B_Saved, lAD_K_Saved, lAD_B_Saved;
        public float fDA_K_Saved, fDA_B_Saved, fAD_K_Saved, fAD_B_Saved;

        /// <summary>计算覆盖前保存原值</summary>
        public void l_Save_Temp_Copy()
        {
            // Must be called before new integer K/B values overwrite the live fields, or
            // Before_Copy_After has nothing valid to restore.
            lDA_K_Before = lDA_K; lDA_B_Before = lDA_B; lAD_K_Before = lAD_K; lAD_B_Before = lAD_B;
        }

        public void f_Save_Temp_Copy()
        {
            fDA_K_Before = fDA_K; fDA_B_Before = fDA_B; fAD_K_Before = fAD_K; fAD_B_Before = fAD_B;
        }

        /// <summary>写入成功后记下已写入的值</summary>
        public void l_Save_Copy()
        {
            // Copies only the integer group; f_Save_Copy does the same for the floats.
            lDA_K_Saved = lDA_K; lDA_B_Saved = lDA_B; lAD_K_Saved = lAD_K; lAD_B_Saved = lAD_B;
        }

        public void f_Save_Copy()
        {
            fDA_K_Saved = fDA_K; fDA_B_Saved = fDA_B; fAD_K_Saved = fAD_K; fAD_B_Saved = fAD_B;
        }

        /// <summary>不导入新KB：恢复计算前的值</summary>
        public void Before_Copy_After()
        {
            // Rolls back only the integer K/B; the flags and the Saved group are left unchanged.
            lDA_K = lDA_K_Before; lDA_B = lDA_B_Before; lAD_K = lAD_K_Before; lAD_B = lAD_B_Before;
        }

        public void f_Before_Copy_After()
        {
            fDA_K = fDA_K_Before; fDA_B = fDA_B_Before; fAD_K = fAD_K_Before; fAD_B = fAD_B_Before;
        }

        public void SetKBWritten()
        {
            // Only sets the flag; it does not snapshot the written values, so l_Save_Copy /
            // f_Save_Copy are still needed.
            bWritten = true;
        }
    }
}

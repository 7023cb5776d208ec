/*
 * Base class for a multimeter driver: it holds the shared configuration, CaliFunction and log
 * sink, owns one background reading thread, and converts the latest reading into base units.
 * Connect, Stop, GetMultValueThread and both Config overloads throw here, so a usable driver must
 * override them. StartMeasurement clears _dActualMultValue and starts GetMultValueThread; the
 * GetMultValues overloads read that field, and StopMeasurement aborts the thread and clears the
 * field. The protected helpers pick a shunt value or the first meter range in a predefined list
 * that covers a given value.
 */
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using Common.Resource;
using System;
using System.Data;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using Common.Unit;


namespace DorveMex.BLL
{
    /// <summary>
    /// 万用表的基类
    /// </summary>
    public class MultimeterImp
    {
        /// <summary>
        /// 系统配置
        /// </summary>
        protected CaliSystemConfig _configCali;

        /// <summary>
        /// 校准功能类
        /// </summary>
        protected CaliFunction _caliFunction;

        /// <summary>
        /// 信息错误显示
        /// </summary>
        protected ITipLog _logInfo;

        /// <summary>
        /// 获取实际测量值的线程
        /// </summary>
        protected Thread _threadGetMultValue;

        /// <summary>
        /// Latest meter reading, shared between the reading thread and callers. Every GetMultValues
        /// overload treats 0 as "no reading" and returns 0 without unit conversion.
        /// </summary>
        public double _dActualMultValue;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="configCali">校准系统配置</param>
        /// <param name="caliFunction">校准功能</param>
        public MultimeterImp(CaliSystemConfig configCali, CaliFunction caliFunction, ITipLog logInfo)
        {
            _configCali = configCali;
            _caliFunction = caliFunction;
            _logInfo = logInfo;
        }
        /// <summary>
        /// 链接
        /// </summary>
        public virtual bool Connect(CailBox multiBox)
        {
            throw new Exception("No implementation!");
        }

        /// <summary>
        /// 停止
        /// </summary>
        public virtual void Stop()
        {
            throw new Exception("No implementation!");
        }

        /// <summary>
        /// 开始测量
        /// </summary>
        public virtual void StartMeasurement()
        {
            // Reset first so readers get 0 until a new reading arrives. A second call while the
            // thread is still alive keeps that thread and only clears the value.
            _dActualMultValue = 0;
            if (_threadGetMultValue == null || _threadGetMultValue.IsAlive == false)
            {

                _threadGetMultValue = new Thread(GetMultValueThread);
                // A background thread does not keep the process alive when the application exits.
                _threadGetMultValue.IsBackground = true;
                _threadGetMultValue.Start();
            }
        }

        /// <summary>
        /// 获取万用表实际值的线程
        /// </summary>
        protected virtual void GetMultValueThread()
        {
            throw new Exception("No implementation!");
        }

        /// <summary>
        /// 停止万用表的测量
        /// </summary>
        public virtual void StopMeasurement()
        {
            // Only a live thread is aborted and released. The value is cleared in every case, so
            // later GetMultValues calls return 0.
            if (_threadGetMultValue != null && _threadGetMultValue.IsAlive == true)
            {

                _threadGetMultValue?.Abort();
                _threadGetMultValue = null;
            }
            _dActualMultValue = 0;
        }

        /// <summary>
        /// 获取实际值
        /// </summary>
        /// <returns></returns>
        public double GetMultValues(CailBox toolBox, CailBox multiBox, int nToolRangeIndex, byte byCaliType, int chlID)
        {
            var multValue = _dActualMultValue;
            if (_dActualMultValue == 0)
            {
                return 0;
            }
            else
            {
                // Voltage types convert the reading from volts. For current, the reading is taken
                // as amps directly when IsGetDCI is set; otherwise it is divided by the shunt
                // value in milliohms. For example, a reading of 50 with a 5 mOhm shunt gives 50 /
                // 5 = 10, converted as amps.
                if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Voltage)
                {
                    return SystemUnit.ToBaseValue(multValue, UnitIndex.V);
                }
                else if (_configCali.IsGetDCI)
                {
                    return SystemUnit.ToBaseValue(multValue, UnitIndex.Amp);
                }
                else
                {

                    var splitFlow = GetSplitFlow(toolBox, multiBox, nToolRangeIndex, chlID);
                    return SystemUnit.ToBaseValue(multValue / SystemUnit.ToDisplayValue(splitFlow, UnitIndex.mOhm), UnitIndex.Amp);
                }
            }
        }
        /// <summary>
        /// 获取万用表值
        /// </summary>
        /// <returns></returns>
        public double GetMultValues(byte byCaliType)
        {
            var multValue = _dActualMultValue;
            if (_dActualMultValue == 0)
            {
                return 0;
            }
            else
            {
                // This overload never divides by a shunt; a non-voltage reading is always
                // converted as amps.
                if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Voltage)
                    return SystemUnit.ToBaseValue(multValue, UnitIndex.V);

                return SystemUnit.ToBaseValue(multValue, UnitIndex.Amp);
            }
        }
        /// <summary>
        /// 获取万用表值
        /// </summary>
        /// <returns></returns>
        public double GetMultValues(CailBox Box, int nRangeIndex, byte byCaliType)
        {
            var multValue = _dActualMultValue;
            if (_dActualMultValue == 0)
            {
                return 0;
            }
            else
            {
                if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Voltage)
                {
                    return SystemUnit.ToBaseValue(multValue, UnitIndex.V);
                }
                else
                {
                    // Only when both NoToolAutoCaliMode and MultReadShuntVolt are set is the
                    // reading divided by the impedance configured for this range index in
                    // DicNoToolImpedance, in milliohms. Otherwise it is converted as amps
                    // directly.
                    if (_configCali.NoToolAutoCaliMode && _configCali.MultReadShuntVolt)
                    {
                        BoxCalc.GetBoxCurrRangeVal(Box, nRangeIndex);
                        var resis = _configCali.DicNoToolImpedance[nRangeIndex];
                        return SystemUnit.ToBaseValue(multValue / SystemUnit.ToDisplayValue(resis, UnitIndex.mOhm), UnitIndex.Amp);
                    }
                    return SystemUnit.ToBaseValue(multValue, UnitIndex.Amp);
                }
            }
        }
        /// <summary>
        /// 配置万用表端口
        /// </summary>
        /// <param name="box"></param> 盒子类
        /// <param name="nRangeIndex"></param> 下位机索引
        /// <param name="byCaliType"></param> 校准类型
        /// <param name="nToolRangeIndex"></param> 工装盒子量程索引
        public virtual void Config(CaliChannel caliChl, CailBox toolBox, CailBox multiBox, int nRangeIndex, byte byCaliType, int nToolRangeIndex)
        {
            throw new Exception("No implementation!");
        }
        /// <summary>
        /// 配置万用表端口
        /// </summary>
        /// <param name="box"></param>
        /// <param name="nRangeIndex"></param>
        /// <param name="byCaliType"></param>
        public virtual void Config(CaliChannel caliChl, int nRangeIndex, byte byCaliType, bool IsSplitflow = false, double dSplitFlow = 0)
        {
            throw new Exception("No implementation!");
        }
        /// <summary>
        /// 获取截流值
        /// </summary>
        /// <param name="toolBox"></param>
        /// <param name="multiBox"></param>
        /// <param name="nToolRangeIndex"></param>
        /// <param name="chlID"></param>
        /// <returns></returns>
        protected double GetSplitFlow(CailBox toolBox, CailBox multiBox, int nToolRangeIndex, int chlID)
        {
            // The result comes from the tool box in both branches: per range and channel from
            // GetSplitFlowMr for a multi-range tool, otherwise toolBox.SplitFlow.
            var splitFlow = multiBox.SplitFlow;
            //是否是不同截流值
            if (BoxCalc.IsMultRangeTool(toolBox))
            {
                splitFlow = BoxCalc.GetSplitFlowMr(toolBox, nToolRangeIndex, chlID);
            }
            else
            {
                splitFlow = toolBox.SplitFlow;
            }
            return splitFlow;
        }

        /// <summary>
        /// 获取合适的万用表电压量程(电阻测试)
        /// </summary>
        /// <param name="nVoltRangeValue">标准单位</param>
        /// <returns></returns>
        protected CailEnum.MeterVolRange GetAppropMeterVoltRange(double nVoltRangeValue)
        {
            // Converts to volts and returns the first entry of defMeterVolRange whose value is at
            // least that, so the choice depends on the list's order. If no entry is large enough,
            // diafVR1V is returned.
            var range = SystemUnit.ToDisplayValue(nVoltRangeValue, UnitIndex.V);
            var retVal = CailEnum.MeterVolRange.diafVR1V;
            foreach (var item in CailEnum.defMeterVolRange)
            {
                if (range <= CailEnum.GetValue(item))
                {
                    retVal = item;
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// 获取合适的万用表电压量程(电流测试)
        /// </summary>
        /// <param name="nCurrRangeValue">标准单位</param>
        /// <param name="fSplitFlow">比率</param>
        /// <returns></returns>
        protected CailEnum.MeterVolRange GetAppropMeterVoltRange(double nCurrRangeValue, double fSplitFlow)
        {
            // Expected shunt voltage is amps times milliohms, which gives millivolts: 2 A × 5 mOhm
            // = 10. That value is then matched against the range list the same way, falling back
            // to diafVR1V.
            var vol = SystemUnit.ToDisplayValue(nCurrRangeValue, UnitIndex.Amp) * SystemUnit.ToDisplayValue(fSplitFlow, UnitIndex.mOhm);
            var retVal = CailEnum.MeterVolRange.diafVR1V;
            foreach (var item in CailEnum.defMeterVolRange)
            {
                if (vol <= CailEnum.GetValue(item))
                {
                    retVal = item;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// 获取合适的万用表电流量程
        /// </summary>
        /// <param name="nCurrRangeValue">标准单位</param>
        /// <returns></returns>
        protected CailEnum.MeterCurrRange GetAppropMeterCurRange(double nCurrRangeValue)
        {
            // Same first-fit search over defMeterCurrRange using the current in amps. If no entry
            // covers the value, diaf10A is returned.
            var curr = SystemUnit.ToDisplayValue(nCurrRangeValue, UnitIndex.Amp);

            var retVal = CailEnum.MeterCurrRange.diaf10A;
            foreach (var item in CailEnum.defMeterCurrRange)
            {
                if (curr <= CailEnum.GetValue(item))
                {
                    retVal = item;
                    break;
                }
            }
            return retVal;
        }
    }
}

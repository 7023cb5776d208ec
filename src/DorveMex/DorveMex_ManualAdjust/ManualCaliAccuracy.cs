/*
 * Runs manual calibration work on one channel at a time: ManualCaliAccuracy checks accuracy
 * against a set value, and ManualEquipAdjust drives a low and a high adjustment point and then
 * computes and writes KB values. Each run method checks or prepares its CaliGridDate, occupies the
 * channel, switches it into a calibration mode, sets the working condition for boxes other than
 * BOX_SOLE, and then starts one background sampling thread. That thread waits for the output to
 * settle, then loops without end, reading voltage and current, storing the chosen reading in the
 * grid row's ShowValue and raising display callbacks. CalculatePrec reads that ShowValue, so
 * sampling must have run first. Stop aborts the thread and then shuts, ends and releases the
 * channel.
 */
using Common;
using Common.Cail;
using static Common.Cail.CailEnum;
using Common.Cail.Calculate;
using Common.Log;
using Common.Resource;
using Frm.Setup;
using Network;
using System;
using System.Collections.Generic;
using System.Threading;
using static Common.Cail.CaliRecord;

namespace DorveMex.BLL
{
    /// <summary>
    /// Accuracy check: Run prepares the channel and starts sampling, the sampling thread keeps
    /// cgd.ShowValue current, and CalculatePrec turns it into an error string and code.
    /// </summary>
    public class ManualCaliAccuracy
    {
        #region 字段
        /// <summary>
        /// Placeholder logger; the constructor always replaces it with the logInfo it is given.
        /// </summary>
        ITipLog _logInfo = new DefaultCaliInfo();

        //校准系统配置
        CaliSystemConfig _configCali;

        //通道占用
        ChlOperation _chlQccupy = null;

        //校准功能
        CaliFunction _caliFunction = null;

        //工作状态设置
        DoSetChlWorkPro _doSetChlWorkPro = null;

        // 采样线程
        System.Threading.Thread _threadSampling;

        //采样
        Sample _sample;


        //回调 显示刷新
        public System.Action<CaliGridDate> actSamplValues;
        //采样字符串取样显示
        public event Action<string> actAutoCaliSamp;

        /// <summary>
        /// Passed by ref into every CalculatePrec call; because it is a field, its contents carry
        /// over from one calculation to the next on this instance.
        /// </summary>
        Dictionary<string, bool> _dicOneCaliErr = new Dictionary<string, bool>();

        /// <summary>
        /// Keeps the result of the last calculation (strError, Err_code); CalculatePrec and
        /// Error_code both read from this one object.
        /// </summary>
        DoCalculatePrec _doCalculatePrec = null;
        #endregion

        #region 构造函数
        /// <summary>
        /// 校准准确性构造函数
        /// </summary>
        /// <param name="caliFunction">校准功能实现类</param>
        public ManualCaliAccuracy(List<Client> listClient, CaliSystemConfig configCali, CaliFunction caliFunction, ITipLog logInfo)
        {
            _configCali = configCali;
            // Channel occupy, shut and release all go through this one object, so Run and Stop
            // must be given the same CaliChannel.
            _chlQccupy = new ChlOperation(configCali,listClient, caliFunction, logInfo);
            _logInfo = logInfo;
            _caliFunction = caliFunction;
            _doSetChlWorkPro = new DoSetChlWorkPro(_caliFunction);
            // Built with false as its fourth argument; ManualEquipAdjust builds its Sample with
            // true.
            _sample = new Sample(configCali, _caliFunction, _logInfo, false, null);

            _doCalculatePrec = new DoCalculatePrec(configCali);
           
        }
        #endregion

        #region 自动校准准确性
        /// <summary>
        /// 执行校准准确性 ，
        /// </summary>
        /// <param name="cgd"></param>
        public void Run(CaliGridDate cgd)
        {

            CaliChannel caliChl = cgd.caliChl;
            int nRangeIndex = cgd.nRangeIndex;
            int segIndex = cgd.segIndex;
            byte byCaliType = cgd.byCaliType;
            Double dblReleaseSetValue = cgd.SetValue;
            // The start time is stamped before any channel command, so it is set even when
            // occupying the channel later fails.
            cgd.StartTime = DateTime.Now;

            //设置步骤，表码模式
            CaliWorkType.GetStepAndMeterMode(ref cgd);


            // Occupying comes first; on failure the method logs and returns before any mode change
            // or sampling starts.
            if (!_chlQccupy.Qccupy(caliChl))
            {
                _logInfo.SendTip(Leaver.Err,
                    string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString()));
                return;
            }

            // The accuracy run uses ChlEndCali, while the adjustment runs use ChlStartCali. If
            // this fails the channel stays occupied until Stop releases it.
            if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
            {
                _logInfo.SendTip(Leaver.Err,
                   string.Format(Resource1.ChlFailedEnterEndAdjustment, caliChl.ToString()));
                return;
            }

            // BOX_SOLE boxes skip the working-condition setup; the sampling loop also blanks their
            // current reading.
            if (caliChl.Box.boxType != BoxType.BOX_SOLE)
            {
                _logInfo.SendTip(Leaver.Instructions,
               string.Format(Resource2.ChlSetWork, caliChl.ToString(), cgd.cmdMode.ToString()));

                if (!_doSetChlWorkPro.DoSetChl(cgd.cmdMode, caliChl.Box,
                   caliChl.ChlID, nRangeIndex, cgd.ActualReleaseValue))
                {
                    // Unlike the earlier failures this throws instead of returning, so the caller
                    // must handle it and call Stop to free the occupied channel.
                    throw new Exception(string.Format(Resource2.ChlSetWork, caliChl.ToString(), cgd.cmdMode.ToString()));
                }
            }

            // At most one sampling thread runs per instance. If one is still alive, the new cgd is
            // not sampled, and the old loop keeps updating the previous row.
            if (_threadSampling == null || _threadSampling.IsAlive == false)
            {
                _threadSampling = new Thread(CycleSampling);
                _threadSampling.IsBackground = true;
                _threadSampling.Start(cgd);
            }
        }
        #endregion

        #region 终止操作
        /// <summary>
        /// 停止
        /// </summary>
        /// <param name="caliChl"></param>
        public void Stop(CaliChannel caliChl)
        {
            // The thread is aborted before the channel is shut, so the loop stops reading a
            // channel that is being turned off.
            if (_threadSampling != null && _threadSampling.IsAlive) _threadSampling.Abort();
            // A null channel still stops sampling but skips all channel cleanup.
            if (caliChl == null) return;
            // Shut and release failures are only logged, so release is still attempted when shut
            // fails.
            if (!_chlQccupy.ChlShut(caliChl))
            {
                _logInfo.SendTip(Leaver.Err,
                    string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
            }
            if (!_chlQccupy.Release(caliChl))
            {
                _logInfo.SendTip(Leaver.Err,
                    string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
            }

        }
        #endregion

        #region 自动校准采样
        /// <summary>
        /// 循环取样
        /// </summary>
        /// <param name="obj"></param>
        private void CycleSampling(object obj)
        {
            try
            {
                // Runs first on the new thread, before any Resource string is formatted in this
                // loop.
                BTS.RefreshLanguage(_configCali.Language, null, true);

                // If obj is not a CaliGridDate, cgd is null and the next access throws; the catch
                // below logs that and the thread ends.
                CaliGridDate cgd = obj as CaliGridDate;

                int Wait = ToolWaitTime.GetVoltOutputWait(_configCali);
                _logInfo.SendTip(Leaver.Instructions,
                    string.Format(Resource2.ChannelVoltageStabilizationTimeMs, cgd.caliChl.ToString(), Wait));
                // Thread.Sleep takes milliseconds, so Wait is the settle time in ms before the
                // first reading.
                Thread.Sleep(Wait);

                #region 采样
                // Builds a multi-line status text: calibration type and set value, channel and
                // point number (precIndex + 1, so the first point shows as 1), the voltage sample
                // and, when present, the current sample.
                Action<Double, Double> actSmalpleValue = (dVolt, dCur) =>
                {
                    string sampleValue;

                    {
                        string strClient = "----------------" + Resource.status + "----------------\r\n";

                        strClient += string.Format(Resource.CaliType +"：{0} ---- {1}\r\n", 
                            CaliType.Text(cgd.RowType),CaliType.byCaliTypeDisplayValue_Unit(cgd.byCaliType,cgd.SetValue));
                        strClient += string.Format(Resource2.CalibrationChannelNumberChannelPoint + "\r\n",
                            cgd.caliChl.ChlID, cgd.precIndex + 1);

                        strClient += "----------------" + Resource.Sampling + "----------------\r\n";
                        strClient += string.Format(Resource.VoltSampleValue + "：{0}",
                            CaliType.byCaliTypeDisplayValue_Unit((byte)0x11, dVolt));

                        //台体这个值 我也不知道是采的什么
                        strClient += "  ";
                        // A negative current means there is none to show. For a BOX_SOLE box the
                        // loop passes -1, so only the voltage line appears.
                        if (dCur >= 0.00)
                        {
                            strClient += string.Format(Resource.CurrSampleValue + "：{0}",
                                CaliType.byCaliTypeDisplayValue_Unit((byte)0x12, dCur));
                        }
                        sampleValue = strClient;
                    }

                    if (actAutoCaliSamp != null)
                        actAutoCaliSamp(

                            sampleValue

                            );

                };
                #endregion

                int iTestTime = 0;
                // Never ends on its own; only Stop's Abort or an exception from sampling leaves
                // the loop.
                while(true)
                {
                    // 读取通道
                    double dInVolt = 0.0, dInCurr = 0.00, dMeterValue = 0.0;

                    // Fills both voltage and current through ref, whichever quantity is being
                    // calibrated.
                    _sample.torsaLixDoSampleAllMr(cgd.caliChl, cgd.byCaliType, cgd.nRangeIndex, ref dInVolt, ref dInCurr);

                    // Picks the reading that matches the calibration type: voltage types use
                    // dInVolt, all others use dInCurr.
                    if (CaliType.GetMultType(cgd.byCaliType) == MultType.Volt)
                    {
                        dMeterValue = dInVolt;
                    }
                    else
                    {
                        dMeterValue = dInCurr;
                    }

                    // Applied after dMeterValue is chosen, so the -1 affects only the display
                    // text, not ShowValue.
                    if (cgd.caliChl.Box.boxType == BoxType.BOX_SOLE) dInCurr = -1;

                    // Written on this background thread into the same object that CalculatePrec
                    // later reads on the caller's thread.
                    cgd.ShowValue = dMeterValue;

                    // 显示
                    if (actSmalpleValue != null)
                        actSmalpleValue.BeginInvoke(dInVolt, dInCurr, null, null);
                    // BeginInvoke runs both callbacks on pool threads, so the loop does not wait
                    // for the UI, and handlers can run out of order. actSamplValues gets the same
                    // cgd object each time.
                    if (actSamplValues != null)
                        actSamplValues.BeginInvoke(cgd, null, null);

                    // Pause between readings, taken from the configuration on every pass.
                    System.Threading.Thread.Sleep(_configCali.RetestWaitTimeInter);

                    iTestTime++;
                }

            }
            catch(Exception ex)
            {
                // Any failure, including the abort raised by Stop, is logged here as an error and
                // the thread ends.
                LogNC.LogErr("ManualCaliAccuracy CycleSampling Exception:" + ex.ToString());
            }
        }
        #endregion

        #region 计算误差
        /// <summary>
        /// Loads the segment data for the channel, type and range, then compares SetValue,
        /// MeterValue and the sampled ShowValue. Returns the error text left by that calculation.
        /// </summary>
        public string CalculatePrec(CaliGridDate cgd)
        {
            CaliChannel caliChl = cgd.caliChl;
            int nRangeIndex = cgd.nRangeIndex;
            byte byCaliType = cgd.byCaliType;

            _doCalculatePrec.UpdateInitSeg(caliChl,byCaliType,nRangeIndex);

            _doCalculatePrec.CalculatePrec(cgd.SetValue, cgd.MeterValue, cgd.ShowValue,
                ref _dicOneCaliErr, false);

            return _doCalculatePrec.strError;
        }

        /// <summary>
        /// Returns the code from the most recent CalculatePrec on this instance.
        /// </summary>
        public short Error_code()
        {
            return _doCalculatePrec.Err_code;
        }
        #endregion
    }
    /// <summary>
    /// 手动设备调整
    /// </summary>
    public class ManualEquipAdjust
    {
        #region 字段
        /// <summary>
        /// Placeholder logger, replaced in the constructor.
        /// </summary>
        ITipLog _logInfo = new DefaultCaliInfo();

        //校准系统配置
        CaliSystemConfig _configCali;

        //校准功能
        CaliFunction _caliFunction = null;

        //通道占用
        ChlOperation _chlQccupy = null;

        //工作状态设置
        DoSetChlWorkPro _doSetChlWorkPro = null;

        // 采样线程
        System.Threading.Thread _threadSampling;


        //采样
        Sample _sample;

        //回调 显示刷新
        public System.Action<CaliGridDate> actSamplValues;
        //采样字符串取样显示
        public event Action<string> actAutoCaliSamp;

        //计算KB值类
        DoCalculateKB _doCalculateKB = null;

        /// <summary>
        /// Sends the KB table computed by _doCalculateKB to the channel in CalculateKB.
        /// </summary>
        DoWriteKb _doWriteKb = null;
        #endregion

        #region 构造函数
        /// <summary>
        /// 调整校准精度构造函数
        /// </summary>
        /// <param name="configCali">校准系统参数配置</param>
        /// <param name="caliFunction">校准功能实现类</param>
        /// <param name="logInfo">日志记录</param>
        public ManualEquipAdjust(List<Client> listClient,
            CaliSystemConfig configCali, CaliFunction caliFunction,
            ITipLog logInfo)
        {
            _logInfo = logInfo;
            _configCali = configCali;
            _caliFunction = caliFunction;
            //通道占用
            _chlQccupy = new ChlOperation(configCali,listClient, caliFunction, logInfo);
            _doSetChlWorkPro = new DoSetChlWorkPro(_caliFunction);
            // Same Sample construction as the accuracy class except the fourth argument is true.
            _sample = new Sample(configCali, _caliFunction, _logInfo, true, null);

            //计算KB值类,写KB值
            _doCalculateKB = new DoCalculateKB(configCali);
            _doWriteKb = new DoWriteKb(configCali, _caliFunction, _logInfo);
        }
        #endregion

        #region 调整低点
        /// <summary>
        /// 执行调整 低点
        /// </summary>
        /// <param name="manualEquipAdjustData"></param>
        public void RunLow(ManualEquipAdjustData manualEquipAdjustData, ref string strErr)
        {
            // Only the low-point row is used; the high row is left untouched until RunHigh.
            CaliGridDate cgd1 = manualEquipAdjustData.lowCaliDate;

            CaliChannel caliChl = cgd1.caliChl;
            int nRangeIndex = cgd1.nRangeIndex;
            int segIndex = cgd1.segIndex;
            byte byCaliType = cgd1.byCaliType;
            Double dblReleaseSetValue = cgd1.SetValue;

            // Range check: the range limit and the set value are both converted to display units
            // and compared. For example, set 12 against range 10 fills strErr and returns before
            // the channel is touched; equal values pass.
            Double dRangVal = BoxCalc.GetRangeVal(cgd1.caliChl.Box, cgd1.nRangeIndex, cgd1.byCaliType);
            //参考: 设置时用的是 设定值
            
            Double dRangDisVal = CaliType.byCaliTypeDisplayValue(byCaliType, dRangVal);
            Double dSetDisVal = CaliType.byCaliTypeDisplayValue(byCaliType, dblReleaseSetValue);
            if (dSetDisVal > dRangDisVal) {
                strErr = string.Format(Resource2.setValOverRangeFormat, dSetDisVal, dRangDisVal);
                _logInfo.SendTip(Leaver.Err, strErr);
                return;
            }


            //设置开始时间
            cgd1.StartTime = DateTime.Now;

            //设置步骤，表码模式
            CaliWorkType.GetStepAndMeterMode(ref cgd1 );

            // strErr is assigned only on failure paths, so the caller must clear it beforehand to
            // tell success from failure.
            if (!_chlQccupy.Qccupy(caliChl))
            {
                strErr = string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString());

                _logInfo.SendTip(Leaver.Err,
                   strErr
                   );
                return;
            }
            // Adjustment uses ChlStartCali; Stop later calls ChlEndCali to leave this mode.
            if (!_caliFunction.ChlStartCali(caliChl.Box, caliChl.ChlID))
            {

                strErr = string.Format(Resource1.ChlFailedEnterEndAdjustment, caliChl.ToString());
                _logInfo.SendTip(Leaver.Err,
                    strErr);
                return;
            }

            if (caliChl.Box.boxType != BoxType.BOX_SOLE)
            {
                _logInfo.SendTip(Leaver.Instructions,
               string.Format(Resource2.ChlSetWork, caliChl.ToString(), cgd1.cmdMode.ToString()));

                if (!_doSetChlWorkPro.DoSetChl(cgd1.cmdMode, caliChl.Box,
                    caliChl.ChlID, nRangeIndex, cgd1.ActualReleaseValue))
                {
                    // Throws with the channel already occupied and in calibration mode; Stop is
                    // needed to undo both.
                    throw new Exception(string.Format(Resource2.ChlSetWork, caliChl.ToString(), cgd1.cmdMode.ToString()));
                }
            }

            // If the low-point thread is still alive, no new thread starts. Running RunHigh
            // without Stop would then keep sampling the low row, and the high row's ShowValue
            // would not update.
            if (_threadSampling == null || _threadSampling.IsAlive == false)
            {
                _threadSampling = new Thread(CycleSampling);
                _threadSampling.IsBackground = true;
                _threadSampling.Start(cgd1);
            }

        }

        #endregion

        #region 调整高点
        /// <summary>
        /// 执行调整 高点
        /// </summary>
        /// <param name="manualEquipAdjustData"></param>
        public void RunHigh(ManualEquipAdjustData manualEquipAdjustData, ref string strErr)
        {
            // Same checks and order as RunLow, plus a reset of the segment's KB points before the
            // working condition is set.
            CaliGridDate cgd2 = manualEquipAdjustData.highCaliDate;

            CaliChannel caliChl = cgd2.caliChl;
            int nRangeIndex = cgd2.nRangeIndex;
            int segIndex = cgd2.segIndex;
            byte byCaliType = cgd2.byCaliType;
            Double dblReleaseSetValue = cgd2.SetValue;

            Double dRangVal = BoxCalc.GetRangeVal(cgd2.caliChl.Box, cgd2.nRangeIndex, cgd2.byCaliType);
            Double dRangDisVal = CaliType.byCaliTypeDisplayValue(byCaliType, dRangVal);
            Double dSetDisVal = CaliType.byCaliTypeDisplayValue(byCaliType, dblReleaseSetValue);

            if (dSetDisVal > dRangDisVal) {
                strErr = string.Format(Resource2.setValOverRangeFormat, dSetDisVal, dRangDisVal);
                _logInfo.SendTip(Leaver.Err, strErr);
                return;
            }

            //设置开始时间
            cgd2.StartTime = DateTime.Now;

            //设置步骤，表码模式
            CaliWorkType.GetStepAndMeterMode(ref cgd2);


            if (!_chlQccupy.Qccupy(caliChl))
            {
                strErr  = string.Format(Resource1.ChlFailedOccupyEndAdjustment, caliChl.ToString());
                _logInfo.SendTip(Leaver.Err,
                   strErr
                   );
                return;
            }
            if (!_caliFunction.ChlStartCali(caliChl.Box, caliChl.ChlID))
            {
                strErr =  string.Format(Resource1.ChlFailedEnterEndAdjustment, caliChl.ToString());
                _logInfo.SendTip(Leaver.Err,
                   strErr
                   );
                return;
            }

            // 重设通道高低点
            ReSetSegKBHighLowPoint reSetSegKBHighLowPoint = new ReSetSegKBHighLowPoint();
            // Uses the low row's SetValue together with the high row's, so lowCaliDate must be
            // filled even if RunLow was not run.
            reSetSegKBHighLowPoint.ReSetKBPoint(caliChl, nRangeIndex, segIndex, byCaliType,
                manualEquipAdjustData.lowCaliDate.SetValue, cgd2.SetValue);


            // 设置工况
            if (caliChl.Box.boxType != BoxType.BOX_SOLE)
            {
                // Working condition is set only after the KB points are reset.
                _logInfo.SendTip(Leaver.Instructions,
               string.Format(Resource2.ChlSetWork, caliChl.ToString(), cgd2.cmdMode.ToString()));

                if (!_doSetChlWorkPro.DoSetChl(cgd2.cmdMode, caliChl.Box,
                    caliChl.ChlID, nRangeIndex, cgd2.ActualReleaseValue))
                {
                    throw new Exception(string.Format(Resource2.ChlSetWork, caliChl.ToString(), cgd2.cmdMode.ToString()));
                }
            }

            if (_threadSampling == null || _threadSampling.IsAlive == false)
            {
                _threadSampling = new Thread(CycleSampling);
                _threadSampling.IsBackground = true;
                _threadSampling.Start(cgd2);
            }
        }

        #endregion

        #region 终止操作
        /// <summary>
        /// 停止
        /// </summary>
        /// <param name="caliChl"></param>
        public void Stop(CaliChannel caliChl)
        {
            if (_threadSampling != null && _threadSampling.IsAlive) _threadSampling.Abort();
            if (caliChl == null) return;
            if (!_chlQccupy.ChlShut(caliChl))
            {
                _logInfo.SendTip(Leaver.Err,
                    string.Format(Resource1.ChlShutEndAdjust, caliChl.ToString()));
            }
            // Unlike the accuracy Stop, this one leaves calibration mode between shutting and
            // releasing; each failure is logged and the next step still runs.
            if (!_caliFunction.ChlEndCali(caliChl.Box, caliChl.ChlID))
            {
                _logInfo.SendTip(Leaver.Err,
                   string.Format(Resource1.ChlEndCaliEndAdjus, caliChl.ToString()));
            }
            if (!_chlQccupy.Release(caliChl))
            {
                _logInfo.SendTip(Leaver.Err,
                    string.Format(Resource1.QccupyReleaseFailedEndAdjus, caliChl.ToString()));
            }

        }
        #endregion

        #region 计算写KB值
        /// <summary>
        /// 计算KB 值
        /// </summary>
        public void CalculateKB(ManualEquipAdjustData manualEquipAdjustData)
        {
            // Both rows are needed: the KB calculation uses the low and high points, and the write
            // uses the low row's channel, tool box, type, range and segment.
            CaliGridDate cgdLow = manualEquipAdjustData.lowCaliDate;
            CaliGridDate cgdHigh = manualEquipAdjustData.highCaliDate;

            // If the calculation fails and WriteErrorKB is off, it throws before anything is
            // written. With WriteErrorKB on, the failed result is still written, and the error is
            // raised at the end.
            if (!_doCalculateKB.CalculateKB(cgdLow, cgdHigh, true) && !_configCali.WriteErrorKB)
            {
                throw new Exception( string.Format(Resource1.FailedToCalculateKBValue, _doCalculateKB.errStr));
            }

            //通道
            CaliChannel caliChls = cgdLow.caliChl;
            // The range and segment indices are cast to Byte, so only their low 8 bits reach
            // Write.
            _logInfo.SendTip(Leaver.Instructions,
                string.Format(Resource1.ChannelWriteKBValue, caliChls.ToString()));
            // 写 KB表
            if (!_doWriteKb.Write(caliChls, cgdLow.toolBox, cgdLow.byCaliType, (Byte)cgdLow.nRangeIndex
                , (Byte)cgdLow.segIndex ))
            {
                throw new Exception(string.Format(Resource1.ChannelFailedToWriteKbValue, caliChls.ToString()));
            }
            _logInfo.SendTip(Leaver.Instructions,
                string.Format(Resource1.ChannelSetTrimTime, caliChls.ToString()));
            // After the KB write, the trim time is stamped with the current time and then read
            // back with GetCaliInfo; any failure throws and stops the later steps.
            if (!_caliFunction.SetCaliInfo(caliChls.Box, DateTime.Now))
            {
                throw new Exception(string.Format(Resource1.ChannelFailedToSetTheTrimTime, caliChls.ToString()));
            }
            // 读取通道校准信息
            _logInfo.SendTip(Leaver.Instructions,
                string.Format(Resource1.ChannelGetAdjustmentInformation, caliChls.ToString()));
            if (!_caliFunction.GetCaliInfo(caliChls.Box))
            {
                throw new Exception( string.Format(Resource1.ChannelFailedToObtainAdjustmentInformation, caliChls.ToString()));
            }

            // Reached only after writing, setting the time and reading back, so a bad KB ends up
            // on the channel before this error is reported.
            if (_configCali.WriteErrorKB && _doCalculateKB.bError)
            {
                throw new Exception(string.Format(Resource1.FailedToCalculateKBValue, _doCalculateKB.errStr));
            }


        }

        #endregion

        #region 自动校准采样
        /// <summary>
        /// 循环取样
        /// </summary>
        /// <param name="obj"></param>
        private void CycleSampling(object obj)
        {
            // Same sampling loop as the accuracy class; the differences are the point label and
            // the quiet handling of Stop's abort.
            try
            {
                BTS.RefreshLanguage(_configCali.Language, null,true);

                // A non-CaliGridDate argument leaves cgd null, and the next access lands in the
                // general catch.
                CaliGridDate cgd = obj as CaliGridDate;

                int Wait = ToolWaitTime.GetVoltOutputWait(_configCali);
                _logInfo.SendTip(Leaver.Instructions,
                    string.Format(Resource2.ChannelVoltageStabilizationTimeMs, cgd.caliChl.ToString(), Wait));
                // Settle time in milliseconds before the first reading.
                Thread.Sleep(Wait);

                #region 采样
                Action<Double, Double> actSmalpleValue = (dVolt, dCur) =>
                {

                    string sampleValue;

                    {
                        string strClient = "----------------" + Resource.status + "----------------\r\n";

                        strClient += string.Format(Resource.CaliType + "：{0} ---- {1}\r\n",
                            CaliType.Text(cgd.RowType), CaliType.byCaliTypeDisplayValue_Unit(cgd.byCaliType, cgd.SetValue));
                        // Shows the segment number as segIndex + 1 and the point as 1 for
                        // POINT_LOW and 2 for any other location.
                        strClient += string.Format(ResourceN.CalibrationChannelNumberChannelParagraphPoint + "\r\n",
                            cgd.caliChl.ChlID, cgd.segIndex + 1 , cgd.loc == PointLoc.POINT_LOW ? 1 : 2 );

                        strClient += "----------------" + Resource.Sampling + "----------------\r\n";
                        strClient += string.Format(Resource.VoltSampleValue + "：{0}",
                            CaliType.byCaliTypeDisplayValue_Unit((byte)0x11, dVolt));

                        //台体这个值 我也不知道是采的什么
                        strClient += "  ";
                        // For BOX_SOLE boxes dCur arrives as -1, so the current line is left out.
                        if (dCur >= 0.00)
                        {
                            strClient += string.Format(Resource.CurrSampleValue + "：{0}",
                                CaliType.byCaliTypeDisplayValue_Unit((byte)0x12, dCur));
                        }
                        sampleValue = strClient;

                    }


                    if (actAutoCaliSamp != null)
                        actAutoCaliSamp(sampleValue);

                };
                #endregion

                int iTestTime = 0;
                // Runs until aborted or until sampling throws.
                while (true)
                {
                    // 读取通道
                    double dInVolt = 0.0, dInCurr =0.00, dMeterValue = 0.0;

                    // Both readings come back through ref; only one of them becomes the meter
                    // value.
                    _sample.torsaLixDoSampleAllMr(cgd.caliChl, cgd.byCaliType, cgd.nRangeIndex, ref dInVolt, ref dInCurr);

                    // Voltage types take the voltage reading; every other type takes the current
                    // reading.
                    if (CaliType.GetMultType(cgd.byCaliType) == MultType.Volt)
                    {
                        dMeterValue = dInVolt;
                    }
                    else
                    {
                        dMeterValue = dInCurr;
                    }

                    // Set after dMeterValue is chosen, so ShowValue keeps the real reading.
                    if (cgd.caliChl.Box.boxType == BoxType.BOX_SOLE) dInCurr = -1;

                    // The row object is updated in place from this thread; callers of CalculateKB
                    // see whatever the last pass stored.
                    cgd.ShowValue = dMeterValue;

                    // 显示
                    if (actSmalpleValue != null)
                        actSmalpleValue.BeginInvoke(dInVolt, dInCurr, null,null);
                    // Asynchronous callbacks on pool threads; the loop does not wait for them.
                    if (actSamplValues != null)
                        actSamplValues.BeginInvoke(cgd, null, null);

                    // Interval between readings, from the configuration.
                    System.Threading.Thread.Sleep(_configCali.RetestWaitTimeInter);

                    iTestTime++;
                    
                }

            }
            catch (ThreadAbortException)
            {
            }
            catch(Exception ex) {
                // Stop's abort is caught silently above, so only real sampling failures are logged
                // here.
                LogNC.LogErr("ManualEquipAdjust CycleSampling Exception" + ex.ToString());
            }

        }
        #endregion
    }
}

/*
 * Coordinates the calibration tooling around a channel being calibrated. The generic path turns
 * the tool to a calibration mode and range through CaliFunction, then waits for it to settle. The
 * IGBT path talks to the tool over Modbus: it writes a command to holding register 40000, a float
 * setpoint to 40002–40003 and a start flag to 40001, then polls input register 30001 for a status
 * code. Channel setpoints go through DoSetChlWorkPro, which shares this instance's CaliFunction.
 * The timer field is reused by both methods that poll channel samples while waiting.
 */
using Common;
using Common.Cail;
using Common.Cail.Calculate;
using Common.Log;
using Common.Resource;
using Microsoft.CSharp.RuntimeBinder;
using Modbus.Device;
using Network;
using static DorveMex.Methods.CaliMethodsEx;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace DorveMex.BLL
{
	public class ToolOperation
	{
		private List<Network.Client> _listClient;

		private ToolMatchup _toolMatchup = new ToolMatchup();

		private CaliSystemConfig _configCali;

		private CaliFunction _caliFunction;

		private DoSetChlWorkPro _doSetChlWorkPro;

		private ITipLog _logInfo;

		/// <summary>
		/// Reassigned by each IGBT wait that polls samples. It is disposed when that method's using
		/// block exits, which stops the polling.
		/// </summary>
		private System.Timers.Timer _timer;

		public ToolOperation(List<Network.Client> listClient, CaliSystemConfig configCali, CaliFunction caliFunction, ITipLog logInfo)
		{
			this._listClient = listClient;
			this._configCali = configCali;
			this._caliFunction = caliFunction;
			this._doSetChlWorkPro = new DoSetChlWorkPro(this._caliFunction);
			this._logInfo = logInfo;
		}

		/// <summary>
		/// Returns true without touching anything when bNeedSwitchTool is already false. On success
		/// it updates bNeedSwitchTool for the next call. Failures send an error tip and return
		/// false.
		/// </summary>
		public bool SwitchTool(CaliChannel caliChl, CailBox toolBox, int nRangeIndex, byte byCaliType, bool IsSetALittleCurrent, ref bool bNeedSwitchTool, double Voltage)
		{
			bool result;
			if (!bNeedSwitchTool)
			{
				result = true;
			}
			else
			{
				// The mode sent to the tool may differ from byCaliType; see SwitchToolCaliType.
				byte caliType = this.SwitchToolCaliType(toolBox, byCaliType);
				byte b = byCaliType;
				// The channel is shut and given 50 ms first, except for types 33 and 81.
				if (b != 33 && b != 81)
				{
					this._caliFunction.ChlShut(caliChl.Box, caliChl.ChlID);
					Thread.Sleep(50);
				}
				CaliType.eStepType toolStepType = CaliType.GetType(toolBox.SwitchTool_caliType);
				// If the tool's current switch type is a CC step and the new mode is 20, the tool
				// is first put into mode 17 on range 0 and given 50 ms for its relay. If that call
				// fails, the method returns false at once.
				if (toolStepType == CaliType.eStepType.CC && caliType == 20)
				{
					if (!this._caliFunction.SetToolCaliModelByCaliType(toolBox, toolBox.toolTempChlID, 0, 17, -21474836480.0, 0))
					{
						this._logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolingFailedToSetTheCalibrationModeMODE_CV, toolBox));
						result = false;
						return result;
					}
					this._logInfo.SendTip(Leaver.Info, string.Format(Resource1.ToolingSetCalibrationModeMODE_CV, toolBox));
					this._logInfo.SendTip(Leaver.Info, string.Format(Resource.Wait50MsForTheToolingRelayToSwitch));
					Thread.Sleep(50);
				}
				int toolRange = this.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
				if (toolRange == -1)
				{
					string empty = string.Empty;
					// The message for an unsupported range depends on the tool's present step
					// type: CC or PA report a current range problem, and anything else reports a
					// voltage range that is too small.
					if (toolStepType == CaliType.eStepType.CC || toolStepType == CaliType.eStepType.PA)
					{
						empty = Resource.ToolCCRangeUnsupportedTheXwj;
					}
					else
					{
						empty = Resource.ToolVoltRangeTooSmall;
					}
					this._logInfo.SendTip(Leaver.Error, empty);
					result = false;
				}
				else
				{
					// Every branch sends -21474836480.0 as the voltage, so the branches differ
					// only in the flag b2. b2 becomes 1 only for types 19, 50 or 33 when the
					// channel box supports DV, or when the type is 33 under AutoDmm.
					byte b2 = 0;
					b = byCaliType;
					if (b != 19 && b != 50 && b != 33)
					{
						Voltage = -2147483648.0;
						Voltage *= 10.0;
					}
					else if (!BoxCalc.DVSupport(caliChl.Box) && (byCaliType != 33 || this._configCali.AuxEquipAdjustMode != CailEnum.AuxAutoCali.AutoDmm))
					{
						Voltage = -2147483648.0;
						Voltage *= 10.0;
					}
					else
					{
						Voltage = -2147483648.0;
						Voltage *= 10.0;
						b2 = 1;
					}
					if (!this._caliFunction.SetToolCaliModelByCaliType(toolBox, toolBox.toolTempChlID, (byte)toolRange, caliType, Voltage, b2))
					{
						this._logInfo.SendTip(Leaver.Error, string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, CaliType.GetType(caliType)));
						result = false;
					}
					else
					{
						this._logInfo.SendTip(Leaver.Info, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, CaliType.GetType(caliType)));
						// A single-channel tool, or a type other than 19, 50 or 33, clears the
						// flag. For 19, 50 or 33 on a multi-channel tool the flag stays true, so
						// the next call switches again, except type 33 under AutoDmm, which clears
						// it.
						if (toolBox.MutiChlTool)
						{
							b = byCaliType;
							if (b != 19 && b != 50 && b != 33)
							{
								bNeedSwitchTool = false;
							}
							else
							{
								if (!BoxCalc.DVSupport(caliChl.Box))
								{
									bNeedSwitchTool = true;
								}
								if (byCaliType == 33 && this._configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.AutoDmm)
								{
									bNeedSwitchTool = false;
								}
							}
						}
						else
						{
							bNeedSwitchTool = false;
						}
						// The settle time comes from the configuration and is slept on the calling
						// thread after the mode is set.
						int toolWaitTime = ToolWaitTime.GetToolWaitTime(this._configCali);
						this._logInfo.SendTip(Leaver.Info, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, toolWaitTime));
						Thread.Sleep(toolWaitTime);
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same sequence as SwitchTool, except that a range of -1 always reports the current range
		/// message, whatever the tool's step type.
		/// </summary>
		public bool SwitchTool_MultiChlCali(CaliChannel caliChl, CailBox toolBox, int nRangeIndex, byte byCaliType, ref bool bNeedSwitchTool, double Voltage)
		{
			bool result;
			if (!bNeedSwitchTool)
			{
				result = true;
			}
			else
			{
				byte caliType = this.SwitchToolCaliType(toolBox, byCaliType);
				byte b = byCaliType;
				if (b != 33 && b != 81)
				{
					this._caliFunction.ChlShut(caliChl.Box, caliChl.ChlID);
					Thread.Sleep(50);
				}
				if (CaliType.GetType(toolBox.SwitchTool_caliType) == CaliType.eStepType.CC && caliType == 20)
				{
					if (!this._caliFunction.SetToolCaliModelByCaliType(toolBox, toolBox.toolTempChlID, 0, 17, -21474836480.0, 0))
					{
						this._logInfo.SendTip(Leaver.Error, string.Format(Resource1.ToolingFailedToSetTheCalibrationModeMODE_CV, toolBox));
						result = false;
						return result;
					}
					this._logInfo.SendTip(Leaver.Info, string.Format(Resource1.ToolingSetCalibrationModeMODE_CV, toolBox));
					this._logInfo.SendTip(Leaver.Info, string.Format(Resource.Wait50MsForTheToolingRelayToSwitch));
					Thread.Sleep(50);
				}
				int toolRange = this.GetToolRange(caliChl, toolBox, nRangeIndex, byCaliType);
				if (toolRange == -1)
				{
					string text = Resource.ToolCCRangeUnsupportedTheXwj;
					this._logInfo.SendTip(Leaver.Error, text);
					result = false;
				}
				else
				{
					byte b2 = 0;
					b = byCaliType;
					if (b != 19 && b != 50 && b != 33)
					{
						Voltage = -2147483648.0;
						Voltage *= 10.0;
					}
					else if (!BoxCalc.DVSupport(caliChl.Box) && (byCaliType != 33 || this._configCali.AuxEquipAdjustMode != CailEnum.AuxAutoCali.AutoDmm))
					{
						Voltage = -2147483648.0;
						Voltage *= 10.0;
					}
					else
					{
						Voltage = -2147483648.0;
						Voltage *= 10.0;
						b2 = 1;
					}
					if (!this._caliFunction.SetToolCaliModelByCaliType(toolBox, toolBox.toolTempChlID, (byte)toolRange, caliType, Voltage, b2))
					{
						this._logInfo.SendTip(Leaver.Error, string.Format(Resource2.ToolingFailedToSetCalibrationMode, toolBox, CaliType.GetType(caliType)));
						result = false;
					}
					else
					{
						this._logInfo.SendTip(Leaver.Info, string.Format(Resource2.ToolingSetCalibrationMode, toolBox, CaliType.GetType(caliType)));
						if (toolBox.MutiChlTool)
						{
							b = byCaliType;
							if (b != 19 && b != 50 && b != 33)
							{
								bNeedSwitchTool = false;
							}
							else
							{
								if (!BoxCalc.DVSupport(caliChl.Box))
								{
									bNeedSwitchTool = true;
								}
								if (byCaliType == 33 && this._configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.AutoDmm)
								{
									bNeedSwitchTool = false;
								}
							}
						}
						else
						{
							bNeedSwitchTool = false;
						}
						int toolWaitTime = ToolWaitTime.GetToolWaitTime(this._configCali);
						this._logInfo.SendTip(Leaver.Info, string.Format(Resource1.ToolingSwitchingWaitingTimeMs, toolWaitTime));
						Thread.Sleep(toolWaitTime);
						result = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Only type 33 is remapped: 19 under ManualDmm and 17 for any other aux mode. All other
		/// types pass through unchanged.
		/// </summary>
		private byte SwitchToolCaliType(CailBox toolBox, byte byCaliType)
		{
			byte result = byCaliType;
			if (byCaliType == 33)
			{
				if (this._configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.ManualDmm)
				{
					result = 19;
				}
				else
				{
					result = 17;
				}
			}
			return result;
		}

		/// <summary>
		/// Current types map the channel's current range value to a tool range through
		/// GetUserRange. Voltage types accept range 0 only when the tool's maximum voltage range is
		/// at least the channel box's; equal values pass. Otherwise the result is -1.
		/// </summary>
		public int GetToolRange(CaliChannel caliChl, CailBox toolBox, int nRangeIndex, byte byCaliType)
		{
			int result;
			if (CaliType.GetMultType(byCaliType) == CailEnum.MultType.Curr)
			{
				double boxCurrRangeVal = BoxCalc.GetBoxCurrRangeVal(caliChl.Box, nRangeIndex);
				result = BoxCalc.GetUserRange(toolBox, (int)byCaliType, boxCurrRangeVal);
			}
			else
			{
				double boxMaxVoltRangeVal = BoxCalc.GetBoxMaxVoltRangeVal(caliChl.Box);
				double boxMaxVoltRangeVal2 = BoxCalc.GetBoxMaxVoltRangeVal(toolBox);
				if (boxMaxVoltRangeVal2 < boxMaxVoltRangeVal)
				{
					result = -1;
				}
				else
				{
					result = 0;
				}
			}
			return result;
		}

		/// <summary>
		/// Acts only for types 33 and 65. Under AutoDmm it finds the network client by the box's
		/// server IP, gets the main channel, and sets a CV charge of setValue on it.
		/// </summary>
		public bool SwitchToolCaliModeInCaliAuxDV(CaliChannel caliChl, CailBox toolBox, byte byCaliType, int nRangeIndex, byte nToolRangeIndex, double setValue, bool bIsFirstCall)
		{
			bool result;
			switch (byCaliType)
			{
			case 33:
			case 65:
				if (this._configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.AutoDmm)
				{
					Network.Client client = ClientSelect.GetClient(this._listClient, caliChl.Box.dev.SvrIP);
					CaliChannel mainChl = Oter.GetMainChl(client, caliChl, this._logInfo);
					// No main channel found returns false without a tip of its own.
					if (mainChl == null)
					{
						result = false;
					}
					else if (!this._doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SETCONST_VOLT_CHARGE, mainChl.Box, mainChl.ChlID, nRangeIndex, setValue))
					{
						this._logInfo.SendTip(Leaver.Error, string.Format(Resource1.CaliTaskComSentTip1, CaliCallMethod.EquiCaliPrint(caliChl, byCaliType, (byte)nRangeIndex)));
						result = false;
					}
					else
					{
						result = true;
					}
					return result;
				}
				if (this._configCali.AuxEquipAdjustMode == CailEnum.AuxAutoCali.ManualDmm)
				{
					// A multi-channel tool skips the output-voltage command and still returns
					// true.
					bool mutiChlTool = toolBox.MutiChlTool;
					if (!mutiChlTool && !this._caliFunction.SetToolOutputVolt(toolBox, toolBox.toolTempChlID, setValue, 0))
					{
						this._logInfo.SendTip(Leaver.Error, string.Format(Resource1.CaliTaskComSentTip3, CaliCallMethod.EquiCaliPrint(caliChl, byCaliType, (byte)nRangeIndex)));
						result = false;
						return result;
					}
					result = true;
					return result;
				}
				break;
			}
			// Other types, and aux modes other than AutoDmm and ManualDmm, return true without
			// sending anything.
			result = true;
			return result;
		}

		/// <summary>
		/// Does nothing for type 33. Otherwise it converts an AD count of 1 to a current using
		/// range index -1. It then sends that current as a charge or discharge on nRangeIndex,
		/// depending on IsRecharge.
		/// </summary>
		public void SetALittleCurrent(CaliChannel caliChl, int nRangeIndex, byte byCaliType)
		{
			if (byCaliType != 33)
			{
				bool value = CaliType.IsRecharge(byCaliType);
				double num = BoxKBCalc.CurrentLongToFloat(caliChl.Box, 1.0, BoxCalc.GetBoxCurrRangeVal(caliChl.Box, -1), CailEnum.DA_ADType.AD);
				if (value)
				{
					this._doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SETCONST_CURR_CHARGE, caliChl.Box, caliChl.ChlID, nRangeIndex, num);
					this._logInfo.SendTip(Leaver.Info, string.Format(Resource1.ChannelSendASmallChargeCurrentCommandToTheDevice, caliChl));
				}
				else
				{
					this._doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SETCONST_CURR_DISCHARGE, caliChl.Box, caliChl.ChlID, nRangeIndex, num);
					this._logInfo.SendTip(Leaver.Info, string.Format(Resource1.ChannelSendASmallDischargeCurrentCommandToTheDevice, caliChl));
				}
			}
		}

		/// <summary>
		/// Multi-range tools skip the start command and report success. End is sent for all tools.
		/// </summary>
		public bool ToolChlStartCali(CailBox toolBox)
		{
			bool result;
			if (BoxCalc.IsMultRangeTool(toolBox))
			{
				result = true;
			}
			else
			{
				result = this._caliFunction.ChlStartCali(toolBox, toolBox.toolTempChlID);
			}
			return result;
		}

		public bool ToolChlEndCali(CailBox toolBox)
		{
			return this._caliFunction.ToolChlEndCali(toolBox, toolBox.toolTempChlID);
		}

		/// <summary>
		/// Same rule as the other overload, but with an explicit channel instead of toolTempChlID.
		/// </summary>
		public bool ToolChlStartCali(CailBox toolBox, int ChlID)
		{
			bool result;
			if (BoxCalc.IsMultRangeTool(toolBox))
			{
				result = true;
			}
			else
			{
				result = this._caliFunction.ChlStartCali(toolBox, ChlID);
			}
			return result;
		}

		public bool ToolChlEndCali(CailBox toolBox, int ChlID)
		{
			return this._caliFunction.ToolChlEndCali(toolBox, ChlID);
		}

		/// <summary>
		/// Command words are channel plus an offset. For types 18 and 20 it writes 512 + ChlID
		/// (channel 2 gives 514) and waits for VOLT_READY. For type 17 it writes 256 + ChlID
		/// (channel 2 gives 258) and waits for CURR_READY. Any other type fails, and the flag is
		/// cleared only on success.
		/// </summary>
		public bool SwitchTool_IGBT(ModbusIpMaster modbus, byte byCaliType, CaliChannel caliChl, ref bool bNeedSwitchTool)
		{
			ushort num = 0;
			if (byCaliType == 18 || byCaliType == 20)
			{
				ushort value = (ushort)(512 + caliChl.ChlID);
				modbus.WriteSingleRegister(40000, value);
				if (!this.IGBTToolStatusCheck(IGBT_ToolDefine.ToolStatus.VOLT_READY, modbus, out num))
				{
					this._logInfo.SendTip(Leaver.Error, string.Format(Resource1.CaliTaskComSentTip4, num));
					return false;
				}
			}
			else
			{
				if (byCaliType != 17)
				{
					this._logInfo.SendTip(Leaver.Error, string.Format(Resource1.CaliTaskComSentTip5, CaliType.Text(CaliType.GetType(byCaliType))));
					return false;
				}
				ushort value = (ushort)(256 + caliChl.ChlID);
				modbus.WriteSingleRegister(40000, value);
				if (!this.IGBTToolStatusCheck(IGBT_ToolDefine.ToolStatus.CURR_READY, modbus, out num))
				{
					this._logInfo.SendTip(Leaver.Error, string.Format(Resource1.CaliTaskComSentTip4, num));
					return false;
				}
			}
			bNeedSwitchTool = false;
			return true;
		}

		/// <summary>
		/// Polls register 30001 every 50 ms. It adds the time each round took to a counter until
		/// that reaches the configured ToolWaitTime.
		/// </summary>
		private bool IGBTToolStatusCheck(IGBT_ToolDefine.ToolStatus status, ModbusIpMaster modbus, out ushort code)
		{
			int num = 0;
			while (num < this._configCali.ToolWaitTime)
			{
				DateTime now = DateTime.Now;
				ushort[] array = modbus.ReadInputRegisters(30001, 1);
				if (array[0] == (ushort)status)
				{
					code = array[0];
					return true;
				}
				Thread.Sleep(50);
				num += DateTime.Now.Subtract(now).Milliseconds;
			}
			// On timeout the register is read once more, so the caller gets the latest status code
			// to report.
			ushort[] array2 = modbus.ReadInputRegisters(30001, 1);
			code = array2[0];
			return false;
		}

		/// <summary>
		/// Only type 17 acts. It writes initValue in volts as the tool setpoint, sets the channel
		/// to CV charge with initValue, writes 1 to 40001, then waits for CALI_COMPLETE.
		/// </summary>
		public bool ToolChlEnd_IGBT(ModbusIpMaster mbus, byte byCaliType, CaliChannel caliChl, double initValue, int nRangeIndex)
		{
			if (byCaliType == 17)
			{
				float fsetValue = (float)SystemUnit.ToDisplayValue(initValue, Unit.UnitIndex.V);
				this.WirteSetValueToIGBT_Tool(fsetValue, mbus);
				if (!this._doSetChlWorkPro.DoSetChl(CaliWorkType.WorkProcessType.SETCONST_VOLT_CHARGE, caliChl.Box, caliChl.ChlID, nRangeIndex, initValue))
				{
					this._logInfo.SendTip(Leaver.Error, string.Format(Resource2.ChlSetWork + " " + Resource.failed, caliChl, CaliWorkType.WorkProcessType.SETCONST_VOLT_CHARGE));
					return false;
				}
				mbus.WriteSingleRegister(40001, 1);
				// While waiting, samples are read from the channel every 100 ms. Disposing the
				// timer at the end of the block, on either return path, ends that sampling.
				using (this._timer = new System.Timers.Timer())
				{
					this._timer.Interval = 100.0;
					this._timer.AutoReset = true;
					this._timer.Elapsed += delegate(object s1, ElapsedEventArgs s2)
					{
						CailMessage cailMessage = null;
						this._caliFunction.GetChlSample(caliChl.Box, caliChl.ChlID, out cailMessage);
					};
					this._timer.Start();
					ushort num = 0;
					if (!this.IGBTToolStatusCheck(IGBT_ToolDefine.ToolStatus.CALI_COMPLETE, mbus, out num))
					{
						this._logInfo.SendTip(Leaver.Error, string.Format(Resource1.CaliTaskComSentTip6, num));
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Writes 768 + ChlID to 40000; channel 2 gives 770. No status is awaited.
		/// </summary>
		public void ToolChlRelayClose_IGBT(CailBox toolBox, CaliChannel caliChl)
		{
			ushort value = (ushort)(768 + caliChl.ChlID);
			toolBox.ModbusMaster.WriteSingleRegister(40000, value);
		}

		/// <summary>
		/// Splits the four float bytes into two registers. On a little-endian host, 1.0f gives
		/// bytes 00 00 80 3F, written as 0x3F80 then 0x0000.
		/// </summary>
		private void WirteSetValueToIGBT_Tool(float fsetValue, ModbusIpMaster modbus)
		{
			byte[] bytes = BitConverter.GetBytes(fsetValue);
			ushort[] values = new ushort[]
			{
				(ushort)((int)bytes[3] << 8 | (int)bytes[2]),
				(ushort)((int)bytes[1] << 8 | (int)bytes[0])
			};
			modbus.WriteMultipleRegisters(40002, values);
		}

		/// <summary>
		/// Writes the bare channel number as the command and waits for OUTPUT_DISABLE. A timeout
		/// only sends an error tip.
		/// </summary>
		public void ToolChlClose_IGBT(CaliChannel caliChl, CailBox toolBox)
		{
			ushort value = (ushort)caliChl.ChlID;
			ModbusIpMaster modbusMaster = toolBox.ModbusMaster;
			modbusMaster.WriteSingleRegister(40000, value);
			ushort num = 0;
			if (!this.IGBTToolStatusCheck(IGBT_ToolDefine.ToolStatus.OUTPUT_DISABLE, modbusMaster, out num))
			{
				this._logInfo.SendTip(Leaver.Error, string.Format(Resource1.CaliTaskComSentTip4, num));
			}
		}

		/// <summary>
		/// Converts the value to volts and writes it as the tool setpoint, without starting
		/// anything.
		/// </summary>
		public void WirteToolVoltValue_IGBT(double setValue, ModbusIpMaster modbus)
		{
			float fsetValue = (float)SystemUnit.ToDisplayValue(setValue, Unit.UnitIndex.V);
			this.WirteSetValueToIGBT_Tool(fsetValue, modbus);
		}

		/// <summary>
		/// If register 30001 already reads 3, it returns true without acting. Otherwise it starts
		/// the tool as ToolChlEnd_IGBT does and waits for CALI_COMPLETE, recording a timeout with
		/// the status code in cgd.strErr.
		/// </summary>
		public bool SetToolStatusDisChargeCurMode(ModbusIpMaster modbus, CaliChannel caliChl, CaliGridDate cgd)
		{
			ushort[] array = modbus.ReadInputRegisters(30001, 1);
			if (array[0] != 3)
			{
				modbus.WriteSingleRegister(40001, 1);
				using (this._timer = new System.Timers.Timer())
				{
					this._timer.Interval = 100.0;
					this._timer.AutoReset = true;
					this._timer.Elapsed += delegate(object s1, ElapsedEventArgs s2)
					{
						CailMessage cailMessage = null;
						this._caliFunction.GetChlSample(caliChl.Box, caliChl.ChlID, out cailMessage);
					};
					this._timer.Start();
					ushort num = 0;
					if (!this.IGBTToolStatusCheck(IGBT_ToolDefine.ToolStatus.CALI_COMPLETE, modbus, out num))
					{
						cgd.strErr = string.Format("工装输出稳定电流超时!目前状态码为{0}", num);
						return false;
					}
				}
			}
			return true;
		}
	}
}

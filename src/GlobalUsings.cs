// Common.Log、Common.Unit 为命名空间，部分文件按类名写 Log.Leaver、Unit.UnitIndex
global using Log = Common.Log;
global using Unit = Common.Unit;

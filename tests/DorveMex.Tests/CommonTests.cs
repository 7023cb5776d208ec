using System.IO;
using Common;
using Common.Unit;
using Xunit;

namespace DorveMex.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SystemUnit_ConvertsDisplayAndBaseUnits()
        {
            Assert.Equal(1.5, SystemUnit.ToBaseValue(1500, UnitIndex.MilliAmp), 9);
            Assert.Equal(2.0, SystemUnit.ToDisplayValue(0.002, UnitIndex.mOhm), 9);
            Assert.Equal(3.3, SystemUnit.ToDisplayValue(SystemUnit.ToBaseValue(3.3, UnitIndex.Volt), UnitIndex.V), 9);
            Assert.Equal("1h2m3s", SystemUnit.SetTimeDispaly(SystemUnit.ToBaseValue(3723, UnitIndex.UI_s)));
        }

        [Fact]
        public void IniFile_WriteThenRead_KeepsOtherKeys()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ini_" + System.Guid.NewGuid().ToString("N"));
            string file = dir + "\\GetCaliTaskID.ini";
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "GetCaliTaskID.ini"), "[BTS]\r\naccount=abc\r\n\r\n[Other]\r\nToken=x\r\n");

            IniFile.Write(file, "BTS", "Token", "t1");
            IniFile.Write(file, "BTS", "account", "def");

            Assert.Equal("def", IniFile.Read(file, "BTS", "account", "", 1024));
            Assert.Equal("t1", IniFile.Read(file, "BTS", "Token", "", 1024));
            Assert.Equal("x", IniFile.Read(file, "Other", "Token", "", 1024));
            Assert.Equal("none", IniFile.Read(file, "BTS", "password", "none", 1024));
        }
    }
}

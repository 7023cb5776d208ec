/*
 * Exposes the build date as one compile-time string constant, BUILD_DATA.
 */
using System;
namespace DorveMex
{
    class AutoVersion
    {
        #region 自动生成
        public const String BUILD_DATA = "2020.09.30"; // (每次编译自动修改)
        #endregion 自动生成
    }
}

namespace Common
{
    public static class MultimeterDefine
    {
        /// <summary>
        /// 万用表型号（34410A 系列：网页可读序列号）
        /// </summary>
        public enum Multimetertype
        {
            Multimeter34410A = 0,
            Multimeter3458A = 1, // GPIB, VISA_InterfaceID::VISA_Address
        }
    }
}

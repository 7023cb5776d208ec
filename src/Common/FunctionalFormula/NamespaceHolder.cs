namespace Common.FunctionalFormula
{
    /// <summary>
    /// 本命名空间的类型未被使用
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

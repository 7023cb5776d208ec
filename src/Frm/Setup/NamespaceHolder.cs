namespace Frm.Setup
{
    /// <summary>
    /// 界面设置命名空间（手动调整用到的类型在 Common.Cail）
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}

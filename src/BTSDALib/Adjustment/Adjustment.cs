// 调整相关的导出共用部分（导出文件引用此命名空间）
namespace BTSDALib.Adjustment
{
}

// 各文件引用、但未从中取类型的命名空间
namespace DorveMex.Event { }
namespace SPTS.Enums { }
namespace UtilMsg.Data.Enum { }
namespace UtilMsg.Instruct { }
namespace CommonMySql { }
namespace ComMySql { }
namespace Frm.Setup { }

/*
 * Background-rendering settings: when it runs and which codec it writes. The state enum below
 * lives in SelleVan.Editing, outside the Interface namespace.
 */
namespace SelleVan.Editing.Interface
{
    public enum BGRenderingMode
    {
        Idle,
        Always,
        Never,
    }

    public enum BGRenderingCodec
    {
        DV,
        Mpeg2
    }
}

namespace SelleVan.Editing
{
    /// <summary>
    /// Declared in SelleVan.Editing, not Editing.Interface, so code using it needs that
    /// namespace.
    /// </summary>
    public enum BGRenderingState
    {
        Started,
        Stopped,
        /// <summary>
        /// 渲染正在运行
        /// </summary>
        Running,
        /// <summary>
        /// 渲染完成
        /// </summary>
        Completed,
    }
}

/*
 * Published by DeserializeMediaTaskManager once a task is done and content has loaded.
 */
using SelleVan.Common;

namespace SelleVan.Assets.Interface
{
    public class LibraryDeserializeEvent : CompositeWpfEvent<LibraryDeserializeArgs>
    {
    }
}

/*
 * Pairs a transition item with a time difference, and both constructor arguments are optional,
 * defaulting to no transition and zero.
 */
using SelleVan.Common;

namespace SelleVan.Editing
{
    public sealed class TranInfo
    {
        public TranInfo(TransitionItem tran = null, long time = 0)
        {
            TranItem = tran;
            TimeDiff = time;
        }
        public TransitionItem TranItem { get; set; }
        public long TimeDiff { get; set; }
    }
}

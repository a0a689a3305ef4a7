namespace SelleVan.Editing
{
    using System;

    /// <summary>
    /// The state a background rendering has entered.
    /// </summary>
    public class BGRenderingkEventArgs : EventArgs
    {
        public BGRenderingkEventArgs(BGRenderingState state)
        {
            this.State = state;
        }

        public BGRenderingState State { get; private set; }
    }
}

namespace SelleVan.Common
{
    /// <summary>
    /// A model that sits in a tree (timeline, tracks, items): it knows its parent and can find the
    /// nearest ancestor of a given type.
    /// </summary>
    public class DataNode : DataModel
    {
        private DataNode _parent;

        public virtual DataNode Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Walks up from the parent (the node itself is not considered) and returns the first
        /// ancestor of type T, or null when there is none.
        /// </summary>
        public T FindParent<T>() where T : DataNode
        {
            DataNode node = this.Parent;
            while (node != null)
            {
                T found = node as T;
                if (found != null)
                {
                    return found;
                }
                node = node.Parent;
            }

            return null;
        }
    }
}

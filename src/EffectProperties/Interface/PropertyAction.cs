namespace SelleVan.EffectProperties.Interface
{
	/// <summary>
	///  effect property action
	/// </summary>
    public enum PropertyAction
    {
        LinkItems,
        ExpandPropertyTree,
        ExpandSpecificNode
    }
}

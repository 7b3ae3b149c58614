namespace SelroVan.AI.BehaviourTrees
{
    /// <summary>
    /// The keys of a behaviour tree context's data.
    /// </summary>
    public enum ContextAccessor
    {
        AttackCards
    }
}

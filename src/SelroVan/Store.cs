namespace SelroVan
{
    /// <summary>
    /// The app store that a store-specific id (an achievement's sku) belongs to.
    /// </summary>
    public enum Store
    {
        Undefined,
        GooglePlay
    }
}

namespace SelroVan
{
    public enum Store
    {
        Undefined,
        GooglePlay
    }
}

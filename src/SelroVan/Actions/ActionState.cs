namespace SelroVan.Actions
{
    /// <summary>
    /// Parameter slot numbers shared by the actions.
    /// </summary>
    public static class ActionState
    {
        // Action.Param.MaxParam: the first parameter slot a subclass may use.
        public const int MAX_SYSTEM_PARAMETER_INDEX = 4;
    }
}

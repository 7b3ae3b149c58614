/*
 * In-game request to revive the main hero; executing it calls ServerRequest.OnMainHeroRevived and
 * returns the default response.
 */
using SelroVan.GameOperations;

namespace SelroVan.Operations
{
    internal class ReviveMainHeroRequest : AbstractGameOperation
    {
        public ReviveMainHeroRequest()
            : base(OperationCodes.ReviveMainHero)
        {
        }

        protected override void ExecuteImpl()
        {
            ServerRequest.OnMainHeroRevived();
        }
    }
}

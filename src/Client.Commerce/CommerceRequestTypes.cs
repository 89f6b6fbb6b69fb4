// The in-game store's request kinds, shared by the store page proxy, the application and the client module.
namespace Client.Commerce
{
    public static class CommerceRequestTypes
    {
        public enum CommerceRequestType
        {
            GET_USER_DATA,
            GET_SECTIONS,
            GET_ITEMS_FOR_SECTION,
            GET_GEM_COSTS,
            PURCHASE_ITEM,
            PURCHASE_GEMS,
            FINALIZE_GEM_PURCHASE,
            REDEEM_PROMO_KEY,
            GET_SUBSCRIPTION_COSTS,
            PURCHASE_SUBSCRIPTION,
            FINALIZE_SUBSCRIPTION_PURCHASE
        }
    }
}

// Stand-in for the in-game store's billing service: answers as for an unpaid user until a test's own call changes it.
namespace GameServer
{
    public class BillingStandIn
    {
        private const string Refusal = "{\"status\":\"error\",\"message\":\"Payments are not available on this server.\"}";

        private readonly object sync;
        private int gems;
        private int loyalty;
        private bool subscribed;
        private string purchaseReply = Refusal;

        internal BillingStandIn(object _sync)
        {
            sync = _sync;
        }

        public void SetUserData(int _gems, int _loyalty, bool _subscribed)
        {
            lock (sync)
            {
                gems = _gems;
                loyalty = _loyalty;
                subscribed = _subscribed;
            }
        }

        // The JSON every purchase, finalize and promo key request gets; null restores the refusal.
        public void SetPurchaseReply(string _json)
        {
            lock (sync)
            {
                purchaseReply = _json ?? Refusal;
            }
        }

        internal string UserData()
        {
            return "{\"status\":\"success\",\"userData\":{\"gemTotal\":" + gems + ",\"loyaltyTotal\":" + loyalty
                + ",\"subscribed\":" + (subscribed ? "true" : "false") + "}}";
        }

        internal string Purchase()
        {
            return purchaseReply;
        }

        internal static string EmptyList(string _name)
        {
            return "{\"status\":\"success\",\"" + _name + "\":[]}";
        }
    }
}

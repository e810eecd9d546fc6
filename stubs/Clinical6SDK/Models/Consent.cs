/*
 * Stand-in for the client SDK: the signed-in user as a model (with its profile), a consent grant
 * (where to sign, or the error that keeps it from being signed), a consent strategy still open
 * for the user, and the user's payment balance and a redemption of it.
 */
using Newtonsoft.Json;

namespace Clinical6SDK.Models
{
    public class UserModel
    {
        [JsonProperty("profile")]
        public Helpers.Profile Profile { get; set; }
    }

    public class ConsentGrants
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "consent/grants";

        [JsonProperty("sign_url")]
        public string SignUrl { get; set; }

        [JsonProperty("error_response")]
        public Services.ErrorResponse ErrorResponse { get; set; }
    }

    public class ConsentAvailableStrategyModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "consent/available_strategies";

        [JsonProperty("strategy_type")]
        public string StrategyType { get; set; }
    }

    public class AmazonPayment
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "amazon_payments";

        [JsonProperty("balance")]
        public decimal Balance { get; set; }
    }

    public class RedeemPayment
    {
        [JsonProperty("type")]
        public string Type { get; set; } = "amazon_payment_redemptions";

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("amount")]
        public string Amount { get; set; }
    }
}

/*
 * Stand-in for the client SDK: a password reset request (the email to send the code to, or the
 * code with the new password).
 */
using Newtonsoft.Json;

namespace Clinical6SDK.Models
{
    public class PasswordReset
    {
        [JsonProperty("type")]
        public string Type { get; set; } = "password_resets";

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("reset_password_token")]
        public string ResetPasswordToken { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("password_confirmation")]
        public string PasswordConfirmation { get; set; }
    }
}

/*
 * The study API stand-in: the account endpoints: device registration, registration status,
 * sign-in (password check, failure count, lock), password reset by mailed code, the user with
 * its policy acceptance, and the profile.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Clinical6Server
{
    public static partial class StudyServer
    {
        static void MapAccount(WebApplication app)
        {
            app.MapPost("/v3/devices", RegisterDevice);
            app.MapPatch("/v3/devices", RegisterDevice);
            app.MapPatch("/v3/devices/{id}", UpdateDevice);
            app.MapPost("/v3/mobile_users/registration_status", RegistrationStatus);
            app.MapPost("/v3/mobile_users/sessions", SignIn);
            app.MapDelete("/v3/mobile_users/sessions", SignOut);
            app.MapPost("/v3/mobile_users/reset_password", SendResetCode);
            app.MapPatch("/v3/mobile_users/invitation", AcceptInvitation);
            app.MapPatch("/v3/mobile_users/reset_password", ResetPassword);
            app.MapGet("/v3/mobile_users/{id}", GetUser);
            app.MapPatch("/v3/mobile_users/{id}", UpdateUser);
            app.MapGet("/v3/mobile_users/{id}/profile", GetProfile);
            app.MapPatch("/v3/profiles/{id}", UpdateProfile);
        }

        // A phone registers: it gets a device token (any application key is taken, and kept).
        static async Task<IResult> RegisterDevice(HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var device = new Device
                {
                    Id = study.NextId(),
                    MobileApplicationKey = Text(attributes, "mobile_application_key"),
                    Technology = Text(attributes, "technology"),
                    AppVersion = Text(attributes, "app_version"),
                    PushId = Text(attributes, "push_id"),
                    UserId = Caller(context, study)?.UserId
                };
                device.AccessToken = study.Issue(device.Id, null).Token;
                study.Devices.Add(device);
                study.RecordPushId(device);
                if (device.MobileApplicationKey != study.MobileApplicationKey && study.Verbose)
                {
                    Console.WriteLine($"Device {device.Id} registered with the application key '{device.MobileApplicationKey}' (the study's is '{study.MobileApplicationKey}')");
                }
                return JsonApi.Document(JsonApi.Device(device), status: HttpMethods.IsPost(context.Request.Method) ? 201 : 200);
            }
        }

        // The device itself, or a signed-in user (who then owns the device), changes its push id, technology or version.
        static async Task<IResult> UpdateDevice(string id, HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var caller = Caller(context, study);
                if (caller == null)
                {
                    return JsonApi.Unauthorized();
                }
                var device = study.Devices.FirstOrDefault(d => d.Id.ToString() == id);
                if (device == null)
                {
                    return JsonApi.NotFound($"Device {id}");
                }
                if (caller.UserId != null)
                {
                    if (device.UserId != null && device.UserId != caller.UserId)
                    {
                        return JsonApi.Forbidden();
                    }
                    device.UserId = caller.UserId;
                }
                else if (caller.DeviceId != device.Id)
                {
                    return JsonApi.Forbidden();
                }
                if (attributes.ContainsKey("push_id"))
                {
                    device.PushId = Text(attributes, "push_id");
                }
                if (attributes.ContainsKey("technology"))
                {
                    device.Technology = Text(attributes, "technology");
                }
                if (attributes.ContainsKey("app_version"))
                {
                    device.AppVersion = Text(attributes, "app_version");
                }
                study.RecordPushId(device);
                return JsonApi.Document(JsonApi.Device(device));
            }
        }

        // The account the body's email names, for a caller with any valid token; else the error to answer.
        static IResult AccountOf(HttpContext context, Study study, JsonObject attributes, out StudyUser user)
        {
            user = null;
            if (Caller(context, study) == null)
            {
                return JsonApi.Unauthorized();
            }
            user = study.FindUser(Text(attributes, "email"));
            return user == null ? JsonApi.Error(404, "not_found", "No account has that email address") : null;
        }

        static async Task<IResult> RegistrationStatus(HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var error = AccountOf(context, study, attributes, out var user);
                if (error != null)
                {
                    return error;
                }
                return JsonApi.Document(
                    JsonApi.Resource("registration_statuses", user.Id, new JsonObject { ["value"] = user.AccountState }),
                    meta: new JsonObject { ["password_set"] = user.PasswordSet });
            }
        }

        // Checks the password; the third wrong one in a row locks the account until a password reset.
        static async Task<IResult> SignIn(HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var caller = Caller(context, study);
                if (caller == null)
                {
                    return JsonApi.Unauthorized();
                }
                var user = study.FindUser(Text(attributes, "email"));
                if (user == null)
                {
                    return JsonApi.Error(401, "invalid_credentials", "The email or password is not right");
                }
                if (user.Locked)
                {
                    return Locked();
                }
                if (!user.PasswordSet)
                {
                    return JsonApi.Error(401, "invalid_credentials", "No password has been chosen for this account yet");
                }
                if (Text(attributes, "password") != user.Password)
                {
                    user.FailedSignIns++;
                    if (user.FailedSignIns >= Study.MaxFailedSignIns)
                    {
                        user.Locked = true;
                        return Locked();
                    }
                    var left = Study.MaxFailedSignIns - user.FailedSignIns;
                    return JsonApi.Error(401, "invalid_credentials", $"The email or password is not right; {left} attempt{(left == 1 ? "" : "s")} left before the account is locked");
                }
                user.FailedSignIns = 0;
                if (user.AccountState == "disabled")
                {
                    return JsonApi.Error(403, "disabled", "This account is disabled");
                }
                if (user.PasswordExpired)
                {
                    return JsonApi.Error(403, "password_expired", "The password has expired; reset it to choose a new one");
                }
                var session = study.Issue(caller.DeviceId, user.Id);
                var device = study.Devices.FirstOrDefault(d => d.Id == caller.DeviceId);
                if (device != null)
                {
                    device.UserId = user.Id;
                    study.RecordPushId(device);
                }
                return JsonApi.Document(JsonApi.User(user, session.Token), JsonApi.UserIncluded(user));
            }
        }

        static IResult Locked() => JsonApi.Error(423, "locked", "The account is locked after too many failed sign-ins; reset the password to unlock it");

        // Forgets the user token that signed the request.
        static IResult SignOut(HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                var caller = Caller(context, study);
                if (caller?.UserId == null)
                {
                    return JsonApi.SignInNeeded();
                }
                study.Sessions.Remove(caller.Token);
                return Results.NoContent();
            }
        }

        // Mails a reset code and the link that carries it.
        static async Task<IResult> SendResetCode(HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var error = AccountOf(context, study, attributes, out var user);
                if (error != null)
                {
                    return error;
                }
                string code;
                do
                {
                    code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                }
                while (study.Users.Any(u => u.ResetCode == code));
                user.ResetCode = code;
                var link = $"{Root(context.Request)}/mobile_user/patient/password?reset_password_token={code}";
                study.Send(new Mail
                {
                    SentAt = DateTimeOffset.UtcNow,
                    To = user.Email,
                    Subject = "Reset your password",
                    Body = $"Your password reset code is {code}.\nOpen this link on your phone to choose a new password:\n{link}",
                    Link = link,
                    Code = code
                });
                return JsonApi.Document(JsonApi.Resource("password_resets", user.Id, new JsonObject { ["email"] = user.Email }));
            }
        }

        // Sets the new password for a mailed code; this unlocks the account and clears an expiry.
        static async Task<IResult> ResetPassword(HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                if (Caller(context, study) == null)
                {
                    return JsonApi.Unauthorized();
                }
                var code = Text(attributes, "reset_password_token")?.Trim();
                var user = string.IsNullOrEmpty(code) ? null : study.Users.FirstOrDefault(u => u.ResetCode == code);
                if (user == null)
                {
                    return JsonApi.Error(422, "invalid_token", "The reset code is not right, or it was used already");
                }
                var password = Text(attributes, "password");
                if (string.IsNullOrEmpty(password))
                {
                    return JsonApi.Error(422, "password_blank", "Choose a password");
                }
                if (password != Text(attributes, "password_confirmation"))
                {
                    return JsonApi.Error(422, "password_mismatch", "The password and its confirmation do not match");
                }
                study.SetPassword(user.Email, password);
                return JsonApi.Document(JsonApi.Resource("password_resets", user.Id, new JsonObject { ["email"] = user.Email }));
            }
        }

        // The invitation link's email and token sign the participant in, so they can register.
        static async Task<IResult> AcceptInvitation(HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var caller = Caller(context, study);
                if (caller == null)
                {
                    return JsonApi.Unauthorized();
                }
                var user = study.FindUser(Text(attributes, "email"));
                var token = Text(attributes, "invitation_token");
                if (user == null || string.IsNullOrEmpty(token) || user.InvitationToken != token)
                {
                    return JsonApi.Error(422, "invalid_invitation", "The invitation link is not valid");
                }
                var session = study.Issue(caller.DeviceId, user.Id);
                return JsonApi.Document(JsonApi.User(user, session.Token), JsonApi.UserIncluded(user));
            }
        }

        static IResult GetUser(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return Owner(context, study, id, out var user) ?? JsonApi.Document(JsonApi.User(user), JsonApi.UserIncluded(user));
            }
        }

        // Accepting the policies sets their dates to now; the time zone and other attributes are stored.
        static async Task<IResult> UpdateUser(string id, HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var error = Owner(context, study, id, out var user);
                if (error != null)
                {
                    return error;
                }
                var now = DateTimeOffset.UtcNow;
                foreach (var attribute in attributes)
                {
                    switch (attribute.Key)
                    {
                        case "terms_of_use_accepted":
                            user.TermsOfUseAcceptedAt = Flag(attributes, attribute.Key) ? now : null;
                            break;
                        case "privacy_policy_accepted":
                            user.PrivacyPolicyAcceptedAt = Flag(attributes, attribute.Key) ? now : null;
                            break;
                        case "anti_spam_accepted":
                        case "anti_spam_policy_accepted":
                            user.AntiSpamPolicyAcceptedAt = Flag(attributes, attribute.Key) ? now : null;
                            break;
                        case "terms_of_use_accepted_at":
                            user.TermsOfUseAcceptedAt = DateOf(attributes, attribute.Key);
                            break;
                        case "privacy_policy_accepted_at":
                            user.PrivacyPolicyAcceptedAt = DateOf(attributes, attribute.Key);
                            break;
                        case "anti_spam_policy_accepted_at":
                            user.AntiSpamPolicyAcceptedAt = DateOf(attributes, attribute.Key);
                            break;
                        case "time_zone":
                            user.TimeZone = user.Profile.TimeZone = Text(attributes, attribute.Key);
                            break;
                        case "id":
                        case "type":
                        case "email":
                        case "account_state":
                        case "authentication_token":
                        case "password_confirmation":
                            break;
                        case "password":
                            if (string.IsNullOrEmpty(Text(attributes, "password")))
                            {
                                return JsonApi.Error(422, "password_blank", "Choose a password");
                            }
                            if (Text(attributes, "password") != Text(attributes, "password_confirmation"))
                            {
                                return JsonApi.Error(422, "password_mismatch", "The password and its confirmation do not match");
                            }
                            user.Password = Text(attributes, "password");
                            break;
                        default:
                            user.OtherAttributes[attribute.Key] = attribute.Value?.DeepClone();
                            break;
                    }
                }
                return JsonApi.Document(JsonApi.User(user), JsonApi.UserIncluded(user));
            }
        }

        static IResult GetProfile(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return Owner(context, study, id, out var user) ?? JsonApi.Document(JsonApi.Profile(user.Profile));
            }
        }

        // The time zone (and names) of the signed-in user's own profile; the user's time zone follows.
        static async Task<IResult> UpdateProfile(string id, HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var error = Owner(context, study, self => study.Users.FirstOrDefault(u => u.Profile.Id.ToString() == id), $"Profile {id}", out var owner);
                if (error != null)
                {
                    return error;
                }
                if (attributes.ContainsKey("time_zone"))
                {
                    owner.Profile.TimeZone = owner.TimeZone = Text(attributes, "time_zone");
                }
                if (attributes.ContainsKey("first_name"))
                {
                    owner.Profile.FirstName = Text(attributes, "first_name");
                }
                if (attributes.ContainsKey("last_name"))
                {
                    owner.Profile.LastName = Text(attributes, "last_name");
                }
                return JsonApi.Document(JsonApi.Profile(owner.Profile));
            }
        }
    }
}

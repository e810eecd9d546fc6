/*
 * The study API stand-in: builds the web application (StudyServer.Create), finds the seed, and
 * holds what every endpoint shares: reading the Bearer token and the request body, and the public
 * endpoints (settings, logo, languages, translations, policies, verification codes).
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Clinical6Server
{
    public static partial class StudyServer
    {
        static readonly byte[] LogoPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAIAAAD8GO2jAAAAJ0lEQVR42u3NMQkAAAwDsEqv9KnoMQjkT9JuCQQCgUAgEAgEgi/BAXfRAD3rvyC4AAAAAElFTkSuQmCC");

        // The server with its study; start it with RunAsync or StartAsync. args as for dotnet run (--urls ...).
        public static WebApplication Create(string[] args, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var study = new Study(seedPath ?? FindSeed());
            builder.Services.AddSingleton(study);

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                try
                {
                    await next();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    await JsonApi.Error(500, "server_error", ex.Message).ExecuteAsync(context);
                }
                if (study.Verbose)
                {
                    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
                }
            });

            app.MapGet("/logo.png", () => Results.Bytes(LogoPng, "image/png"));
            app.MapGet("/v3/public_settings", PublicSettings);
            app.MapGet("/v3/languages", Languages);
            app.MapGet("/v3/languages/{id}/translations", Translations);
            app.MapGet("/v3/policies", Policies);
            app.MapGet("/v3/verification_codes/{code}", VerificationCode);
            MapAccount(app);
            MapStudy(app);
            MapFlows(app);
            // The invitations of the seed's new participants are mailed once the server's address is known.
            app.Lifetime.ApplicationStarted.Register(() => study.SendInvitations(Address(app)));
            app.MapFallback(() => JsonApi.Error(404, "not_found", "There is no such endpoint"));
            return app;
        }

        // seed.json beside the program, in the working folder, or in stubs/Clinical6Server under it.
        public static string FindSeed()
        {
            var here = Directory.GetCurrentDirectory();
            var candidates = new[]
            {
                Path.Combine(AppContext.BaseDirectory, "seed.json"),
                Path.Combine(here, "seed.json"),
                Path.Combine(here, "stubs", "Clinical6Server", "seed.json")
            };
            return candidates.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("The study API stand-in's seed.json was not found");
        }

        // The address a started server listens on, with a trailing slash (e.g. http://127.0.0.1:41234/).
        public static string Address(WebApplication app)
        {
            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            return addresses.First().TrimEnd('/') + "/";
        }

        // ---- Shared by the endpoints ----

        // This server's address as the caller sees it, without a trailing slash.
        static string Root(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

        // The session of the request's Bearer token, or null.
        static Session Caller(HttpContext context, Study study)
        {
            const string prefix = "Bearer ";
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? study.SessionOf(header[prefix.Length..].Trim()) : null;
        }

        // The user whose token signed the request, or null (no token, or a device token).
        static StudyUser SignedIn(HttpContext context, Study study)
        {
            var session = Caller(context, study);
            return session?.UserId == null ? null : study.UserById(session.UserId.Value);
        }

        // The user the path names ("me" or an id), when the request's user token is that user's; else the error to answer.
        static IResult Owner(HttpContext context, Study study, string id, out StudyUser user)
        {
            return Owner(context, study, self => id == "me" ? self : int.TryParse(id, out var number) ? study.UserById(number) : null, $"Mobile user {id}", out user);
        }

        // The user that owns what the path names (found by owner from the signed-in user), when the request's
        // user token is that user's; else the error to answer (sign-in needed, not found, forbidden).
        static IResult Owner(HttpContext context, Study study, Func<StudyUser, StudyUser> owner, string what, out StudyUser user)
        {
            user = null;
            var self = SignedIn(context, study);
            if (self == null)
            {
                return JsonApi.SignInNeeded();
            }
            var named = owner(self);
            if (named == null)
            {
                return JsonApi.NotFound(what);
            }
            if (named != self)
            {
                return JsonApi.Forbidden();
            }
            user = named;
            return null;
        }

        // The attributes of a request body ({"data":{"type","attributes"}}); null when it is not JSON.
        static async Task<JsonObject> Attributes(HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text))
            {
                return new JsonObject();
            }
            try
            {
                var data = JsonNode.Parse(text) is JsonObject document ? document["data"] as JsonObject ?? document : null;
                return data?["attributes"] as JsonObject ?? data ?? new JsonObject();
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static IResult BadBody() => JsonApi.Error(400, "bad_request", "The request body is not a JSON:API document");

        static string Text(JsonObject attributes, string key) => attributes[key]?.ToString();

        static bool Flag(JsonObject attributes, string key)
        {
            var value = attributes[key];
            return value?.GetValueKind() switch
            {
                JsonValueKind.True => true,
                JsonValueKind.String => bool.TryParse(value.ToString(), out var flag) && flag,
                JsonValueKind.Number => value.ToString() != "0",
                _ => false
            };
        }

        // A date the app sent: null clears it, true or an unreadable value means now.
        static DateTimeOffset? DateOf(JsonObject attributes, string key)
        {
            var value = attributes[key];
            var kind = value?.GetValueKind() ?? JsonValueKind.Null;
            if (kind == JsonValueKind.Null || kind == JsonValueKind.False)
            {
                return null;
            }
            return kind == JsonValueKind.String && DateTimeOffset.TryParse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var date)
                ? date
                : DateTimeOffset.UtcNow;
        }

        // ---- Public endpoints (no token needed) ----

        static IResult PublicSettings(HttpContext context, Study study)
        {
            var root = Root(context.Request);
            lock (study.Sync)
            {
                return JsonApi.Document(JsonApi.Array(study.Settings.Select(s => JsonApi.Resource("settings", s.Key, new JsonObject
                {
                    ["value"] = s.Value is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.ToString().Replace("{root}", root) : s.Value?.DeepClone()
                }))));
            }
        }

        static IResult Languages(Study study)
        {
            lock (study.Sync)
            {
                return JsonApi.Document(JsonApi.Array(study.Languages.Select(JsonApi.Language)));
            }
        }

        // id is the language's id or its iso code.
        static IResult Translations(string id, Study study)
        {
            lock (study.Sync)
            {
                var language = study.Languages.FirstOrDefault(l => l.Id.ToString() == id || string.Equals(l.Iso, id, StringComparison.OrdinalIgnoreCase));
                return language == null ? JsonApi.NotFound($"Language {id}") : JsonApi.Document(JsonApi.Array(JsonApi.Translations(language)));
            }
        }

        static IResult Policies(Study study)
        {
            lock (study.Sync)
            {
                return JsonApi.Document(JsonApi.Array(study.Policies.Select(JsonApi.Policy)));
            }
        }

        // A study's verification code gives the address of its API; an unknown code gives none.
        static IResult VerificationCode(string code, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                var key = study.VerificationCodes.Keys.FirstOrDefault(k => string.Equals(k, code?.Trim(), StringComparison.OrdinalIgnoreCase));
                return JsonApi.Document(JsonApi.Resource("verification_codes", key ?? code, new JsonObject { ["hostname"] = key == null ? null : study.VerificationCodes[key].Replace("{root}", Root(context.Request)) }));
            }
        }
    }
}

/*
 * Stand-in for the study platform's client SDK: the shared client settings every service starts
 * from (the API address and the signed-in token).
 */
public class ClientSingleton
{
    public static ClientSingleton Instance { get; } = new ClientSingleton();

    public string BaseUrl { get; set; }

    public string VerificationCodeUrl { get; set; }

    public string AuthToken { get; set; }
}

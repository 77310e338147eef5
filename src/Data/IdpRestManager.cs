using System.Text;
using Newtonsoft.Json;

namespace PelraNor.Data;

/// <summary>
/// The identity server at Constants.IdpUrl: registration, one-time links and sign-in by other
/// providers. Each call returns the raw response for the caller to read.
/// </summary>
public class IdpRestManager
{
    static readonly HttpClient _client = new HttpClient();

    public Task<HttpResponseMessage> CheckOneTimeLink(string registrationCompletionCode)
    {
        return _client.GetAsync(Constants.IdpUrl + "onetimelink?code=" + Uri.EscapeDataString(registrationCompletionCode ?? ""));
    }

    public Task<HttpResponseMessage> GetBirthdateForContact(long residentKey, int contactKey)
    {
        return _client.GetAsync(Constants.IdpUrl + $"contact/{residentKey}/{contactKey}/birthdate");
    }

    public Task<HttpResponseMessage> ForgotPassword(string email)
    {
        return Post("password/forgot", new { Email = email });
    }

    public Task<HttpResponseMessage> RegisterByEmail(string email)
    {
        return Post("register/email", new { Email = email });
    }

    public Task<HttpResponseMessage> FindContacts(long residentKey)
    {
        return _client.GetAsync(Constants.IdpUrl + "register/contacts/" + residentKey);
    }

    /// <summary>Mails a completion link to the contact's e-mail, or texts a code to its phone.</summary>
    public Task<HttpResponseMessage> ConfirmContact(long residentKey, int contactKey, string method)
    {
        return Post("register/confirm", new { ResidentKey = residentKey, ContactKey = contactKey, Method = method });
    }

    public Task<HttpResponseMessage> ConfirmCode(long residentKey, int contactKey, string code)
    {
        return Post("register/code", new { ResidentKey = residentKey, ContactKey = contactKey, Code = code });
    }

    public Task<HttpResponseMessage> SetNewEmail(long residentKey, int contactKey, string code, string email)
    {
        return Post("register/newemail", new { ResidentKey = residentKey, ContactKey = contactKey, Code = code, Email = email });
    }

    public Task<HttpResponseMessage> RequestCustomerServiceCall(long residentKey, string phone)
    {
        return Post("register/callback", new { ResidentKey = residentKey, Phone = phone });
    }

    /// <summary>Signs in with the identity token of an Apple sign-in; answers as the sign-in call does.</summary>
    public Task<HttpResponseMessage> SignInWithApple(string identityToken)
    {
        return Post("apple/login", new { Token = identityToken });
    }

    static Task<HttpResponseMessage> Post(string path, object body)
    {
        return _client.PostAsync(Constants.IdpUrl + path,
            new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
    }
}

// Stand-in for the association's servers (the real ones cannot be had): the data they hold.
using System.Security.Cryptography;
using System.Text.Json;

namespace PelraNor.Server
{
    /// <summary>
    /// Everything the stand-in server knows, loaded from seed.json and changed in memory by the
    /// calls. Every read and write goes under Lock (the methods here take it themselves).
    /// </summary>
    public partial class ServerData
    {
        public object Lock { get; } = new object();

        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<CommunityRecord> Communities { get; set; } = new List<CommunityRecord>();
        public List<MembershipRecord> Memberships { get; set; } = new List<MembershipRecord>();
        public List<FeatureRecord> Features { get; set; } = new List<FeatureRecord>();

        string _latestAppVersion = "1.2.3";
        /// <summary>The newest app version, "a.b.c".</summary>
        public string LatestAppVersion
        {
            get { lock (Lock) return _latestAppVersion; }
            set { lock (Lock) _latestAppVersion = value; }
        }

        /// <summary>Sign-in tokens issued by login: token -> user id.</summary>
        readonly Dictionary<string, long> _tokens = new Dictionary<string, long>();

        static readonly JsonSerializerOptions SeedOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        public static ServerData Load(string path)
        {
            return JsonSerializer.Deserialize<ServerData>(File.ReadAllText(path), SeedOptions);
        }

        /// <summary>
        /// The app's version number: major and minor digits joined, padded right with zeros to
        /// four digits, plus the build number ("1.2.3" -> 1203).
        /// </summary>
        public static int VersionNumber(string version)
        {
            var parts = version.Split('.');
            var head = parts[0] + (parts.Length > 1 ? parts[1] : "");
            var number = int.Parse(head.PadRight(4, '0'));
            if (parts.Length > 2)
                number += int.Parse(parts[2]);
            return number;
        }

        public UserRecord FindUserByEmail(string email)
        {
            lock (Lock)
                return Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsMember(long userId, long communityId)
        {
            lock (Lock)
                return Memberships.Any(m => m.UserId == userId && m.CommunityId == communityId);
        }

        /// <summary>Turns one of a community's features on or off.</summary>
        public void SetFeatureActive(long communityId, long featureId, bool isActive)
        {
            lock (Lock)
                Features.First(f => f.CommunityId == communityId && f.FeatureId == featureId).IsActive = isActive;
        }

        public string IssueToken(long userId)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            lock (Lock)
                _tokens[token] = userId;
            return token;
        }

        public long? UserIdForToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return null;
            lock (Lock)
                return _tokens.TryGetValue(token, out var id) ? id : null;
        }

        /// <summary>The user whose token the request carries (Authorization: Bearer), or null.</summary>
        public long? SignedInUserId(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            const string scheme = "Bearer ";
            if (!header.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                return null;
            return UserIdForToken(header.Substring(scheme.Length).Trim());
        }
    }

    public class UserRecord
    {
        public long Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string StreetAndUnitNumber { get; set; }
        public string City { get; set; }
        public string State { get; set; }
    }

    public class CommunityRecord
    {
        public long Id { get; set; }
        public string CommunityId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int IsVms { get; set; }
        public string Office { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>A user's place in a community. CommunityId is the community's Id (long).</summary>
    public class MembershipRecord
    {
        public long UserId { get; set; }
        public long CommunityId { get; set; }
        /// <summary>0 Homeowner, 1 BoardMember.</summary>
        public int Role { get; set; }
        public long ResidentKey { get; set; }
        public int? ResidentContactKey { get; set; }
    }

    public class FeatureRecord
    {
        public long Id { get; set; }
        public long CommunityId { get; set; }
        public string Feature { get; set; }
        public bool IsActive { get; set; }
        public string ExceptionText { get; set; }
        public int FeatureId { get; set; }
        public string Endpoint { get; set; } = "";
        public string SharedSecret { get; set; } = "";
    }
}

// Stand-in for the app's back end (not to be had here): every call the app makes, in memory, on
// 127.0.0.1. Start: dotnet run --project stubs/SparkServer -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace SparkServer
{
    public class Backend
    {
        public const int TagLimit = 4;

        public List<User> Users { get; } = new List<User>();
        public List<Tag> Tags { get; } = new List<Tag>();
        public List<Spark> Sparks { get; } = new List<Spark>();
        public List<LogEntry> Logs { get; } = new List<LogEntry>();

        public static void Main(string[] args)
        {
            Build(args, new Backend()).Run();
        }

        public static WebApplication Build(string[] args, Backend backend)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("SparkServer listening on " + string.Join(", ", app.Urls)));
            backend.Map(app);
            return app;
        }

        private void Map(WebApplication app)
        {
            Post(app, "Account/ValidateCredentials", (Credentials body, User _, HttpRequest r) =>
            {
                var user = Users.FirstOrDefault(u => u.UserName == body.Username && u.Password == body.Password);
                return user == null ? Say("false") : Say("true", AccountOf(user));
            });
            Post(app, "Account/CreateUser", (NewAccount body, User _, HttpRequest r) =>
            {
                if (string.IsNullOrEmpty(body.UserName) || Users.Any(u => u.UserName == body.UserName))
                {
                    return Say("Taken", "This username is already taken");
                }
                var user = new User { Guid = NewGuid(), QrGuid = NewGuid(), UserName = body.UserName, Password = body.Password, Email = body.Email, FullName = body.FullName };
                Users.Add(user);
                Console.WriteLine($"new user {user.UserName}: guid {user.Guid}, QR guid {user.QrGuid}");
                return Say("Success", user.Guid);
            });
            Post(app, "Account/UpdateDeviceID", (DeviceId body, User user, HttpRequest r) =>
            {
                user.DeviceId = body.deviceID;
                return Say("Success");
            });
            Post(app, "Account/UpdateSocialMedia", (Socials body, User user, HttpRequest r) =>
            {
                user.Socials = body;
                return Say("Success", true);
            });
            Post(app, "Account/GetFriends", (object _, User user, HttpRequest r) =>
                Say("Success", null, Cards(user, r, s => !s.AcceptedBy.Contains(user.Guid))));
            Post(app, "Account/GetFriendsConfirmed", (object _, User user, HttpRequest r) =>
                Say("Success", null, Cards(user, r, s => s.AcceptedBy.Count == 2)));
            Post(app, "Account/DeleteAccount", (object _, User user, HttpRequest r) =>
            {
                Users.Remove(user);
                Tags.RemoveAll(t => t.OwnerGuid == user.Guid);
                Sparks.RemoveAll(s => s.From == user.Guid || s.To == user.Guid);
                return Say("Success");
            });
            app.MapPost("/Account/UploadProfilePicture", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var user = Signed(request);
                var image = form.Files["Image"];
                Console.WriteLine($"POST Account/UploadProfilePicture by {user?.UserName ?? "nobody"}");
                if (user == null || image == null)
                {
                    return Say("Failed", false);
                }
                using (var bytes = new MemoryStream())
                {
                    await image.CopyToAsync(bytes);
                    lock (this)
                    {
                        user.Picture = bytes.ToArray();
                    }
                }
                return Say("Success", true);
            });
            app.MapGet("/account/profilepicture/{guid}", (string guid) =>
            {
                lock (this)
                {
                    var picture = Users.FirstOrDefault(u => u.Guid == guid)?.Picture;
                    return picture == null ? Results.NotFound() : Results.Bytes(picture, "image/jpeg");
                }
            });

            Post(app, "Spark/CheckTag", (TagInfo body, User _, HttpRequest r) =>
            {
                var tag = Tags.FirstOrDefault(t => t.Serial == body.TagSerial);
                var owner = Users.FirstOrDefault(u => u.Guid == tag?.OwnerGuid);
                return Say("Success", new TagInfo { TagSerial = body.TagSerial, TagIsInDatabase = tag != null, TagOwnerGuid = tag?.OwnerGuid, TagOwnerName = owner?.FullName, TagDescName = tag?.Name });
            });
            Post(app, "Spark/AddTag", (TagInfo body, User user, HttpRequest r) =>
            {
                if (Tags.Any(t => t.Serial == body.TagSerial))
                {
                    return Say("Taken", "This tag is already paired");
                }
                if (Tags.Count(t => t.OwnerGuid == user.Guid) >= TagLimit)
                {
                    return Say("Limit Exceded");
                }
                Tags.Add(new Tag { Serial = body.TagSerial, OwnerGuid = user.Guid, Name = body.TagDescName });
                return Say("Success");
            });
            Post(app, "Spark/DelTag", (TagInfo body, User user, HttpRequest r) =>
                Tags.RemoveAll(t => t.Serial == body.TagSerial && t.OwnerGuid == user.Guid) > 0 ? Say("Success") : Say("Failed", "This tag is not yours"));
            Post(app, "Spark/CheckQR", (QrInfo body, User _, HttpRequest r) =>
            {
                var owner = Users.FirstOrDefault(u => u.QrGuid == body.QrGuid);
                return Say("Success", new QrInfo { QrGuid = body.QrGuid, GuidIsInDatabase = owner != null, GuidOwnerGuid = owner?.Guid, GuidOwnerName = owner?.FullName });
            });
            Post(app, "Spark/CheckDirect", (DirectInfo body, User _, HttpRequest r) =>
            {
                var owner = Users.FirstOrDefault(u => u.Guid == body.DirectUserguid);
                return Say("Success", new DirectInfo { DirectUserguid = body.DirectUserguid, GuidIsInDatabase = owner != null, GuidOwnerName = owner?.FullName });
            });
            Post(app, "Spark/SparkTag", (TagSpark body, User user, HttpRequest r) =>
                SparkWith(user, Tags.FirstOrDefault(t => t.Serial == body.nfcTagInfo?.TagSerial)?.OwnerGuid, body.LocationLat, body.LocationLong, "tag"));
            Post(app, "Spark/SparkQR", (QrInfo body, User user, HttpRequest r) =>
                SparkWith(user, Users.FirstOrDefault(u => u.QrGuid == body.QrGuid)?.Guid, body.LocationLat, body.LocationLong, "QR code"));
            Post(app, "Spark/SparkDirect", (DirectInfo body, User user, HttpRequest r) =>
                SparkWith(user, Users.FirstOrDefault(u => u.Guid == body.DirectUserguid)?.Guid, body.LocationLat, body.LocationLong, "user"));
            Post(app, "Spark/ConfirmSpark", (SparkPair body, User user, HttpRequest r) =>
            {
                var spark = Sparks.FirstOrDefault(s => s.Joins(user.Guid, body.TargetUserGuid));
                spark?.AcceptedBy.Add(user.Guid);
                return spark == null ? Say("Failed", "There is no spark with this user") : Say("Success");
            });
            Post(app, "Spark/RemoveSpark", (SparkPair body, User user, HttpRequest r) =>
                Sparks.RemoveAll(s => s.Joins(user.Guid, body.TargetUserGuid)) > 0 ? Say("Success") : Say("Failed", "There is no spark with this user"));
            Post(app, "Spark/RefreshQR", (object _, User user, HttpRequest r) =>
            {
                user.QrGuid = NewGuid();
                return Say("Success", user.QrGuid);
            });
            Post(app, "Log/AddLog", (LogEntry body, User _, HttpRequest r) =>
            {
                Logs.Add(body);
                Console.WriteLine($"log [{body.Type}] {body.Object}");
                return Say("Success");
            });
        }

        /// <summary>
        /// Maps a JSON call: the body read as T (none where the app sends ""), the signed-in user
        /// from USER_KEY (a call with no user, where one is needed, is refused; the three lookups need
        /// none). Calls run one at a time.
        /// </summary>
        private void Post<T>(WebApplication app, string path, Func<T, User, HttpRequest, Reply> handle)
        {
            var open = path == "Account/ValidateCredentials" || path == "Account/CreateUser" || path == "Log/AddLog"
                || path == "Spark/CheckTag" || path == "Spark/CheckQR" || path == "Spark/CheckDirect";
            app.MapPost("/" + path, async (HttpRequest request) =>
            {
                var body = typeof(T) == typeof(object) ? default : await request.ReadFromJsonAsync<T>();
                lock (this)
                {
                    var user = Signed(request);
                    var reply = user == null && !open ? Say("Unknown user") : handle(body, user, request);
                    Console.WriteLine($"POST {path} by {user?.UserName ?? "nobody"}: {reply.Response}");
                    return reply;
                }
            });
        }

        private User Signed(HttpRequest request)
        {
            var key = request.Headers["USER_KEY"].ToString();
            return Users.FirstOrDefault(u => u.Guid == key);
        }

        private static Reply Say(string response, object value = null, object list = null)
        {
            return new Reply { Response = response, Object = value, ObjectList = list };
        }

        private static string NewGuid()
        {
            return Guid.NewGuid().ToString();
        }

        private Account AccountOf(User user)
        {
            return new Account
            {
                GUID = user.Guid,
                FullName = user.FullName,
                UserName = user.UserName,
                AccountDetails = new Dictionary<string, string> { ["Email"] = user.Email },
                AccountSocials = user.Socials,
                deviceID = user.DeviceId,
                NFCTags = Tags.Where(t => t.OwnerGuid == user.Guid)
                    .Select(t => new TagInfo { TagSerial = t.Serial, TagIsInDatabase = true, TagOwnerGuid = user.Guid, TagOwnerName = user.FullName, TagDescName = t.Name }).ToList(),
                QrGuid = user.QrGuid
            };
        }

        /// <summary>
        /// A new spark between the user and the owner of what was sparked, where it was sparked.
        /// </summary>
        private Reply SparkWith(User user, string ownerGuid, double latitude, double longitude, string what)
        {
            if (ownerGuid == null)
            {
                return Say("Unknown", "This " + what + " is not known");
            }
            if (ownerGuid == user.Guid)
            {
                return Say("Own", "You can not spark with yourself");
            }
            if (Sparks.Any(s => s.Joins(user.Guid, ownerGuid)))
            {
                return Say("Duplicate");
            }
            var place = latitude == 0 && longitude == 0 ? "Unknown location"
                : latitude.ToString("0.0000", CultureInfo.InvariantCulture) + ", " + longitude.ToString("0.0000", CultureInfo.InvariantCulture);
            Sparks.Add(new Spark { From = user.Guid, To = ownerGuid, Paired = DateTime.Now, Location = place });
            return Say("Success");
        }

        private List<UserCard> Cards(User user, HttpRequest request, Func<Spark, bool> which)
        {
            return Sparks.Where(s => (s.From == user.Guid || s.To == user.Guid) && which(s))
                .Select(s => (Spark: s, Other: Users.First(u => u.Guid == s.Other(user.Guid))))
                .Select(p => new UserCard
                {
                    FullName = p.Other.FullName,
                    UserGuid = p.Other.Guid,
                    paired = p.Spark.Paired,
                    Location = p.Spark.Location,
                    ProfilePicUrl = $"{request.Scheme}://{request.Host}/account/profilepicture/{p.Other.Guid}",
                    Socials = p.Other.Socials
                }).ToList();
        }
    }
}

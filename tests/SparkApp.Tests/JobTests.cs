/*
 * Drives the app end to end through a World fixture. Each test seeds back-end users, tags or
 * sparks, runs a text script of user actions (tap, type, done, photo, yes, no, back, nfc, beam,
 * location) on a named folder, then checks the screen transcript and the back end's state. Two
 * folders share one back end, so a file written by one run can be used by another. A later Run on
 * the same folder sees what an earlier run saved. Transcripts are searched with Start for the
 * first screen and with After for what follows a given command or its n-th occurrence, and Decode
 * reads QR images the app wrote to disk.
 */
using System.IO;
using System.Linq;
using SkiaSharp;
using SparkApp.Modules;
using Xunit;
using ZXing;

namespace SparkApp.Tests
{
    /// <summary>
    /// One test a job of the app, each from the start as a person uses it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Needs the second Run on the same folder "a". The first run logs in through the form and
        /// leaves a remembered login, so the empty script of the second run shows only what the app
        /// does by itself at start.
        /// </summary>
        [Fact]
        public void StartShowsLoginThenLogsInAutomaticallyWithARememberedLogin()
        {
            using (var world = new World())
            {
                world.AddUser("alice1", "Alice A");
                var first = world.Run("a", World.Login("alice1"));
                Assert.Contains("== LoginPage ==", first.Start);
                Assert.Contains("entry tbUsername: \"\" (Username)", first.Start);

                var again = world.Run("a", "");
                Assert.Contains("toast: Attempting automatic login...", again.Start);
                Assert.Contains("== MainPage > ConnectPage ==", again.Start);
            }
        }

        /// <summary>
        /// done on tbUsername must move focus to tbPassword, and done on tbPassword submits the
        /// form. The device-id file the app keeps in its folder must equal the DeviceId the back
        /// end stored for the user, which proves the id was sent at login.
        /// </summary>
        [Fact]
        public void LoginWithTheKeyboardOpensTheCarouselAndSendsTheDeviceId()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                var run = world.Run("a", "type tbUsername alice1\ndone tbUsername\ntype tbPassword Secret1\ndone tbPassword\n");

                Assert.Contains("entry tbPassword: \"\" (Password) <focus>", run.After("done tbUsername"));
                Assert.Contains("== MainPage > ConnectPage ==", run.After("done tbPassword"));
                Assert.Equal(File.ReadAllText(Path.Combine(world.Folder("a"), "device-id")), alice.DeviceId);
            }
        }

        /// <summary>
        /// Starts with no users, so Users.Single() is the account this sign-up made. tap testImage
        /// opens the picker and the photo line answers it with a 40 by 30 file, which must end up
        /// as the stored picture. The saved preferences.json must hold the new user name.
        /// </summary>
        [Fact]
        public void SignUpCreatesTheAccountUploadsThePictureAndOpensAddSocials()
        {
            using (var world = new World())
            {
                var picture = world.Picture("me.png", 40, 30);
                var run = world.Run("a", $"tap Or sign up\ntap testImage\nphoto {picture}\ntype tbFullName Carol C\ntype tbEmail carol@example.org\n"
                    + "type tbUsername carol1\ntype tbPassword Secret1\ntap Sign Up\n");

                Assert.Contains("== AddSocials ==", run.After("tap Sign Up"));
                var carol = world.Backend.Users.Single();
                Assert.Equal("Carol C", carol.FullName);
                Assert.NotNull(carol.Picture);
                Assert.Contains("\"UserName\":\"carol1\"", File.ReadAllText(Path.Combine(world.Folder("a"), "preferences.json")));
            }
        }

        /// <summary>
        /// The script types into "#1 Platform name" before any AddMedia tap, and two taps give
        /// three slots, so one slot is shown from the start. After the second tap the button must
        /// be gone, which caps custom platforms at three. Each slot's pair must land in the
        /// matching Custom and CustomUser fields.
        /// </summary>
        [Fact]
        public void AddSocialsSavesHandlesAndUpToThreeCustomPlatformsThenOpensTheTutorial()
        {
            using (var world = new World())
            {
                var run = world.Run("a", "tap Or sign up\ntype tbFullName Carol C\ntype tbEmail carol@example.org\ntype tbUsername carol1\ntype tbPassword Secret1\n"
                    + "tap Sign Up\ntype Instagram carolig\ntap AddMedia.svg\ntap AddMedia.svg\ntype \"#1 Platform name\" GitHub\ntype \"Username 1\" carolgh\n"
                    + "type \"#2 Platform name\" Mastodon\ntype \"Username 2\" carol@masto\ntype \"#3 Platform name\" Codeberg\ntype \"Username 3\" carolcb\ntap Sign Up\n");

                Assert.DoesNotContain("AddMedia.svg", run.After("tap AddMedia.svg", 2));
                Assert.Contains("== TutorialPage > tutorial1 ==", run.After("tap Sign Up", 2));
                var socials = world.Backend.Users.Single().Socials;
                Assert.Equal("carolig", socials.InstagramHandle);
                Assert.Equal("GitHub", socials.Custom1);
                Assert.Equal("carolgh", socials.Custom1User);
                Assert.Equal(("Mastodon", "carol@masto"), (socials.Custom2, socials.Custom2User));
                Assert.Equal(("Codeberg", "carolcb"), (socials.Custom3, socials.Custom3User));
            }
        }

        /// <summary>
        /// Entered from Settings. The fourth Next must reach tutorial5 and no longer offer skip,
        /// and the fifth must return to Settings rather than to the carousel.
        /// </summary>
        [Fact]
        public void TutorialGoesThroughFivePagesAndBackToWhereItStarted()
        {
            using (var world = new World())
            {
                world.AddUser("alice1", "Alice A");
                var run = world.Run("a", World.Login("alice1") + "tap SettingsIcon.svg\ntap How does Spark work?\ntap Next\ntap Next\ntap Next\ntap Next\ntap Next\n");

                Assert.Contains("== TutorialPage > tutorial5 ==", run.After("tap Next", 4));
                Assert.DoesNotContain("skip", run.After("tap Next", 4));
                Assert.Contains("== Settings ==", run.After("tap Next", 5));
            }
        }

        /// <summary>
        /// The third argument of Run sets the device's NFC to off or absent. With NFC on, the
        /// feedback label asks for a tag. In the absent case the yes dismisses the alert, and going
        /// to the friends page and back to the spark page must not raise it again.
        /// </summary>
        [Fact]
        public void ConnectPageTellsTheNfcState()
        {
            using (var world = new World())
            {
                world.AddUser("alice1", "Alice A");
                Assert.Contains("label feedbacktext: Hold an NFC-tag to the back of your device", world.Run("on", World.Login("alice1")).After("tap Login"));

                var off = world.Run("off", World.Login("alice1"), "off").After("tap Login");
                Assert.Contains("alert: Spark: NFC has not been enabled", off);
                Assert.Contains("Enable NFC to start using spark or scan a QR code", off);

                var absent = world.Run("absent", World.Login("alice1") + "yes\ntap friendsicon.png\ntap sparkpageicon.svg\n", "absent");
                Assert.Contains("alert: Spark: No NFC detected on device", absent.After("tap Login"));
                Assert.Contains("No NFC detected, QR only mode enabled", absent.After("tap Login"));
                Assert.DoesNotContain("alert:", absent.After("tap sparkpageicon.svg"));
            }
        }

        /// <summary>
        /// Alice's run writes her code as image-1.png in folder "a", and Bob's run photographs that
        /// file. The first ConnectIcon is cancelled to check the empty-scan toast. The location
        /// line set before login becomes the spark's location with four decimals, so 52.37 and 4.89
        /// are stored as "52.3700, 4.8900".
        /// </summary>
        [Fact]
        public void ScanningSomeoneElsesQrCodeOffersAddWhichSparksWithTheLastKnownLocation()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                world.AddUser("bobby1", "Bob B");
                world.Run("a", World.Login("alice1") + "tap QRlogo.png\n");
                var code = Path.Combine(world.Folder("a"), "image-1.png");

                var run = world.Run("b", "location 52.37 4.89\n" + World.Login("bobby1") + $"tap ConnectIcon\ncancel\ntap ConnectIcon\nphoto {code}\ntap Add\n");

                Assert.Contains("toast: Nothing was scanned", run.After("cancel"));
                Assert.Contains("label lblUsername: Alice A", run.After("photo " + code));
                Assert.Contains("button btnAccept: Add", run.After("photo " + code));
                var spark = world.Backend.Sparks.Single();
                Assert.Equal(alice.Guid, spark.To);
                Assert.Equal("52.3700, 4.8900", spark.Location);
            }
        }

        /// <summary>
        /// The PNG the app writes must be the one shown in qrCodeImage, and reading it back with
        /// Decode must give exactly the user's QrGuid.
        /// </summary>
        [Fact]
        public void TheQrIconShowsACodeOfTheUsersQrGuid()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                var run = world.Run("a", World.Login("alice1") + "tap QRlogo.png\n");

                var png = Path.Combine(world.Folder("a"), "image-1.png");
                Assert.Contains("image qrCodeImage: " + png, run.After("tap QRlogo.png"));
                Assert.Equal(alice.QrGuid, Decode(png));
            }
        }

        /// <summary>
        /// The stored serial is upper case and the scanned one lower case, so the spark only
        /// happens if the match ignores case. No confirm step is scripted, yet the back end must
        /// hold one spark, and Joins accepts it in either direction.
        /// </summary>
        [Fact]
        public void SomeoneElsesTagSparksAtOnce()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                var bob = world.AddUser("bobby1", "Bob B");
                world.Backend.Tags.Add(new SparkServer.Tag { Serial = "04:A2:1B:3C", OwnerGuid = alice.Guid, Name = "Keys" });

                var run = world.Run("b", World.Login("bobby1") + "nfc 04:a2:1b:3c\n");

                Assert.Contains("== MainPage > RightPage ==", run.After("nfc 04:a2:1b:3c"));
                Assert.Contains("label: Alice A", run.After("nfc 04:a2:1b:3c"));
                Assert.True(world.Backend.Sparks.Single().Joins(alice.Guid, bob.Guid));
            }
        }

        /// <summary>
        /// No popup or confirm is scripted for a beamed guid. The sparked user's name must show at
        /// once, and the spark's To must be the beamed user.
        /// </summary>
        [Fact]
        public void ABeamedUserGuidSparksAtOnce()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                world.AddUser("bobby1", "Bob B");

                var run = world.Run("b", World.Login("bobby1") + $"beam {alice.Guid}\n");

                Assert.Contains("label: Alice A", run.After("beam " + alice.Guid));
                Assert.Equal(alice.Guid, world.Backend.Sparks.Single().To);
            }
        }

        /// <summary>
        /// Bob and Carol both sparked Alice, so her list starts with two rows. Replies are used in
        /// order: the first yes confirms accepting Bob; no cancels the first decline, so Carol
        /// stays; the second yes confirms the decline; the third yes dismisses the removal alert.
        /// After pull the list must be empty, Carol's spark gone and Bob's carrying Alice in
        /// AcceptedBy.
        /// </summary>
        [Fact]
        public void SparkListAcceptsAndDeclinesAfterAConfirmAlert()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                var bob = world.AddUser("bobby1", "Bob B");
                var carol = world.AddUser("carol1", "Carol C");
                world.Backend.Sparks.Add(new SparkServer.Spark { From = bob.Guid, To = alice.Guid, Location = "here" });
                world.Backend.Sparks.Add(new SparkServer.Spark { From = carol.Guid, To = alice.Guid, Location = "there" });

                var run = world.Run("a", World.Login("alice1") + "tap addfriendicon.png\ntap acceptusericon.png\nyes\ntap declineusericon.png\nno\n"
                    + "tap declineusericon.png\nyes\nyes\npull\n");

                Assert.Contains("label: Bob B", run.After("tap addfriendicon.png"));
                Assert.Contains("label: Carol C", run.After("tap addfriendicon.png"));
                Assert.Contains("toast: Bob B will appear in your friendlist after they've accepted you.", run.After("yes"));
                Assert.Contains("label: Carol C", run.After("no"));
                Assert.Contains("alert: Spark: Friend Carol C has been removed.", run.After("yes", 2));
                Assert.Contains("label: Your Spark List is empty", run.After("pull"));
                Assert.Contains(alice.Guid, world.Backend.Sparks.Single().AcceptedBy);
            }
        }

        /// <summary>
        /// The first run checks the empty list before Befriend. The second run on folder "a"
        /// therefore starts from the remembered login and needs pull to load the new friend. swipe
        /// right Utrecht must open the card with lblName, and the picture is tapped by its URL,
        /// built from world.Url and Bob's guid, which must open the ViewPFPage popup.
        /// </summary>
        [Fact]
        public void FriendListShowsConfirmedFriendsAndOpensTheirSocialsAndPicture()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                var bob = world.AddUser("bobby1", "Bob B");
                var run = world.Run("a", World.Login("alice1") + "tap friendsicon.png\n");
                Assert.Contains("label: Your Friend List is empty", run.After("tap friendsicon.png"));

                world.Befriend(bob, alice);
                var picture = world.Url + "/account/profilepicture/" + bob.Guid;
                run = world.Run("a", $"tap friendsicon.png\npull\ntap Bob B\nback\nswipe right Utrecht\nback\ntap {picture}\n");

                Assert.Contains("label: Bob B", run.After("pull"));
                Assert.Contains("label: This user doesnt have any social media", run.After("tap Bob B"));
                Assert.Contains("label lblName: Bob B", run.After("swipe right Utrecht"));
                Assert.Contains("== popup ViewPFPage ==", run.After("tap " + picture));
            }
        }

        /// <summary>
        /// Instagram is a known platform, so tapping its handle must open the profile URL in the
        /// browser. GitHub is only a custom name, so tapping its username must copy it to the
        /// clipboard instead.
        /// </summary>
        [Fact]
        public void SocialViewOpensProfilesAndCopiesCustomUsernames()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                var bob = world.AddUser("bobby1", "Bob B");
                bob.Socials = new SparkServer.Socials { InstagramHandle = "bobig", Custom1 = "GitHub", Custom1User = "bobgh" };
                world.Befriend(bob, alice);

                var run = world.Run("a", World.Login("alice1") + "tap friendsicon.png\ntap Bob B\ntap bobig\ntap bobgh\n");

                Assert.Contains("browser: https://www.instagram.com/bobig/", run.After("tap bobig"));
                Assert.Contains("clipboard: bobgh", run.After("tap bobgh"));
            }
        }

        /// <summary>
        /// Each carousel button must show its page. back from RightPage, and from the page reached
        /// by swipe right, returns to ConnectPage. back on ConnectPage itself closes the app, so
        /// the transcript after the third back must say app closed.
        /// </summary>
        [Fact]
        public void CarouselButtonsAndTheBackButtonMoveBetweenPages()
        {
            using (var world = new World())
            {
                world.AddUser("alice1", "Alice A");
                var run = world.Run("a", World.Login("alice1") + "tap friendsicon.png\ntap sparkpageicon.svg\ntap addfriendicon.png\nback\nswipe right\nback\nback\nscreen\n");

                Assert.Contains("== MainPage > LeftPage ==", run.After("tap friendsicon.png"));
                Assert.Contains("== MainPage > ConnectPage ==", run.After("tap sparkpageicon.svg"));
                Assert.Contains("== MainPage > RightPage ==", run.After("tap addfriendicon.png"));
                Assert.Contains("== MainPage > ConnectPage ==", run.After("back"));
                Assert.Contains("== MainPage > ConnectPage ==", run.After("back", 2));
                Assert.Contains("app closed", run.After("back", 3));
            }
        }

        /// <summary>
        /// Replies are used in order. The first yes removes the Keys tag. The second replaces the
        /// QR guid, and the label must then show the new guid. The third keeps the new picture with
        /// a Saved toast. Logout must also drop the remembered login, since a fresh run on folder
        /// "a" has to open at LoginPage.
        /// </summary>
        [Fact]
        public void SettingsEditsSocialsRemovesTagsRefreshesQrChangesPictureAndLogsOut()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                world.Backend.Tags.Add(new SparkServer.Tag { Serial = "04:A2:1B:3C", OwnerGuid = alice.Guid, Name = "Keys" });
                var oldQr = alice.QrGuid;
                var picture = world.Picture("me.png", 30, 40);

                var run = world.Run("a", World.Login("alice1") + "tap SettingsIcon.svg\ntap Facebook\ntype UserNameEntry alicefb\ntap Done\n"
                    + "tap NFC-tag #1: Keys\nyes\ntap Generate new QR and replace\nyes\n"
                    + $"tap testImage\nphoto {picture}\nyes\ntap gobackicon.svg\ntap SettingsIcon.svg\ntap Logout\n");

                Assert.Contains("label: alicefb", run.After("tap Done"));
                Assert.Equal("alicefb", alice.Socials.FacebookHandle);
                Assert.Empty(world.Backend.Tags);
                Assert.NotEqual(oldQr, alice.QrGuid);
                Assert.Contains("label lblQrCode: " + alice.QrGuid, run.After("yes", 2));
                Assert.Contains("toast: Saved", run.After("yes", 3));
                Assert.NotNull(alice.Picture);
                Assert.Contains("== MainPage > ConnectPage ==", run.After("tap gobackicon.svg"));
                Assert.Contains("== LoginPage ==", run.After("tap Logout"));
                Assert.Contains("== LoginPage ==", world.Run("a", "").Start);
            }
        }

        /// <summary>
        /// The bound is 100 by 100 and the longer side sets the scale. 300 by 600 scales by 100/600
        /// to 50 by 100, and 400 by 100 scales by 100/400 to 100 by 25. 100 by 50 already fits and
        /// keeps its size.
        /// </summary>
        [Fact]
        public void ResizeImageScalesTheLongerSideToTheBoundAndKeepsTheAspect()
        {
            using (var world = new World())
            {
                var portrait = new MediaService().ResizeImage(File.ReadAllBytes(world.Picture("p.png", 300, 600)), 100, 100);
                var landscape = new MediaService().ResizeImage(File.ReadAllBytes(world.Picture("l.png", 400, 100)), 100, 100);
                var unchanged = new MediaService().ResizeImage(File.ReadAllBytes(world.Picture("u.png", 100, 50)), 100, 100);

                using (var bitmap = SKBitmap.Decode(portrait))
                {
                    Assert.Equal((50, 100), (bitmap.Width, bitmap.Height));
                }
                using (var bitmap = SKBitmap.Decode(landscape))
                {
                    Assert.Equal((100, 25), (bitmap.Width, bitmap.Height));
                }
                using (var bitmap = SKBitmap.Decode(unchanged))
                {
                    Assert.Equal((100, 50), (bitmap.Width, bitmap.Height));
                }
                // These four bytes are the PNG file signature, so the resized result must be
                // PNG-encoded.
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, portrait.Take(4));
            }
        }

        /// <summary>
        /// until and then pause Bob's run once the Add button shows and change Alice's QrGuid on
        /// the back end; more then resumes the script. The scanned code is therefore stale when Add
        /// is tapped, and the back end must refuse and log exactly one entry of type "Connect 2
        /// users".
        /// </summary>
        [Fact]
        public void ARefusedSparkIsLoggedOnTheBackEnd()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                world.AddUser("bobby1", "Bob B");
                world.Run("a", World.Login("alice1") + "tap QRlogo.png\n");
                var code = Path.Combine(world.Folder("a"), "image-1.png");

                // Alice replaces her code while Bob's popup is still open.
                var run = world.Run("b", World.Login("bobby1") + $"tap ConnectIcon\nphoto {code}\n", until: "button btnAccept: Add",
                    then: () => alice.QrGuid = "replaced", more: "tap Add\nyes\n");

                Assert.Contains("alert: Spark: There was a problem Sparking with this user", run.After("tap Add"));
                var entry = world.Backend.Logs.Single();
                Assert.Equal("Connect 2 users", entry.Type);
                Assert.Equal("This QR code is not known", entry.Object);
            }
        }

        /// <summary>
        /// SKBitmap.Pixels gives SKColor values. They are flattened into blue, green, red and alpha
        /// bytes to match the BGRA32 layout given to ZXing's luminance source. Returns null through
        /// ?.Text when no code is found.
        /// </summary>
        private static string Decode(string png)
        {
            using (var bitmap = SKBitmap.Decode(png))
            {
                var pixels = bitmap.Pixels.SelectMany(c => new[] { c.Blue, c.Green, c.Red, c.Alpha }).ToArray();
                var source = new RGBLuminanceSource(pixels, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                return new BarcodeReaderGeneric().Decode(source)?.Text;
            }
        }
    }
}

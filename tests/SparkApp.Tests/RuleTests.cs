/*
 * Drives the app end to end through World. Each test either seeds the back end with users, tags or
 * sparks, or swaps it for a server that answers each call path from a per-call reply function. It
 * then runs a phone on a text script and checks the transcript slices that Transcript.After cuts
 * out after a given command, along with the back end's state afterwards. Run waits for the phone's
 * process to exit, so every transcript is complete before its assertions read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SparkApp.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Canned success reply for ValidateCredentials in scripted worlds; its GUID g1 and QrGuid
        /// q1 are what later assertions, such as the QR label check, look for.
        /// </summary>
        private const string Account = "{\"Response\":\"true\",\"Object\":{\"GUID\":\"g1\",\"FullName\":\"Alice A\",\"UserName\":\"alice1\",\"QrGuid\":\"q1\"}}";
        /// <summary>
        /// A successful reply with an empty ObjectList, for list calls that must succeed but return
        /// nothing.
        /// </summary>
        private const string EmptyList = "{\"Response\":\"Success\",\"ObjectList\":[]}";

        [Fact]
        public void LoginFailsWithAWrongPasswordAndWithoutAServer()
        {
            using (var world = new World())
            {
                // Only this user exists, so the first login reaches the back end with a known name
                // and a wrong password.
                world.AddUser("alice1", "Alice A");
                var wrong = world.Run("a", "type tbUsername alice1\ntype tbPassword Wrong1\ntap Login\n");
                Assert.Contains("label lblError: Password or username incorrect", wrong.After("tap Login"));

                // Port 0 makes the OS pick a free loopback port; stopping the listener at once
                // leaves a URL where nothing answers, so the second login fails to connect instead
                // of getting a reply.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var nobody = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // Phone b uses its own data folder, separate from phone a's, so this run starts
                // from nothing saved by the first one.
                var down = world.Run("b", World.Login("alice1"), server: nobody).After("tap Login");
                Assert.Contains("label lblError: Server error", down);
                // A failed connection shows three messages at once: the label, an alert and a
                // toast.
                Assert.Contains("alert: Spark: Error occured:", down);
                Assert.Contains("toast: Server error", down);
            }
        }

        [Fact]
        public void RegistrationListsEveryFailedRuleTogether()
        {
            using (var world = new World())
            {
                // Sign Up is tapped three times in order: on the empty form, on the typed form,
                // and again after only the password is changed to Ab1; After counts these taps in
                // that order.
                var run = world.Run("a", "tap Or sign up\ntap Sign Up\ntype tbFullName Carol C\ntype tbEmail carol@example.org\ntype tbUsername abcd\ntype tbPassword secret1\ntap Sign Up\n"
                    + "type tbPassword Ab1\ntap Sign Up\n");

                // With no field filled, all five rules fail and all their messages appear together
                // rather than stopping at the first.
                var all = run.After("tap Sign Up");
                foreach (var rule in new[] { "Please enter your full name", "Please enter a username longer than 6 characters", "Please enter a valid email",
                    "Please enter a password longer than 6 characters", "passwords must contain a number and uppercase letter" })
                {
                    Assert.Contains(rule, all);
                }
                // abcd has 4 characters, and secret1 has a number but no uppercase letter, so only
                // those two rules fail, while the filled name and email produce no message.
                var some = run.After("tap Sign Up", 2);
                Assert.Contains("Please enter a username longer than 6 characters", some);
                Assert.Contains("passwords must contain a number and uppercase letter", some);
                Assert.DoesNotContain("full name", some);
                Assert.DoesNotContain("valid email", some);
                // Ab1 has a number and an uppercase letter but only 3 characters, so the length
                // rule fails.
                Assert.Contains("Please enter a password longer than 6 characters", run.After("tap Sign Up", 3));
                // No attempt passed every rule, so no user was created.
                Assert.Empty(world.Backend.Users);
            }
        }

        [Fact]
        public void AReplyStartingWithAnAngleBracketIsAServerError()
        {
            // The body starts with an angle bracket although the scripted server still answers
            // with a normal HTTP response.
            var replies = new Dictionary<string, Func<int, string>> { ["Account/ValidateCredentials"] = n => "<html>Internal Server Error</html>" };
            using (var world = new World(replies))
            {
                var run = world.Run("a", World.Login("alice1")).After("tap Login");

                Assert.Contains("toast: Server error", run);
                Assert.Contains("label lblError: Server error", run);
            }
        }

        [Fact]
        public void APasswordKeptInPlainPreferencesMovesToSecureStorage()
        {
            using (var world = new World())
            {
                world.AddUser("alice1", "Alice A");
                Directory.CreateDirectory(world.Folder("a"));
                var preferences = Path.Combine(world.Folder("a"), "preferences.json");
                // Seeds the phone's preferences before its first run with a saved user name, a
                // plain password and the remember flag set.
                File.WriteAllText(preferences, "{\"UserName\":\"alice1\",\"Password\":\"Secret1\",\"RemeberMe\":\"True\"}");

                // Empty script: Run closes input at once, so only what the app does on start with
                // the stored login is printed.
                var run = world.Run("a", "");

                // Reaching ConnectPage on start shows the stored credentials logged in without any
                // typing.
                Assert.Contains("== MainPage > ConnectPage ==", run.Start);
                // The password is removed from preferences and appears in securestorage.json in
                // the same phone folder.
                Assert.DoesNotContain("Password", File.ReadAllText(preferences));
                Assert.Contains("\"Password\":\"Secret1\"", File.ReadAllText(Path.Combine(world.Folder("a"), "securestorage.json")));
            }
        }

        [Fact]
        public void TagPopupRemovesOwnTagsPairsUnknownOnesAndKeepsTheLimit()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                foreach (var serial in new[] { "04:A2:1B:3C", "01", "02" })
                {
                    // Alice owns three tags, and the first of them is the one scanned next; 01 is
                    // named Card and the other two Keys.
                    world.Backend.Tags.Add(new SparkServer.Tag { Serial = serial, OwnerGuid = alice.Guid, Name = serial == "01" ? "Card" : "Keys" });
                }

                var run = world.Run("a", World.Login("alice1") + "nfc 04:A2:1B:3C\ntap Remove tag\nnfc 05\ntap Pair Tag\nnfc 06\ntype entryTagName Bike\ntap Pair Tag\nnfc 07\ntap Pair Tag\n");

                // Scanning an owned tag offers removal and names it by its stored name.
                Assert.Contains("label lblSubTitle: Tag: Keys is registerd to you, do you want to remove it?", run.After("nfc 04:A2:1B:3C"));
                Assert.Contains("toast: Tag successfully removed", run.After("tap Remove tag"));
                // An unknown tag opens pairing with an empty name entry.
                Assert.Contains("entry entryTagName: \"\" (e.g.: MyStudentCard)", run.After("nfc 05"));
                // Count traced: three tags, minus the removed one, plus 05 and 06 makes four, so
                // the third pairing, of 07, is refused at the limit of 4.
                Assert.Contains("toast: You have exceded the max Tag limit on your account (4)", run.After("tap Pair Tag", 3));
                // 05 was paired with the name left empty and is stored under its serial as its
                // name.
                Assert.Equal(new[] { "01 Card", "02 Keys", "05 05", "06 Bike" }, world.Backend.Tags.Select(t => t.Serial + " " + t.Name));
            }
        }

        [Fact]
        public void OwnAndUnknownCodesOnlySaySo()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                var code = Path.Combine(world.Folder("a"), "image-1.png");
                // The same file is photographed twice: first while it is alice's current code,
                // then after Generate new QR and replace, when it matches no code.
                var run = world.Run("a", World.Login("alice1") + $"tap QRlogo.png\nback\ntap ConnectIcon\nphoto {code}\ntap Close popup\n"
                    + "tap SettingsIcon.svg\ntap Generate new QR and replace\nyes\ntap gobackicon.svg\ntap ConnectIcon\nphoto " + code + "\ntap Close popup\n"
                    + $"beam {alice.Guid}\ntap Cancel 2\nbeam nobody\n");

                Assert.Contains("label lblSubTitle: This is your own QR code how did you do this?", run.After("photo " + code));
                Assert.Contains("label lblSubTitle: This QR code is not in our database, please stop doing this", run.After("photo " + code, 2));
                // Beaming one's own GUID is reported as two phones, and an unknown GUID as a
                // missing user.
                Assert.Contains("label lblSubTitle: Sneaky bastard beaming with 2 phones", run.After("beam " + alice.Guid));
                Assert.Contains("label lblSubTitle: The sparked user doesnt exist", run.After("beam nobody"));
                // None of these own or unknown codes creates a spark.
                Assert.Empty(world.Backend.Sparks);
            }
        }

        [Fact]
        public void SparkingTheSameUserAgainSaysDuplicate()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                world.AddUser("bobby1", "Bob B");

                // The second beam of the same GUID shows the duplicate toast, and the back end
                // keeps one spark.
                var run = world.Run("b", World.Login("bobby1") + $"beam {alice.Guid}\nbeam {alice.Guid}\n");

                Assert.Contains("toast: You have already sparked with this user", run.After("beam " + alice.Guid, 2));
                Assert.Single(world.Backend.Sparks);
            }
        }

        [Fact]
        public void ConnectPageFetchesTheFriendListsAgainOnlyAfterAServerError()
        {
            var replies = new Dictionary<string, Func<int, string>>
            {
                ["Account/ValidateCredentials"] = n => Account,
                ["Account/GetFriends"] = n => n == 1 ? "{\"Response\":\"Error\"}" : EmptyList,
                ["Account/GetFriendsConfirmed"] = n => EmptyList
            };
            using (var world = new World(replies))
            {
                // The yes closes the error alert; the two trips between the friends and spark
                // pages give ConnectPage two chances to fetch again.
                var run = world.Run("a", World.Login("alice1") + "yes\ntap friendsicon.png\ntap sparkpageicon.svg\ntap friendsicon.png\ntap sparkpageicon.svg\n");

                Assert.Contains("alert: Spark: Server error, please try again later", run.After("tap Login"));
                // One failed GetFriends call plus one retry; the list that succeeded first time is
                // not fetched again, nor is GetFriends after its retry.
                Assert.Equal(2, world.Calls["Account/GetFriends"]);
                Assert.Equal(1, world.Calls["Account/GetFriendsConfirmed"]);
            }
        }

        [Fact]
        public void FailedRepliesAreShownInsteadOfLostOrCrashingTheApp()
        {
            // A friend entry returned by GetFriends, so the accept and decline icons have someone
            // to act on.
            var bob = "{\"FullName\":\"Bob B\",\"UserGuid\":\"g2\",\"ProfilePicUrl\":\"http://127.0.0.1/bob.png\",\"Socials\":{}}";
            var replies = new Dictionary<string, Func<int, string>>
            {
                ["Account/CreateUser"] = n => n == 1 ? "" : "{\"Response\":\"Success\",\"Object\":\"g1\"}",
                ["Account/ValidateCredentials"] = n => Account,
                ["Account/GetFriends"] = n => "{\"Response\":\"Success\",\"ObjectList\":[" + bob + "]}",
                ["Account/GetFriendsConfirmed"] = n => EmptyList
            };
            foreach (var call in new[] { "Account/UpdateSocialMedia", "Spark/ConfirmSpark", "Spark/RemoveSpark", "Spark/CheckTag", "Account/UploadProfilePicture" })
            {
                // These calls get an empty body every time, so each step that uses one takes its
                // failure path.
                replies[call] = n => "";
            }
            using (var world = new World(replies))
            {
                var picture = world.Picture("me.png", 30, 40);
                // Occurrences used below: yes 1 closes the failed sign-up alert, yes 2 and 3
                // follow accept, yes 4 and 5 follow decline, and yes 6 confirms the new picture.
                var run = world.Run("a", "tap Or sign up\ntype tbFullName Carol C\ntype tbEmail carol@example.org\ntype tbUsername carol1\ntype tbPassword Secret1\ntap Sign Up\nyes\n"
                    + "tap Sign Up\ntap Sign Up\ntap addfriendicon.png\ntap acceptusericon.png\nyes\nyes\ntap declineusericon.png\nyes\nyes\nnfc 04:01\ntap Cancel\nback\n"
                    + $"tap SettingsIcon.svg\ntap testImage\nphoto {picture}\nyes\n");

                Assert.Contains("alert: Spark: Creating account failed, please try again later.", run.After("tap Sign Up"));
                Assert.Contains("toast: Error saving social media", run.After("tap Sign Up", 3));
                Assert.Contains("alert: Spark: Could not confirm friend, try again later.", run.After("yes", 2));
                Assert.Contains("alert: Spark: Could not remove friend, try again later.", run.After("yes", 4));
                Assert.Contains("toast: Server error", run.After("nfc 04:01"));
                Assert.Contains("toast: Error saving", run.After("yes", 6));
                // Exit code 0 shows the app ran through every failure to the end of its script.
                Assert.Equal(0, run.ExitCode);
            }
        }

        [Fact]
        public void TheSparkListIsRedrawnWhenItsSparksChangeButNotTheirCount()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                var bob = world.AddUser("bobby1", "Bob B");
                var carol = world.AddUser("carol1", "Carol C");
                var dave = world.AddUser("daveee", "Dave D");
                world.Backend.Sparks.Add(new SparkServer.Spark { From = bob.Guid, To = alice.Guid, Location = "here" });
                // Alice has two incoming sparks; swapping the second for one from dave later keeps
                // the count at two.
                world.Backend.Sparks.Add(new SparkServer.Spark { From = carol.Guid, To = alice.Guid, Location = "there" });

                // Run pauses until Carol is shown, replaces the spark under the back end's lock,
                // the same lock AddUser takes, and then types pull.
                var run = world.Run("a", World.Login("alice1") + "tap addfriendicon.png\n", until: "label: Carol C", then: () =>
                {
                    lock (world.Backend)
                    {
                        world.Backend.Sparks[1] = new SparkServer.Spark { From = dave.Guid, To = alice.Guid, Location = "there" };
                    }
                }, more: "pull\n");

                // Dave appearing and Carol disappearing after pull show the list is redrawn even
                // though its count did not change.
                Assert.Contains("label: Dave D", run.After("pull"));
                Assert.DoesNotContain("Carol C", run.After("pull"));
            }
        }

        [Fact]
        public void RefreshQrKeepsTheOldCodeWhenTheReplyIsNoGuid()
        {
            var replies = new Dictionary<string, Func<int, string>>
            {
                ["Account/ValidateCredentials"] = n => Account,
                ["Spark/RefreshQR"] = n => "{\"Response\":\"Success\",\"Object\":\"not a guid\"}"
            };
            using (var world = new World(replies))
            {
                var run = world.Run("a", World.Login("alice1") + "tap SettingsIcon.svg\ntap Generate new QR and replace\nyes\n");

                Assert.Contains("label lblQrCode: q1", run.After("yes"));
            }
        }

        [Fact]
        public void SettingChangePageSavesACustomPlatformsNameAndHandle()
        {
            using (var world = new World())
            {
                var alice = world.AddUser("alice1", "Alice A");
                // Custom Platform #2 takes a platform name and a handle, which are saved to the
                // Custom2 fields.
                var run = world.Run("a", World.Login("alice1") + "tap SettingsIcon.svg\ntap Custom Platform #2\ntype CustomMediaEntry Mastodon\ntype UserNameEntry alicem\ntap Done\n");

                Assert.Contains("label: Mastodon Username: alicem", run.After("tap Done"));
                Assert.Equal(("Mastodon", "alicem"), (alice.Socials.Custom2, alice.Socials.Custom2User));
            }
        }

        [Fact]
        public void DeleteProfileDeletesOnlyWhenConfirmed()
        {
            using (var world = new World())
            {
                world.AddUser("alice1", "Alice A");
                // Delete Profile is first refused with no, then confirmed with yes, and the same
                // login is tried again afterwards.
                var run = world.Run("a", World.Login("alice1") + "tap SettingsIcon.svg\ntap Delete Profile\nno\ntap Delete Profile\nyes\n" + World.Login("alice1"));

                Assert.Contains("== Settings ==", run.After("no"));
                Assert.Contains("== LoginPage ==", run.After("yes"));
                // The repeated login gets the wrong-credentials message because the user no longer
                // exists.
                Assert.Contains("label lblError: Password or username incorrect", run.After("tap Login", 2));
                Assert.Empty(world.Backend.Users);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SkiaSharp;
using SparkServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SparkApp.Tests
{
    /// <summary>
    /// One test's world: a back end on a free local port and phones, each with its own data folder,
    /// running the app as a person starts it and fed a script of text phone commands.
    /// </summary>
    public sealed class World : IDisposable
    {
        public const string Password = "Secret1";

        private static readonly DirectoryInfo Bin = new DirectoryInfo(AppContext.BaseDirectory);
        private static readonly string AppDll = Path.Combine(Bin.Parent.Parent.Parent.Parent.Parent.FullName, "src", "bin", Bin.Parent.Name, Bin.Name, "SparkApp.dll");

        private readonly WebApplication _server;
        private readonly string _root = Directory.CreateTempSubdirectory("sparkapp-test-").FullName;

        public Backend Backend { get; } = new Backend();

        public string Url { get; }

        /// <summary>
        /// The real back end stand-in, or, with replies, a server answering each call path with
        /// the reply for that call's number (1 for the first).
        /// </summary>
        public World(Dictionary<string, Func<int, string>> replies = null)
        {
            _server = replies == null ? Backend.Build(new[] { "--urls", "http://127.0.0.1:0" }, Backend) : Scripted(replies);
            _server.StartAsync().GetAwaiter().GetResult();
            Url = _server.Urls.First();
        }

        public Dictionary<string, int> Calls { get; } = new Dictionary<string, int>();

        private WebApplication Scripted(Dictionary<string, Func<int, string>> replies)
        {
            var server = WebApplication.CreateBuilder(new[] { "--urls", "http://127.0.0.1:0" }).Build();
            server.MapPost("/{**path}", (string path) =>
            {
                lock (Calls)
                {
                    Calls[path] = Calls.GetValueOrDefault(path) + 1;
                    return Results.Content(replies.TryGetValue(path, out var reply) ? reply(Calls[path]) : "{\"Response\":\"Success\",\"Object\":true,\"ObjectList\":[]}", "application/json");
                }
            });
            return server;
        }

        public User AddUser(string userName, string fullName)
        {
            var user = new User { Guid = Guid.NewGuid().ToString(), QrGuid = Guid.NewGuid().ToString(), UserName = userName, Password = Password, FullName = fullName, Email = userName + "@example.org" };
            lock (Backend)
            {
                Backend.Users.Add(user);
            }
            return user;
        }

        /// <summary>
        /// A spark both have accepted.
        /// </summary>
        public void Befriend(User one, User other)
        {
            var spark = new Spark { From = one.Guid, To = other.Guid, Location = "Utrecht" };
            spark.AcceptedBy.Add(one.Guid);
            spark.AcceptedBy.Add(other.Guid);
            Backend.Sparks.Add(spark);
        }

        public static string Login(string userName)
        {
            return $"type tbUsername {userName}\ntype tbPassword {Password}\ntap Login\n";
        }

        public string Folder(string phone)
        {
            return Path.Combine(_root, phone);
        }

        public string Picture(string name, int width, int height)
        {
            var path = Path.Combine(_root, name);
            using (var bitmap = new SKBitmap(width, height))
            using (var file = File.Create(path))
            {
                bitmap.Erase(SKColors.OrangeRed);
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }
            return path;
        }

        /// <summary>
        /// Starts the app on phone `phone` (`dotnet SparkApp.dll --server ... --data ...`), types the
        /// script and reads everything the phone prints until the app ends. With `until`, the
        /// script stops there until the phone has printed that, `then` runs, and `more` is typed.
        /// </summary>
        public Transcript Run(string phone, string script, string nfc = "on", string server = null, string until = null, Action then = null, string more = "")
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { AppDll, "--server", server ?? Url, "--data", Folder(phone), "--nfc", nfc })
            {
                start.ArgumentList.Add(arg);
            }
            var output = new StringBuilder();
            using (var seen = new ManualResetEventSlim(until == null))
            using (var process = new Process { StartInfo = start })
            {
                DataReceivedEventHandler read = (sender, e) =>
                {
                    lock (output)
                    {
                        output.Append(e.Data == null ? "" : e.Data + "\n");
                        if (until != null && output.ToString().Contains(until))
                        {
                            seen.Set();
                        }
                    }
                };
                process.OutputDataReceived += read;
                process.ErrorDataReceived += read;
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.StandardInput.Write(script);
                process.StandardInput.Flush();
                Assert.True(seen.Wait(60000), "the phone never showed '" + until + "':\n" + output);
                then?.Invoke();
                process.StandardInput.Write(more);
                process.StandardInput.Close();
                if (!process.WaitForExit(120000))
                {
                    process.Kill(true);
                    throw new TimeoutException("the app did not end:\n" + output);
                }
                process.WaitForExit();
                return new Transcript(output.ToString(), process.ExitCode);
            }
        }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(_root, true);
        }
    }

    public sealed class Transcript
    {
        public Transcript(string text, int exitCode)
        {
            Text = text;
            ExitCode = exitCode;
        }

        public string Text { get; }

        public int ExitCode { get; }

        /// <summary>
        /// What the phone printed for the Nth time that command was typed, up to the next command.
        /// </summary>
        public string After(string command, int occurrence = 1)
        {
            var parts = Regex.Split(Text, "^> ", RegexOptions.Multiline).Where(p => p.StartsWith(command + "\n")).ToList();
            Assert.True(parts.Count >= occurrence, "no '" + command + "' in:\n" + Text);
            return parts[occurrence - 1].Substring(command.Length + 1);
        }

        /// <summary>
        /// What the phone showed when the app had started.
        /// </summary>
        public string Start
        {
            get { return Text.Split("\n> ")[0]; }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}

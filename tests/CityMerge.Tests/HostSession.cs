using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CityMerge.Tests {
    /// <summary>
    /// One start of the game through the host (host/Commands.cs GameHost: Boot, Run, Quit), in-process. Each session loads
    /// the host, the game and the engine stand-in in a load context of its own, so every static (engine loop, services,
    /// contexts) starts fresh as in a new process; the save folder is a fresh temp folder, or the one of an earlier session
    /// to play a second start on the same save.
    /// </summary>
    public sealed class HostSession : IDisposable {
        readonly SessionContext context;
        readonly object host;
        readonly Type hostType;
        readonly bool ownsFolder;

        public string SaveFolder { get; private set; }

        /// <summary>The screen after the last command (after the boot: the first screen).</summary>
        public string Screen { get; private set; }

        HostSession(string saveFolder, bool ownsFolder) {
            SaveFolder = saveFolder;
            this.ownsFolder = ownsFolder;
            // Each session gets its own collectible load context over the test folder, so the
            // game's statics start fresh and can be dropped again in Dispose.
            context = new SessionContext(AppContext.BaseDirectory);
            // GetType with throwOnError true makes a missing or renamed host type fail here at
            // construction instead of as a null later.
            hostType = context.LoadFromAssemblyName(new AssemblyName("Host")).GetType("CityMerge.Host.GameHost", true);
            host = Activator.CreateInstance(hostType);
            // Boot must come before the first read of Screen: the first screen exists only once
            // the game has booted on the save folder.
            Call("Boot", saveFolder);
            Screen = (string)Call("Screen");
        }

        /// <summary>Boots the game on a fresh, empty save folder.</summary>
        public static HostSession Start() {
            string folder = Path.Combine(Path.GetTempPath(), "citymerge-test-" + Guid.NewGuid().ToString("N"));
            return new HostSession(folder, true);
        }

        /// <summary>Boots the game again on the save folder of an earlier session (a second start).</summary>
        public static HostSession Start(string saveFolder) {
            return new HostSession(saveFolder, false);
        }

        /// <summary>Plays one command (show, click, toggle, tap, drag, hold, release, wait, key, type, pause, resume, offline, online, servers, quit) and returns the screen (for servers: the servers' read-out).</summary>
        public string Run(string command) {
            Screen = (string)Call("Run", command);
            return Screen;
        }

        /// <summary>Plays the commands in turn and returns the last screen.</summary>
        public string Play(params string[] commands) {
            foreach (string command in commands) Run(command);
            return Screen;
        }

        /// <summary>
        /// Read through reflection on each access, because the host type lives in the session's
        /// context and is not known to the tests at compile time.
        /// </summary>
        public bool Stopped { get { return (bool)hostType.GetProperty("Stopped").GetValue(host); } }

        /// <summary>The billing stand-in of this session answers paid (true) or unpaid (false): AndroidStoreAdapter.AnswerPaidForTests in the session's own game code.</summary>
        public void AnswerPaidForTests(bool paid) {
            // The type is looked up in this session's context, so the answer only sets the static
            // of this session's game code, not that of any other session.
            Type billing = context.LoadFromAssemblyName(new AssemblyName("CityMerge")).GetType("BrataRen.Framework.Services.Store.AndroidStoreAdapter", true);
            billing.GetMethod("AnswerPaidForTests").Invoke(null, new object[] { paid });
        }

        /// <summary>Seeds the engine's random generator of this session (UnityEngine.Random.InitState), so that a roll of chance comes out the same each run.</summary>
        public void Seed(int seed) {
            Type random = context.LoadFromAssemblyName(new AssemblyName("UnityEngine")).GetType("UnityEngine.Random", true);
            random.GetMethod("InitState").Invoke(null, new object[] { seed });
        }

        object Call(string method, params object[] args) {
            try {
                // The host exposes its commands by name only; a misspelt name gives a null method
                // and a NullReferenceException here.
                return hostType.GetMethod(method).Invoke(host, args);
            } catch (TargetInvocationException e) {
                // Rethrows the game's own exception with its original stack, so a failing test
                // shows the game error instead of a TargetInvocationException.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // Never reached after Throw; the compiler still needs a throw or return on this
                // path.
                throw;
            }
        }

        /// <summary>Stops the run without saving (as when the process is killed), then drops the session's code.</summary>
        public void Dispose() {
            // Stop has to run before Unload while the session's code is still loaded; it writes no
            // save, so only a "quit" command leaves a save behind.
            Call("Stop");
            context.Unload();
            if (ownsFolder) {
                // Only a folder this session made is deleted; a folder handed in by
                // Start(saveFolder) belongs to the caller. Delete errors are swallowed so Dispose
                // never fails a test over a locked file.
                try { Directory.Delete(SaveFolder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>Loads the assemblies found beside the tests (host, game, stand-ins, packages) afresh; the framework is shared.</summary>
        sealed class SessionContext : AssemblyLoadContext {
            readonly string folder;

            /// <summary>
            /// isCollectible true is what lets Unload drop the assemblies.
            /// </summary>
            public SessionContext(string folder) : base("host-session", true) {
                this.folder = folder;
            }

            protected override Assembly Load(AssemblyName name) {
                string path = Path.Combine(folder, name.Name + ".dll");
                // Returning null leaves the assembly to the default context: xunit must stay
                // shared so its types are the same ones the tests use, and framework assemblies
                // not found beside the tests come from the runtime.
                if (name.Name.StartsWith("xunit", StringComparison.Ordinal) || !File.Exists(path)) return null;
                return LoadFromAssemblyPath(path);
            }
        }
    }
}

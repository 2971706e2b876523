/*
 * Drives the game's service start-up against local game servers and checks A/B test registration,
 * the handling of a non-JSON answer, and the GDPR notice and consent flow. One GameServers
 * instance is shared by the whole class through the fixture. Each test instance maps every server
 * host name to that port and gets its own temporary save folder. StartGame clears the engine loop
 * and the per-process static flags so that CityMergeServices.Initialize runs as on a new process.
 * Until and Frames step frames so that web requests and dialogs can move on. Dispose puts back the
 * culture and restarts the servers if a test left them stopped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrataRen.CityMerge;
using BrataRen.Framework.BriraRio.SDK;
using BrataRen.Framework.Context;
using BrataRen.Framework.Core.App;
using BrataRen.Framework.Core.EventSystem;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.DataPolicy;
using BrataRen.Framework.Services.DataPolicy.UI;
using BrataRen.Framework.Services.User;
using CityMerge.Servers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace CityMerge.Tests.Services
{
    /// The server stand-in on a free port for the test class.
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Built once for the test class and started in the fixture constructor on a port
        /// GameServers.FreePort returns; Dispose stops it after the last test of the class.
        /// </summary>
        public readonly GameServers Servers = new GameServers();

        public ServerFixture() { Servers.Start(GameServers.FreePort()); }

        public void Dispose() { Servers.Stop(); }
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose run around every
    /// test while the fixture lives for the whole class.
    /// </summary>
    public class ServicesTests : IClassFixture<ServerFixture>, IDisposable
    {
        readonly GameServers servers;
        readonly string folder;
        /// <summary>
        /// Captured at construction so Dispose can restore the culture that a test changes, as the
        /// GDPR test does with de-DE.
        /// </summary>
        readonly CultureInfo culture = CultureInfo.CurrentCulture;

        public ServicesTests(ServerFixture fixture)
        {
            servers = fixture.Servers;
            // Points each host name the game uses at the local servers; the non-JSON test remaps
            // one host and sets it back in its finally block.
            foreach (string host in GameServers.HostNames()) HostMap.Set(host, "127.0.0.1:" + servers.Port);
            // A new temp directory for each test instance, so prefs saved by one test are not read
            // by another; StartGame sets it as persistentDataPath.
            folder = Directory.CreateTempSubdirectory("citymerge-services-").FullName;
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = culture;
            // Restarts on the same port, so the host map set in the constructor still points at a
            // running server.
            if (!servers.IsRunning) servers.Start(servers.Port);
        }

        /// A process start on the save folder: the game's own service start (CityMergeServices.Initialize). GGApp,
        /// CityMergeServices and the BriraRio SDK (GA) keep one instance per process, so a new start clears them.
        void StartGame()
        {
            // The engine loop and the static flags are cleared before Initialize, so each call
            // starts over on the save folder instead of reusing the earlier start.
            EngineLoop.Reset();
            Application.persistentDataPath = folder;
            SetStatic(typeof(GGApp), "initialized", false);
            SetStatic(typeof(CityMergeServices), "isInitialized", false);
            SetStatic(typeof(GA), "_analytics", null);
            bool done = false;
            // Asserting right after the call requires the completion callback to run within
            // Initialize, not on a later frame.
            CityMergeServices.Initialize(() => done = true);
            Assert.True(done);
        }

        static void SetStatic(Type type, string field, object value)
        {
            // GetField returns null for a field name that does not exist, and SetValue on that
            // null then throws NullReferenceException.
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// Steps frames (web requests complete on later frames) until the condition holds; false after about 8 s.
        static bool Until(Func<bool> condition)
        {
            // Up to 800 rounds of a 0.02 s engine step plus a 10 ms sleep, about 8 s of wall time;
            // the sleep gives the servers' threads time to answer.
            for (int i = 0; i < 800; i++) {
                if (condition()) return true;
                EngineLoop.Step(0.02f);
                Thread.Sleep(10);
            }
            // A last check after the loop, so a condition met on the final step still counts.
            return condition();
        }

        /// <summary>
        /// A fixed number of frames with no condition, for dialogs that change a frame or two after
        /// a click.
        /// </summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++) {
                EngineLoop.Step(0.02f);
                Thread.Sleep(10);
            }
        }

        static T Service<T>() { return ServiceLocator.Instance.GetService<T>(); }

        static string UserId() { return Service<IUserService>().GetUserID(); }

        /// <summary>
        /// Looked up in the scene on each call, so it finds the controller of the current start
        /// after StartGame.
        /// </summary>
        static GDPRDialogController Dialogs() { return UnityEngine.Object.FindObjectOfType<GDPRDialogController>(); }

        /// A left click on the named button of the dialog on screen.
        static void Click(string button)
        {
            GDPRDialogView view = Dialogs().CurrentView;
            Assert.NotNull(view);
            Transform t = view.transform.Find(button);
            Assert.True(t != null, "no button " + button + " on " + Dialogs().CurrentDialogType);
            // Unity's Button handles a pointer click only for the left button, so the event sets
            // it; the click runs synchronously inside this call.
            t.GetComponent<Button>().OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
        }

        /// The game's side of an A/B test: the implementation the service runs for the test's slug.
        sealed class CrateTimerTest : AbstractTestImpl
        {
            /// <summary>
            /// Handler calls in order, so tests compare the exact sequence across starts.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public CrateTimerTest() : base("crate_timer") { }

            public override void RegisterSuccessHandler(ABTestInstanceData i_data) { Calls.Add("register " + i_data.VariantKey); }

            public override void ExitTestHandler(string i_testKey) { Calls.Add("exit " + i_testKey); }
        }

        static void SetTestImplementations(List<ITestImpl> implementations)
        {
            // Puts the list into the A/B service context; the test calls it before StartGame and
            // resets it to an empty list in finally.
            ContextBuilder.Create().BeginContext(ABTestServiceConsts.Context.NAME)
                .PutData(ABTestServiceConsts.Context.KEY__TEST_IMPLEMENTATIONS, implementations, true).EndContext();
        }

        [Fact]
        public void ABServiceRegistersGetsATestAndVariantAndAReleasedTestMovesToTheHistoryAtTheNextStart()
        {
            CrateTimerTest impl = new CrateTimerTest();
            SetTestImplementations(new List<ITestImpl> { impl });
            try {
                StartGame();
                IABTestService ab = Service<IABTestService>();
                Assert.True(Until(() => ab.IsABTestLoaded()));
                ABTestInstanceData test = ab.GetRegisteredTest();
                Assert.True(ab.IsInABTest());
                Assert.Equal("cm_crate_timer", test.TestKey);
                Assert.Contains(test.VariantKey, new[] { "control", "fast_crates" });
                Assert.Equal("ACCEPTED", test.TestInstanceStatus);
                Assert.Equal(new[] { "register " + test.VariantKey }, impl.Calls);
                // The server holds exactly one instance for this user, with the same variant the
                // client got.
                ABTestServer.Instance onServer = Assert.Single(servers.ABTest.InstancesOf(UserId()));
                Assert.Equal(test.VariantKey, onServer.VariantKey);
                Assert.Equal("ACCEPTED", onServer.Status);

                // a start that lost its local A/B data gets its accepted test back at register: the game's side runs it again
                IPersistencyService prefs = Service<IPersistencyService>();
                // Both A/B keys are removed and persisted, so the next start has no local A/B
                // data; the server still returns the accepted test, and the implementation sees a
                // second register with the same variant.
                prefs.Remove("sttg/abservice/abconfig");
                prefs.Remove("sttg/abservice/config");
                prefs.PersistData();
                StartGame();
                ab = Service<IABTestService>();
                Assert.True(Until(() => ab.IsABTestLoaded()));
                Assert.Equal(new[] { "register " + test.VariantKey, "register " + test.VariantKey }, impl.Calls);

                // the service reads the test status at its next start
                Assert.True(servers.ABTest.ReleaseTest("cm_crate_timer"));
                StartGame();
                ab = Service<IABTestService>();
                Assert.True(Until(() => ab.IsABTestLoaded()));
                Assert.False(ab.IsInABTest());
                Assert.Equal("exit cm_crate_timer", impl.Calls.Last());
                JObject left = (JObject)Assert.Single(JArray.Parse(Service<IPersistencyService>().GetString("sttg/abservice/abtest_history")));
                Assert.Equal("cm_crate_timer", (string)left["TestKey"]);
                Assert.Equal(test.VariantKey, (string)left["VariantKey"]);
                Assert.False(string.IsNullOrEmpty((string)left["LeaveTimestamp"]));
            } finally {
                // Runs even when an assertion fails, so later tests start with no implementations.
                SetTestImplementations(new List<ITestImpl>());
            }
        }

        [Fact]
        public void ABServiceEndsWithAnErrorWhenTheServerAnswersAPageThatIsNotJson()
        {
            // a captive portal: every request gets a sign-in page with 200 OK
            int port = GameServers.FreePort();
            HttpListener portal = new HttpListener();
            portal.Prefixes.Add("http://127.0.0.1:" + port + "/");
            portal.Start();
            Task.Run(() => {
                byte[] page = Encoding.UTF8.GetBytes("<html><body>Sign in to the network</body></html>");
                try {
                    while (true) {
                        HttpListenerContext context = portal.GetContext();
                        context.Response.OutputStream.Write(page, 0, page.Length);
                        context.Response.Close();
                    }
                } catch (HttpListenerException) { } catch (ObjectDisposedException) { }
            });
            HostMap.Set("ab.abtest-service.example", "127.0.0.1:" + port);
            List<object> errors = new List<object>();
            // Keeps each error payload's errorMessage; exactly one INVALID_JSON is expected.
            EventDispatcher.Handler onError = (type, payload) => errors.Add(payload["errorMessage"]);
            EventDispatcher.AddEventListener("ab-register-test-error", onError, false);
            try {
                StartGame();
                IABTestService ab = Service<IABTestService>();
                Assert.True(Until(() => ab.IsABTestLoaded()));
                Assert.False(ab.IsInABTest());
                Assert.Equal("INVALID_JSON", Assert.Single(errors));
            } finally {
                EventDispatcher.RemoveEventListener("ab-register-test-error", onError);
                // Restores the mapping from the constructor, so later tests reach the local
                // servers again.
                HostMap.Set("ab.abtest-service.example", "127.0.0.1:" + servers.Port);
                portal.Close();
            }
        }

        [Fact]
        public void FirstStartInAnEEALocaleQueuesNoticeAndConsentAndAcceptingRecordsConsentBeforeBootCompletes()
        {
            // The test expects this culture to bring up the notice first, and later expects it as
            // the consent locale stored on the server.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            List<Dictionary<string, object>> completes = new List<Dictionary<string, object>>();
            EventDispatcher.Handler onComplete = (type, payload) => completes.Add(payload);
            EventDispatcher.AddEventListener("gdpr-boot-complete", onComplete, false);
            try {
                StartGame();
                Frames(5);
                Assert.Equal(GDPRDialogController.DialogType.Notice, Dialogs().CurrentDialogType);
                // No boot-complete event while a dialog is still open.
                Assert.Empty(completes);

                Click("Accept");
                Frames(2);
                Assert.Equal(GDPRDialogController.DialogType.Consent, Dialogs().CurrentDialogType);
                Assert.Empty(completes);

                Click("Allow");
                // Waits until both the event and the server's ACCEPT record are present.
                Assert.True(Until(() => completes.Count > 0 && servers.Gdpr.GetUser(UserId())?.Consent == "ACCEPT"));
            } finally {
                EventDispatcher.RemoveEventListener("gdpr-boot-complete", onComplete);
            }
            Assert.Null(Dialogs().CurrentView);
            // The payload carries the status as an int, so the enum is cast for the comparison.
            Assert.Equal((int)ConsentStatus.ACCEPT, Assert.Single(completes)["gdpr-boot-complete-payload-concent-status"]);
            GdprServer.User user = servers.Gdpr.GetUser(UserId());
            Assert.True(user.TosAccepted);
            Assert.Equal("de-DE", user.ConsentLocale);
            Assert.Equal(ConsentStatus.ACCEPT, Service<IGDPRClientService>().GetConsentStatus());
        }
    }
}

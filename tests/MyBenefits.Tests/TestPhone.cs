using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyBenefits.Tests
{
    /// <summary>
    /// The app installed on a phone of its own: its assemblies load afresh, as in a new process, in
    /// a data folder of its own; the test types the phone's commands and reads its screen.
    /// </summary>
    sealed class TestPhone : IDisposable
    {
        readonly object phone;
        readonly MethodInfo doCommand, look, quit, invoke;
        readonly Assembly app;
        readonly StringBuilder output = new StringBuilder();
        public readonly string DataFolder;

        class AppLoadContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) && !name.Name.StartsWith("xunit") ? LoadFromAssemblyPath(path) : null;
            }
        }

        TestPhone(string environment, string dataFolder)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("phone").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            var context = new AppLoadContext();
            app = context.LoadFromAssemblyName(new AssemblyName("MyBenefits"));
            app.GetType("MyBenefits.Utilities.Constants").GetField("Environment").SetValue(null, environment);
            var phoneType = context.LoadFromAssemblyName(new AssemblyName("Android")).GetType("Android.Phone");
            var activity = context.LoadFromAssemblyName(new AssemblyName("MyBenefits.Droid")).GetType("MyBenefits.Droid.MainActivity");
            phone = phoneType.GetMethod("Start").Invoke(null, new object[] { activity, (Action<string>)(text => { lock (output) output.AppendLine(text); }) });
            doCommand = phoneType.GetMethod("Do");
            look = phoneType.GetMethod("Look");
            quit = phoneType.GetMethod("Quit");
            invoke = phoneType.GetMethod("Invoke");
        }

        /// <summary>
        /// Starts the app; on a fresh install, answers the camera and flashlight prompts it asks.
        /// </summary>
        public static TestPhone Launch(string environment = "Prod", string dataFolder = null, string waitFor = "=== GlobalLogin", string camera = "Allow")
        {
            var phone = new TestPhone(environment, dataFolder);
            if (dataFolder == null)
                phone.Wait("Allow the app to take pictures").Do("answer " + camera).Wait("Allow the app to use the flashlight").Do("answer Allow");
            phone.Wait(waitFor);
            return phone;
        }

        /// <summary>
        /// Restarts the app on the same install.
        /// </summary>
        public TestPhone Restart(string waitFor)
        {
            Dispose();
            return Launch(dataFolder: DataFolder, waitFor: waitFor);
        }

        /// <summary>
        /// Shows a page that nothing in the app opens, pushed on the app's navigation.
        /// </summary>
        public TestPhone Show(string page, params object[] arguments)
        {
            invoke.Invoke(phone, new object[] { (Action)(() =>
            {
                var application = app.GetType("MyBenefits.App").GetProperty("Current", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
                var mainPage = application.GetType().GetProperty("MainPage");
                var navigation = mainPage.PropertyType.GetProperty("Navigation").GetValue(mainPage.GetValue(application));
                navigation.GetType().GetMethod("PushAsync", new[] { mainPage.PropertyType }).Invoke(navigation, new[] { Activator.CreateInstance(app.GetType(page), arguments) });
            }) });
            return this;
        }

        public static TestPhone Start(string environment = "Prod", string dataFolder = null) => new TestPhone(environment, dataFolder);

        public string Screen => (string)look.Invoke(phone, null);

        public TestPhone Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                lock (output)
                    output.Clear();
                doCommand.Invoke(phone, new object[] { command });
                Thread.Sleep(100);
            }
            return this;
        }

        /// <summary>
        /// Waits until the screen shows the text; fails with the screen when it does not.
        /// </summary>
        public TestPhone Wait(string text, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            string screen;
            while (!(screen = Screen).Contains(text))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    Assert.Fail("The screen never showed \"" + text + "\":\n" + screen);
                Thread.Sleep(100);
            }
            return this;
        }

        /// <summary>
        /// Waits until the phone has said the text since the last command.
        /// </summary>
        public TestPhone Said(string text)
        {
            for (var i = 0; i < 50 && !Output.Contains(text); i++)
                Thread.Sleep(100);
            Assert.Contains(text, Output);
            return this;
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>
        /// Signs in with a member ID from GlobalLogin and waits for the portal's page.
        /// </summary>
        public TestPhone SignIn(string memberId) => Do("type memberId " + memberId, "tap login_icon").Wait("member portal");

        public void Dispose() => quit.Invoke(phone, null);
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZENLELIX.Tools.LoggerNet;
using ZENLELIX.Tools.LoggerNet.DeviceStructs;
using ZENLELIX.Tools.Messaging;

namespace ZENLELIX.Tests.InProcess
{
    /// <summary>
    /// The in-process server: CoraDirector and CoralibLoader over the coralib3 stand-in
    /// (stubs/coralib3), which hands the messages to the network-server stand-in at
    /// CORALIB3_SERVER. CoraDirector makes a WinForms Control, so these need an X display (.ci/run
    /// starts Xvfb on :99, which is taken when DISPLAY is unset).
    /// </summary>
    [Collection("StandIn")]
    public class InProcessServerTests
    {
        readonly StandInFixture standIn;

        public InProcessServerTests(StandInFixture standIn)
        {
            this.standIn = standIn;
            if (Environment.GetEnvironmentVariable("DISPLAY") == null)
            {
                Environment.SetEnvironmentVariable("DISPLAY", ":99");
            }
            Environment.SetEnvironmentVariable("CORALIB3_SERVER", "127.0.0.1:" + standIn.Port);
        }

        /// <summary>
        /// Runs this thread's window messages (the director's Control routes the server's messages
        /// on it) until the condition holds.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < StandInFixture.Timeout, "Timed out waiting for the server.");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Notes the text of each message box that shows (Mono's box keeps it in msgbox_text) and
        /// closes it.
        /// </summary>
        static void CloseMessageBoxes(List<string> texts)
        {
            foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
            {
                texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                form.Close();
            }
        }

        [Fact]
        public void CoraDirector_AfterAFailedStartShowsItsBox_StartsTheServerAndTheNetworkMapArrives()
        {
            var boxes = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) => CloseMessageBoxes(boxes);
            timer.Start();
            CoraDirector director = CoraDirector.Instance;
            try
            {
                Environment.SetEnvironmentVariable("CORALIB3_SERVER", null);
                director.StartServer();
                Assert.False(director.DllBinder.IsServerRunning);
                Assert.False(director.NetworkMap.IsConnected);
                Assert.Equal(new[] { "Could not start the server. Make sure all other Quatelor Scientific applications are closed." }, boxes);

                Environment.SetEnvironmentVariable("CORALIB3_SERVER", "127.0.0.1:" + standIn.Port);
                director.StartServer();
                // The director applies its log settings once its own session has logged on.
                WaitFor(() => director.NetworkMap.MyDeviceRelationMap != null
                    && director.ServerSettings.SettingsDictionary.TryGetValue(LoggerNetServerSettings.LowSettings, out object low)
                    && ((LogCtrlStruct)low).baleCnt == 10);

                Assert.True(director.DllBinder.IsServerRunning);
                Assert.Contains("Device Name: CR1000_1", director.NetworkMapDetails);
                Assert.Equal(SecurityIntAccessLevels.Administrator, director.NetworkMap.AccessLevel);
                var tranSettings = (LogCtrlStruct)director.ServerSettings.SettingsDictionary[LoggerNetServerSettings.TranSettings];
                Assert.True(tranSettings.toDisc);
                Assert.Equal(12000000u, tranSettings.baleSize);

                string working = Path.Combine(Application.StartupPath, "sys", "bin");
                Assert.Equal(working, director.DllBinder.WorkingDirectory);
                Assert.Contains("Application Folder : " + Application.StartupPath + "\r\nWorking Folder : " + working, director.ServerDetails);
                Assert.Contains("Version : " + director.DllBinder.Version + "\r\n", director.ServerDetails);
                Assert.NotEmpty(director.DllBinder.Version);
                Assert.Single(boxes);
            }
            finally
            {
                director.StopServer();
                timer.Dispose();
            }
            Assert.False(director.DllBinder.IsServerRunning);
        }
    }
}

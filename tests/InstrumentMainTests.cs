/*
 * Runs the program end to end through Start and checks what each start logged, showed and
 * returned: the order of the power-up steps, the guards that stop a start before power-up, the
 * SCPI ports chosen, the offer of a newer calibration backup, and hardware steps that follow
 * registry values and the noise-floor file. Several tests rewrite the configuration file, the
 * AlignData folders or an HKLM key and put them back in finally blocks, so each test depends on
 * the state the others leave behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

using Agilent.SA.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.SA.xSA.Tests
{
    public class InstrumentMainTests
    {
        /// <summary>
        /// The configuration file, AlignData and AlignDataBackups that the tests write are placed
        /// under this folder.
        /// </summary>
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void StartsToMainWindowAndExitsCleanly()
        {
            Start start = new Start("");

            Assert.Equal("N9020B MXA Signal Analyzer", start.Title);
            // at holds the position of the previous match, so each IndexOf searches only after it;
            // a step that is missing or logged before the step ahead of it gives -1 and fails with
            // that step's name.
            int at = 0;
            foreach (string step in ("RequiredServicesChecker|Create MessageService|Create PhysicsStatusService|Create MacStatusService|"
                + "Start/Stop SiclLanD|Create ApplicationContainer|Create DataService|Create PhysicsResourceLockProvider|"
                + "Create ApplicationPreloadConfig|Create ScpiServer|Create WebInstrument|Create FrontPanel|Create Bebop Server|"
                + "InitializeSpecialLicenses|Create MainForm|Ext. Reference Coupling|Create WBDIF FPGA Image Control|"
                + "Create Equalizer Reponse Container|Create DPD Reference Vector Container").Split('|'))
            {
                // The trailing colon keeps a step name from matching a longer name that starts
                // with it.
                at = start.Log.IndexOf("PowerUp: " + step + ":", at);
                Assert.True(at >= 0, step + " missing or out of order");
            }
            Assert.Contains("Loading front panel...", start.Log);
            Assert.Contains("socket port 5025, telnet port 5023", start.Log);
            Assert.Contains("exit announced", start.Log);
            Assert.Equal(0, start.ExitCode);
        }

        [Fact]
        public void GuardsEndTheStartBeforePowerUp()
        {
            // XYZ names a configuration that is not installed; the expected result is a single
            // Warning box and no power-up.
            Start notInstalled = new Start("/ProcessConfig:XYZ");
            Assert.Equal(new[] { "Warning" }, notInstalled.Captions);
            Assert.False(notInstalled.PoweredUp);

            // The switch is written in lower case here, and the expected result is still the
            // disabled-configuration message, so the switch name is matched without regard to
            // case.
            Start disabled = new Start("/processconfig:N90XA_2");
            Assert.Equal(new[] { "N9020B MXA Signal Analyzer (second)" }, disabled.Captions);
            Assert.Contains("process configuration 'N90XA_2' has been disabled." + Environment.NewLine + "The only enabled configuration is: N90XA", disabled.Log);
            Assert.False(disabled.PoweredUp);

            // With /PowerupConfig:Default added, the same disabled configuration starts without
            // any box and takes the second configuration's title.
            Start powerupConfig = new Start("/ProcessConfig:N90XA_2 /PowerupConfig:Default");
            Assert.Empty(powerupConfig.Captions);
            Assert.Equal("N9020B MXA Signal Analyzer (second)", powerupConfig.Title);

            // A copy of sleep named ConfigureApplications gives a process of that name for up to
            // 60 seconds, which is expected to stop the start with one "Signal Analyzer" box.
            string copy = Path.Combine(Path.GetTempPath(), "ConfigureApplications");
            File.Copy("/bin/sleep", copy, true);
            using (Process configureApplications = Process.Start(copy, "60"))
            {
                Start withConfigureApplications = new Start("");
                // The process is killed as soon as Start returns, so it does not outlive the
                // check.
                configureApplications.Kill();
                Assert.Equal(new[] { "Signal Analyzer" }, withConfigureApplications.Captions);
                Assert.False(withConfigureApplications.PoweredUp);
            }
        }

        [Fact]
        public void ScpiPortsAreTheConfigurationsOnlyWithMultiInstance()
        {
            string file = Path.Combine(Folder, "xSAConfiguration.xml");
            string shipped = File.ReadAllText(file);
            try
            {
                // The file is rewritten with a single configuration whose ports are 5125 and 5123;
                // only with AllowMultiInstance true are these reported, otherwise the log shows
                // 5025 and 5023.
                foreach (bool multiInstance in new[] { false, true })
                {
                    File.WriteAllText(file, "<xSAConfiguration AllowMultiInstance='" + multiInstance.ToString().ToLower() + "'><ProcessConfig Name='N90XA' Enabled='true' "
                        + "ProductFamily='PXA' PhysicsImplementation='XSeries' ModelDescription='PXA' SocketPort='5125' TelnetPort='5123' /></xSAConfiguration>");
                    Start start = new Start("");
                    Assert.Contains(multiInstance ? "socket port 5125, telnet port 5123" : "socket port 5025, telnet port 5023", start.Log);
                }
            }
            finally
            {
                // The shipped text is written back so later tests see the original configuration.
                File.WriteAllText(file, shipped);
            }
        }

        [Fact]
        public void NewerCalibrationBackupIsOfferedAndRestored()
        {
            string current = Path.Combine(Folder, "AlignData", "CalInfo.xml");
            string backups = Path.Combine(Folder, "AlignDataBackups");
            Directory.CreateDirectory(Path.GetDirectoryName(current));
            Directory.CreateDirectory(backups);
            try
            {
                // The current data is dated June 1 and the only backup May 1, so the older backup
                // is not offered and power-up goes ahead.
                WriteCalInfo(current, "2026-06-01T08:00:00");
                WriteCalInfo(Path.Combine(backups, "Older.xml"), "2026-05-01T08:00:00");
                Start onlyOlder = new Start("");
                Assert.Empty(onlyOlder.Captions);
                Assert.True(onlyOlder.PoweredUp);

                // A backup dated July 1 is newer; answering Yes to the offer ends the start before
                // power-up, and the wizard is expected to copy that backup over CalInfo.xml.
                WriteCalInfo(Path.Combine(backups, "Newer.xml"), "2026-07-01T08:00:00");
                Start newer = new Start("", DialogResult.Yes);
                Assert.Equal(new[] { "More recent calibration data available" }, newer.Captions);
                Assert.False(newer.PoweredUp);
                // SpinUntil polls for up to 20000 ms, so the restore may finish after EntryPoint
                // has returned.
                Assert.True(SpinWait.SpinUntil(() => File.ReadAllText(current).Contains("2026-07-01"), 20000), "the wizard did not restore Newer.xml");
            }
            finally
            {
                // Deleting the backups folder restores the state in which no backup is offered.
                File.Delete(current);
                Directory.Delete(backups, true);
            }
        }

        [Fact]
        public void HardwareStepsFollowTheRegistryAndTheNoiseFloorFile()
        {
            string noiseFloor = Path.Combine(Folder, "AlignData", "NoiseFloor.xml");
            try
            {
                // First run: a signal source is available and power-on alignments are held back;
                // with NoiseFloor.xml deleted, the start is expected to characterize the noise
                // floor and write that file.
                SetHwConfig(signalSourceAvailable: 1, holdPowerOnAlignments: 1);
                File.Delete(noiseFloor);
                Start held = new Start("");
                Assert.True(held.InternalSourceWhileShown);
                Assert.Contains("Internal Source Data Service Creation: ", held.Log);
                Assert.DoesNotContain("Power-on alignments run", held.Log);
                Assert.Contains("Characterizing noise floor...", held.Log);
                Assert.True(File.Exists(noiseFloor));

                // Second run: both values are 0 and the NoiseFloor.xml written by the first run is
                // still present, so alignments run and no noise-floor characterization is
                // expected.
                SetHwConfig(signalSourceAvailable: 0, holdPowerOnAlignments: 0);
                Start plain = new Start("");
                Assert.False(plain.InternalSourceWhileShown);
                Assert.Contains("Power-on alignments run", plain.Log);
                Assert.DoesNotContain("Characterizing noise floor...", plain.Log);
            }
            finally
            {
                // With false as the second argument, DeleteSubKeyTree does not throw when the key
                // is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(RegistryKeys.AgilentSaH90xaHwConfig, false);
            }
        }

        /// <summary>
        /// Writes a CalInfo root holding one CalTimeDate element; an ISO 8601 text such as
        /// 2026-06-01T08:00:00 converts directly to a DateTime.
        /// </summary>
        private static void WriteCalInfo(string file, string calTimeDate)
        {
            File.WriteAllText(file, "<CalInfo><CalTimeDate>" + calTimeDate + "</CalTimeDate></CalInfo>");
        }

        /// <summary>
        /// CreateSubKey opens the key when it already exists, and both values are stored as
        /// integers under HKLM.
        /// </summary>
        private static void SetHwConfig(int signalSourceAvailable, int holdPowerOnAlignments)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeys.AgilentSaH90xaHwConfig))
            {
                key.SetValue("SignalSourceAvailable", signalSourceAvailable);
                key.SetValue("HoldPowerOnAlignmentsForLater", holdPowerOnAlignments);
            }
        }
    }
}

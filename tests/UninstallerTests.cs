/*
 * These NUnit tests drive Form1 and IniFile against the real registry and file system, then check
 * what they leave behind. The package removals are checked by reading the lines of the file named
 * by the MSIEXEC_LOG environment variable and comparing them to the expected msiexec argument
 * strings. SetUp empties that log and TearDown deletes the seeded registry keys, so each test
 * starts with no log and none of those keys. Form1's private controls and its private setMultiStr
 * method are reached through reflection by name.
 */
namespace Uninstaller.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using NUnit.Framework;
    using Uninstaller.Common;

    [TestFixture]
    public class UninstallerTests
    {
        const string Model = "Brother ADS-2200";
        const string ModelKey = @"SOFTWARE\Brother\ADS-2200";
        const string Wireless = "/qn /x {B0719910-C582-49DF-9790-49CBF9E29711} /norestart";
        const string Remote = "/qn /x {F421D624-1434-452F-B7BB-A7370D8673A5} /norestart";
        const string Driver = "/qn /x {980E9A79-DE99-49C0-B6C9-8C659A84FE3C} /norestart";
        const string RemoveName = "/qn /norestart /i {F381A452-D58D-478A-97B9-4124FAC65E72} REMOVE=LAN REMOVENAME=";
        const string Feature = @"Installer\Features\426D124F4341F2547BBB7A73D068375A";
        const string Product = @"Installer\Products\97A9E08999ED0C946B9CC856A948EFC3";
        const string UninstallEntry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{980E9A79-DE99-49C0-B6C9-8C659A84FE3C}";
        /// <summary>
        /// If MSIEXEC_LOG is unset this is null and File.Delete in SetUp throws
        /// ArgumentNullException, so every test needs the variable set.
        /// </summary>
        static readonly string Log = Environment.GetEnvironmentVariable("MSIEXEC_LOG");

        [SetUp]
        public void ResetLog()
        {
            // File.Delete does not throw when the file is absent, so this also works before the
            // first run.
            File.Delete(Log);
        }

        [TearDown]
        public void RemoveSeededKeys()
        {
            // With false as the second argument, a key that is already gone or was never seeded is
            // skipped instead of throwing.
            Registry.LocalMachine.DeleteSubKeyTree(ModelKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallEntry, false);
            Registry.ClassesRoot.DeleteSubKeyTree(Feature, false);
            Registry.ClassesRoot.DeleteSubKeyTree(Product, false);
        }

        static string[] MsiexecRuns()
        {
            // With no log file this returns an empty array, so a test that expects no runs can
            // assert an empty collection.
            return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
        }

        static T Control<T>(Form1 form, string name)
        {
            // An unknown field name makes GetField return null and this throw
            // NullReferenceException, and a field of another type throws InvalidCastException.
            return (T)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        static Form1 StartedForm()
        {
            Form1 form = new Form1();
            // setMultiStr takes no arguments; the first test shows that after it the buttons,
            // label and title hold the language-file texts.
            typeof(Form1).GetMethod("setMultiStr", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
            return form;
        }

        static void SeedCounters(int countAll, int countLan)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ModelKey))
            {
                // Both counters are stored as int values, which the registry keeps as DWORDs.
                key.SetValue("CountAll", countAll);
                key.SetValue("COUNTLAN", countLan);
            }
        }

        static void AssertFinished(Form1 form)
        {
            Assert.AreEqual("The driver has been uninstalled.", Control<Label>(form, "label1").Text);
            Assert.AreEqual("Finish", Control<Button>(form, "button2").Text);
            Assert.IsTrue(Control<Button>(form, "button2").Enabled);
        }

        [Test]
        public void StartShowsTextsOfTheLanguageFile()
        {
            Form1 form = StartedForm();
            Assert.AreEqual("Next", Control<Button>(form, "button1").Text);
            Assert.AreEqual("Cancel", Control<Button>(form, "button2").Text);
            Assert.AreEqual("Select the devices you want to uninstall", Control<Label>(form, "label1").Text);
            Assert.AreEqual("Uninstall " + Model, form.Text);
        }

        [Test]
        public void FullUninstallRemovesPackagesKeysAndFolders()
        {
            Registry.ClassesRoot.CreateSubKey(Feature).Close();
            Registry.ClassesRoot.CreateSubKey(Product + @"\SourceList").Close();
            Registry.LocalMachine.CreateSubKey(UninstallEntry).Close();
            Registry.LocalMachine.CreateSubKey(ModelKey + @"\Settings").Close();
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ADS-2200");
            Directory.CreateDirectory(Path.Combine(folder, "Data"));
            string file = Path.Combine(folder, "Data", "settings.dat");
            File.WriteAllText(file, "x");
            File.SetAttributes(file, FileAttributes.ReadOnly);
            Form1 form = StartedForm();
            // The button is disabled here so that AssertFinished, which checks Enabled, proves
            // StartParse turned it back on.
            Control<Button>(form, "button2").Enabled = false;

            form.StartParse();

            // The three packages must be removed in exactly this order: Wireless, Remote, then
            // Driver.
            CollectionAssert.AreEqual(new[] { Wireless, Remote, Driver }, MsiexecRuns());
            Assert.IsNull(Registry.ClassesRoot.OpenSubKey(Feature));
            Assert.IsNull(Registry.ClassesRoot.OpenSubKey(Product));
            Assert.IsNull(Registry.LocalMachine.OpenSubKey(UninstallEntry));
            Assert.IsNull(Registry.LocalMachine.OpenSubKey(ModelKey));
            Assert.IsFalse(Directory.Exists(folder));
            AssertFinished(form);
        }

        /// <summary>
        /// A countAll of -1 means the model key is not created at all. The 'model among others' and
        /// 'last network device' cases have the same counters (2 and 1) but different names, and
        /// only the second adds a Wireless run after the REMOVENAME run. So the name decides
        /// whether the wireless package goes too.
        /// </summary>
        [TestCase(Model, -1, 0, new[] { Wireless, Remote, Driver }, Description = "no model key")]
        [TestCase(Model, 1, 0, new[] { Wireless, Remote, Driver }, Description = "last device")]
        [TestCase(Model, 2, 1, new[] { RemoveName + Model }, Description = "model among others")]
        [TestCase("Scanner LAN 01", 2, 1, new[] { RemoveName + "Scanner LAN 01", Wireless }, Description = "last network device")]
        [TestCase("Scanner LAN 01", 2, 2, new[] { RemoveName + "Scanner LAN 01" }, Description = "network device among others")]
        public void OneDeviceByNameFollowsTheCounters(string name, int countAll, int countLan, string[] expected)
        {
            if (countAll >= 0)
            {
                SeedCounters(countAll, countLan);
            }

            // Unlike StartedForm, setMultiStr is not invoked on this form before StartParse3 is
            // called.
            new Form1().StartParse3(name);

            CollectionAssert.AreEqual(expected, MsiexecRuns());
        }

        [Test]
        public void OneDeviceByNameThrowsOnAMissingCounter()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ModelKey))
            {
                // COUNTLAN is left out on purpose, and the empty log asserted below shows the
                // counter is read before any msiexec run.
                key.SetValue("CountAll", 2);
            }

            Assert.Throws<NullReferenceException>(() => new Form1().StartParse3(Model));
            CollectionAssert.IsEmpty(MsiexecRuns());
        }

        [Test]
        public void ListOfDevicesIsRemovedInOrder()
        {
            // With three devices, two of them network ones, removing two leaves one behind, and
            // only REMOVENAME runs are expected in the given list order, with no full package
            // removal.
            SeedCounters(3, 2);
            Form1 form = StartedForm();

            form.StartParse2(new List<string> { "Scanner LAN 02", Model });

            CollectionAssert.AreEqual(new[] { RemoveName + "Scanner LAN 02", RemoveName + Model }, MsiexecRuns());
            AssertFinished(form);
        }

        static IniFile IniFileHolding(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return new IniFile(path);
        }

        [Test]
        public void EnumKeyValuesReadsASection()
        {
            // The C# string holds a backslash and n, which EnumKeyValues turns into a real
            // newline; the '[Broken]' line without an equals sign makes it throw
            // ArgumentOutOfRangeException.
            IniFile ini = IniFileHolding("[Texts]\none=1\ntwo=Line1\\nLine2\n[Broken]\nno equals sign\n");

            CollectionAssert.AreEqual(new Dictionary<string, string> { { "one", "1" }, { "two", "Line1\nLine2" } }, ini.EnumKeyValues("Texts"));
            CollectionAssert.IsEmpty(ini.EnumKeyValues("Missing"));
            Assert.Throws<ArgumentOutOfRangeException>(() => ini.EnumKeyValues("Broken"));
        }

        [Test]
        public void IndexerWritesAndReadsKeys()
        {
            IniFile ini = IniFileHolding("");

            ini["Texts", "greeting"] = "hello";
            ini["Texts", "long"] = new string('x', 300);

            Assert.AreEqual("hello", ini["Texts", "greeting"]);
            // A key that is absent reads back as an empty string, not null.
            Assert.AreEqual("", ini["Texts", "missing"]);
            // The 300-character value reads back cut to 255 characters.
            Assert.AreEqual(new string('x', 255), ini["Texts", "long"]);
        }

        [Test]
        public void EnumSectionsListsSectionsInFileOrder()
        {
            IniFile ini = IniFileHolding("[Second]\na=1\n[First]\nb=2\n");

            // Sections come back in file order, not sorted.
            CollectionAssert.AreEqual(new[] { "Second", "First" }, ini.EnumSections());
        }

        [Test]
        public void DeleteDirRemovesATreeWithReadOnlyFilesAndSkipsAMissingPath()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            string file = Path.Combine(root, "a", "b", "locked.txt");
            File.WriteAllText(file, "x");
            File.SetAttributes(file, FileAttributes.ReadOnly);

            Form1.DeleteDir(root);
            // The second call hits a path that no longer exists and must not throw; the first call
            // must also remove the nested read-only file.
            Form1.DeleteDir(root);

            Assert.IsFalse(Directory.Exists(root));
        }
    }
}

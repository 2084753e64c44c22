/*
 * Checks how WebConfigManager reads config strings and app settings from the test assembly's
 * App.config, and drives the WebConfigEditorForm dialog. All settings tests go through one
 * Settings object, created lazily in a second AppDomain with the same base directory and config
 * file, and reached through a proxy. The dialog tests run the form on a fresh STA thread. Once the
 * form is shown they read the item from its PropertyGrid, press a named button, and return both
 * the DialogResult and that item.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using altaTec.Data;
using altaTec.Data.UI;
using Xunit;

namespace altaTec.Data.Tests
{
    /// <summary>
    /// Config strings from the test assembly's App.config, and the data-source dialog (needs a
    /// display: .ci/run starts Xvfb for the tests).
    /// </summary>
    public class ConfigTests
    {
        /// <summary>
        /// Expected config string of the first data source, index 0; compared only as an opaque
        /// value.
        /// </summary>
        private static readonly string Main = "50B54692DD52F784B13B649E34713EFBB378D0F1A58AD0B9A0FB1D64467FFFEE244780B8CB735BBA1452940EEE1254C87EEFAED81620323D";
        /// <summary>
        /// Expected config string at index 1.
        /// </summary>
        private static readonly string Report = "0623D3B42461CD5B6F4EE93C9DBC9243C86DFA942F2ACDE1F4191E6C9F8E455ABF4A52AFDD8FEE60";

        /// <summary>
        /// Reads the settings in an AppDomain of its own: once a System.Web HttpResponse is made
        /// (SecurityTests), Mono's configuration system answers as for a web application and the
        /// test assembly's App.config is no longer read in that AppDomain.
        /// </summary>
        public class Settings : MarshalByRefObject
        {
            public string DefaultDb() { return WebConfigManager.DefaultDb; }
            public string DefaultConfigString() { return WebConfigManager.GetDefaultConfigString(); }
            public string DefaultDbConnectionString() { return WebConfigManager.GetDefaultDbConnectionString(); }
            public string ConfigString(int index) { return WebConfigManager.GetConfigString(index); }
            public string ConfigString(object index) { return WebConfigManager.GetConfigString(index); }
            public string[] ConfigStrings() { return WebConfigManager.GetConfigStrings(); }
            public string AppSetting(string key) { return WebConfigManager.GetAppSetting(key); }
        }

        /// <summary>
        /// Lazy, so the second AppDomain is created only on first use and then shared by every
        /// settings test in this class.
        /// </summary>
        private static readonly Lazy<Settings> App = new Lazy<Settings>(() =>
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            // Gives the new domain the current config file, so it reads the same App.config as the
            // test assembly.
            setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            AppDomain domain = AppDomain.CreateDomain("settings", null, setup);
            // Settings derives from MarshalByRefObject, so this returns a proxy; its methods run
            // inside the settings domain and only the returned strings cross back.
            return (Settings)domain.CreateInstanceAndUnwrap(typeof(Settings).Assembly.FullName, typeof(Settings).FullName);
        });

        [Fact]
        public void DefaultDbIsTheFirstDataSource()
        {
            Assert.Equal(Main, App.Value.DefaultDb());
            Assert.Equal(Main, App.Value.DefaultConfigString());
        }

        [Fact]
        public void DefaultConnectionStringOfAnUntaggedItemHasItsPasswordChanged()
        {
            DbConnectionStringBuilder cs = new DbConnectionStringBuilder();
            cs.ConnectionString = App.Value.DefaultDbConnectionString();
            Assert.Equal("127.0.0.1", cs["server"]);
            Assert.Equal("altatec_test", cs["database"]);
            Assert.Equal("altatec", cs["user id"]);
            // The expected password ends in "` ", the change the test name refers to for an
            // untagged item.
            Assert.Equal("pw` ", cs["password"]);
        }

        [Fact]
        public void ConfigStringByIndex()
        {
            Assert.Equal(Report, App.Value.ConfigString(1));
            // Index 5 is past the listed entries and gives null, not an exception.
            Assert.Null(App.Value.ConfigString(5));
        }

        [Fact]
        public void ConfigStringByObjectFallsBackToTheDefault()
        {
            Assert.Equal(Report, App.Value.ConfigString((object)"1"));
            // A key that does not parse as a number falls back to the default string, Main,
            // instead of failing.
            Assert.Equal(Main, App.Value.ConfigString((object)"first"));
        }

        [Fact]
        public void ConfigStringsListOnlyEmisdbKeys()
        {
            // Each entry has the form "index:configString", in index order.
            Assert.Equal(new[] { "0:" + Main, "1:" + Report }, App.Value.ConfigStrings());
        }

        [Fact]
        public void AppSetting()
        {
            Assert.Equal("altaTec", App.Value.AppSetting("title"));
            Assert.Null(App.Value.AppSetting("none"));
        }

        /// <summary>
        /// Shows the form modally and clicks the button with the given text from inside the Shown
        /// handler, so ShowDialog returns that button's result.
        /// </summary>
        private static DialogResult Click(WebConfigEditorForm form, string button, out WebConfigItem shown)
        {
            DialogResult result = DialogResult.None;
            WebConfigItem item = null;
            Exception error = null;
            // WinForms dialogs need a single-threaded apartment, hence a new thread set to STA.
            // Any exception there, failed asserts included, is caught and rethrown on the test
            // thread after Join, so it fails the test.
            Thread thread = new Thread(() =>
            {
                try
                {
                    form.Shown += (s, e) =>
                    {
                        // Single throws unless the form holds exactly one PropertyGrid, which also
                        // fails the test.
                        PropertyGrid grid = form.Controls.OfType<PropertyGrid>().Single();
                        Assert.Equal(PropertySort.Categorized, grid.PropertySort);
                        // Read before the click, so shown is the item the grid displayed while the
                        // dialog was open.
                        item = (WebConfigItem)grid.SelectedObject;
                        form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
                    };
                    result = form.ShowDialog();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
            shown = item;
            return result;
        }

        [Fact]
        public void DialogOkGivesTheEncodedItem()
        {
            WebConfigEditorForm form = new WebConfigEditorForm();
            form.WebConfigString = Report;
            WebConfigItem shown;
            // 确定 is the text of the button expected to close the dialog with OK.
            Assert.Equal(DialogResult.OK, Click(form, "确定", out shown));
            Assert.Equal("orcl", shown.Server);
            Assert.Equal(eDbcnProviders.OracleClient, shown.Provider);
            // After OK the form's string is the encoding of the item the grid showed.
            Assert.Equal(WebConfigManager.Encode(shown), form.WebConfigString);
            WebConfigItem back = WebConfigManager.Decode(form.WebConfigString);
            Assert.Equal("scott", back.UserId);
            // The expected password carries the "` " suffix twice, where one Encode and Decode in
            // ConnectionStringTests adds it once.
            Assert.Equal("tiger` ` ", back.Password);
        }

        [Fact]
        public void DialogCancelKeepsTheString()
        {
            WebConfigEditorForm form = new WebConfigEditorForm();
            // A string that does not decode still lets the form open, with a default WebConfigItem
            // in the grid.
            form.WebConfigString = "unreadable";
            WebConfigItem shown;
            Assert.Equal(DialogResult.Cancel, Click(form, "取消", out shown));
            // Cancel leaves the original string as it was, even one that failed to decode.
            Assert.Equal("unreadable", form.WebConfigString);
            Assert.Equal(new WebConfigItem().ConnectionString, shown.ConnectionString);
        }
    }
}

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
    /// display: .ci/run runs the tests under xvfb-run).
    /// </summary>
    public class ConfigTests
    {
        private static readonly string Main = "50B54692DD52F784B13B649E34713EFBB378D0F1A58AD0B9A0FB1D64467FFFEE244780B8CB735BBA1452940EEE1254C87EEFAED81620323D";
        private static readonly string Report = "0623D3B42461CD5B6F4EE93C9DBC9243C86DFA942F2ACDE1F4191E6C9F8E455ABF4A52AFDD8FEE60";

        [Fact]
        public void DefaultDbIsTheFirstDataSource()
        {
            Assert.Equal(Main, WebConfigManager.DefaultDb);
            Assert.Equal(Main, WebConfigManager.GetDefaultConfigString());
        }

        [Fact]
        public void DefaultConnectionStringOfAnUntaggedItemHasItsPasswordChanged()
        {
            DbConnectionStringBuilder cs = new DbConnectionStringBuilder();
            cs.ConnectionString = WebConfigManager.GetDefaultDbConnectionString();
            Assert.Equal("127.0.0.1", cs["server"]);
            Assert.Equal("altatec_test", cs["database"]);
            Assert.Equal("altatec", cs["user id"]);
            Assert.Equal("pw` ", cs["password"]);
        }

        [Fact]
        public void ConfigStringByIndex()
        {
            Assert.Equal(Report, WebConfigManager.GetConfigString(1));
            Assert.Null(WebConfigManager.GetConfigString(5));
        }

        [Fact]
        public void ConfigStringByObjectFallsBackToTheDefault()
        {
            Assert.Equal(Report, WebConfigManager.GetConfigString((object)"1"));
            Assert.Equal(Main, WebConfigManager.GetConfigString((object)"first"));
        }

        [Fact]
        public void ConfigStringsListOnlyEmisdbKeys()
        {
            Assert.Equal(new[] { "0:" + Main, "1:" + Report }, WebConfigManager.GetConfigStrings());
        }

        [Fact]
        public void AppSetting()
        {
            Assert.Equal("altaTec", WebConfigManager.GetAppSetting("title"));
            Assert.Null(WebConfigManager.GetAppSetting("none"));
        }

        private static DialogResult Click(WebConfigEditorForm form, string button, out WebConfigItem shown)
        {
            DialogResult result = DialogResult.None;
            WebConfigItem item = null;
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    form.Shown += (s, e) =>
                    {
                        PropertyGrid grid = form.Controls.OfType<PropertyGrid>().Single();
                        Assert.Equal(PropertySort.Categorized, grid.PropertySort);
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
            Assert.Equal(DialogResult.OK, Click(form, "确定", out shown));
            Assert.Equal("orcl", shown.Server);
            Assert.Equal(eDbcnProviders.OracleClient, shown.Provider);
            Assert.Equal(WebConfigManager.Encode(shown), form.WebConfigString);
            WebConfigItem back = WebConfigManager.Decode(form.WebConfigString);
            Assert.Equal("scott", back.UserId);
            Assert.Equal("tiger` ` ", back.Password);
        }

        [Fact]
        public void DialogCancelKeepsTheString()
        {
            WebConfigEditorForm form = new WebConfigEditorForm();
            form.WebConfigString = "unreadable";
            WebConfigItem shown;
            Assert.Equal(DialogResult.Cancel, Click(form, "取消", out shown));
            Assert.Equal("unreadable", form.WebConfigString);
            Assert.Equal(new WebConfigItem().ConnectionString, shown.ConnectionString);
        }
    }
}

using System.Linq;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The custom reports add-in (006) as the host makes it: its licence consumer and its settings;
    /// then the rules they rest on.
    /// </summary>
    public class ReportDesignerTests : UnlicensedTests
    {
        static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

        [Fact]
        public void TheDesignerIsAmongTheLicenceConsumersAndNotLicensedWithoutALicence ()
        {
            ILicenseConsumer consumer = BusinessDomain.AllLicenseConsumers.Single (c => c.GetType ().Name == "StandardLicenseConsumer");
            consumer.Reinit ();
            Assert.Equal ("CustomReportsDesigner", consumer.Name);
            Assert.Equal (LicenseConsumerStatus.Invalid, consumer.Status);
            Assert.Equal (LicenseConsumerStatus.Invalid, consumer.GetType ().GetMethod ("GetNewLicenseStatus").Invoke (consumer, null));
            Assert.Same (consumer, consumer.GetType ().GetMethod ("GetInstance").Invoke (null, null));
        }

        [Fact]
        public void TheDesignerSettingsStartWithNoGroupAndKeepTheLastOneInTheDatabase ()
        {
            database = PresentationTests.ConnectNewDatabase ("report-designer-settings");
            System.Type type = warehouse.GetType ("ReportDesignerConfig");
            PropertyInfo group = type.GetProperty ("LastReportGroupId");
            object first = new InMemoryConfigurationHolder ().Addins [type];
            Assert.Equal (-1L, group.GetValue (first));

            group.SetValue (first, 4L);
            Assert.Equal (4L, group.GetValue (new InMemoryConfigurationHolder ().Addins [type]));
            Assert.Equal ("4", BusinessDomain.DataAccessProvider.GetConfigurationByKey ("ReportDesignerLastReportGroupId"));
        }
    }
}

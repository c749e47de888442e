// The add-in's jobs as Excel starts them (shared/JOBS.md, jobs 1 to 7), through the example host.
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WorkbookManager.Tests
{
    public class AddinTests
    {
        [Fact]
        public void ButtonClickReachesTheLicenceCheckWhichRefuses()
        {
            using (var host = new Host())
            {
                Modal.Answer("Close");
                host.RibbonItem("Workbook Manager").PerformClick();
                Assert.Contains(Modal.Seen, s => s.Length > 0);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is ObroVik.AddIns.xlWorkbookManager.WBManagerForm);
            }
        }
    }
}

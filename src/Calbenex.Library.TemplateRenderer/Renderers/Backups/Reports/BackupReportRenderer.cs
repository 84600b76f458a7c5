/*
 * Renders a backup report from the embedded BackupReport page inside the default layout, which
 * receives the page as Child.
 */
using Calbenex.Library.TemplateRenderer.Models.Backups.Reports;

namespace Calbenex.Library.TemplateRenderer.Renderers.Backups.Reports
{
    public class BackupReportRenderer : BaseRenderer<BackupReportTemplateModel>
    {
        protected override string _templatePath => "Templates.Backups.Reports.BackupReport.html";
    }
}

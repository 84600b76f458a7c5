/*
 * Renders the embedded test-mail page, found under Templates.Tests, inside the default layout.
 */
using Calbenex.Library.TemplateRenderer.Models.Tests;

namespace Calbenex.Library.TemplateRenderer.Renderers.Tests
{
    public class TestSendMailRenderer : BaseRenderer<TestSendMailTemplateModel>
    {
        protected override string _templatePath => "Templates.Tests.TestSendMail.html";
    }
}

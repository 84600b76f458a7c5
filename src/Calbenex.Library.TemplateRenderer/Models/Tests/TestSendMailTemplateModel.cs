/*
 * An empty test-mail model, so its template sees only the wrapper's values.
 */
namespace Calbenex.Library.TemplateRenderer.Models.Tests
{
    public class TestSendMailTemplateModel : TemplateModel
    {
    }
}

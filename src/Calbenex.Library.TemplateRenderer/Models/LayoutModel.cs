/*
 * Wraps the page model for the layout and renders the page on demand as Child.
 */
using System;

namespace Calbenex.Library.TemplateRenderer.Models
{
    public class LayoutModel<TModel> : TemplateModel<TModel> where TModel : TemplateModel
    {
        private readonly Func<TModel,string> _renderChild;

        public LayoutModel(TModel model, Func<TModel, string> renderer) : base(model)
        {
            _renderChild = renderer;
        }

        /// <summary>
        /// Calls the renderer on every access; a null renderer yields null.
        /// </summary>
        public string Child => _renderChild != null ? _renderChild(Model) : null;
    }
}

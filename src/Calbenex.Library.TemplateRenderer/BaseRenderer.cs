/*
 * Renders embedded HTML templates with Scriban. Each renderer parses its page template, and a
 * layout template if one is named, once when it is constructed; it reads them from resources named
 * after the executing assembly. Render fills the layout, whose model exposes the page output as
 * Child through RenderPartial, or returns the page alone when no layout was loaded. The
 * one-parameter subclass supplies that mapping, so a concrete renderer only names its page path.
 */
using Calbenex.Library.TemplateRenderer.Models;
using Scriban;
using System;
using System.IO;
using System.Reflection;

namespace Calbenex.Library.TemplateRenderer
{
    public interface ITemplateRenderer<T> where T : TemplateModel
    {
        string Render(T model);
    }

    public abstract class BaseRenderer<TModel, TLayoutModel> : ITemplateRenderer<TModel>
        where TModel : TemplateModel
        where TLayoutModel : LayoutModel<TModel>
    {
        protected readonly string _baseTemplatePath;
        protected static readonly Assembly _assembly;
        protected readonly Template _template;
        protected readonly Template _layout;

        protected abstract string _templatePath { get; }
        protected virtual string _layoutTemplatePath => "Templates.Layout.html";

        static BaseRenderer()
        {
            _assembly = Assembly.GetExecutingAssembly();            
        }

        /// <summary>
        /// The base constructor reads the overridden paths before any derived constructor body
        /// runs, so overrides must not depend on derived instance state.
        /// </summary>
        public BaseRenderer()
        {
            _baseTemplatePath = _assembly.GetName().Name;
            _template = Template.Parse(ReadEmbeddedTemplate(_templatePath));

            // An override that returns null or empty leaves _layout null, and Render then skips
            // the layout.
            if (!String.IsNullOrEmpty(_layoutTemplatePath))
                _layout = Template.Parse(ReadEmbeddedTemplate(_layoutTemplatePath));
        }

        public virtual string Render(TModel model)
        {
            if (_layout == null)
                return RenderPartial(model);

            var layoutModel = MapToLayoutModel(model);
            return _layout.Render(layoutModel);
        }

        public virtual string RenderPartial(TModel model)
        {
            var templateModel = new TemplateModel<TModel>(model);
            return _template.Render(templateModel);
        }

        protected abstract TLayoutModel MapToLayoutModel(TModel model);
        
        protected virtual string ReadEmbeddedTemplate(string templatePath)
        {
            // The resource name is the assembly name, a dot, then the path, e.g. "<assembly
            // name>.Templates.Layout.html". A missing resource gives a null stream, and the
            // StreamReader constructor then throws.
            using (Stream stream = _assembly.GetManifestResourceStream(_baseTemplatePath + "." + templatePath))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public abstract class BaseRenderer<TModel> : BaseRenderer<TModel, LayoutModel<TModel>>
        where TModel : TemplateModel
    {
        protected override LayoutModel<TModel> MapToLayoutModel(TModel model)
            => new LayoutModel<TModel>(model, RenderPartial);
    }
}

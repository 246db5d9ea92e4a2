#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/_ViewImports.cshtml"
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;

#line default
#line hidden
#nullable disable
    using global::Microsoft.AspNetCore.Razor.TagHelpers;
    using global::Microsoft.Extensions.DependencyInjection;

    using global::Microsoft.AspNetCore.Mvc.Razor;
#nullable restore
#line 2 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/_ViewImports.cshtml"
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_HelpBox.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared__HelpBox : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<string>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div class=\"alert alert--info help-box\" role=\"note\">\r\n    <h3>Hilfe</h3>\r\n    <p style=\"margin: 0;\">");
#nullable restore
#line 5 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_HelpBox.cshtml"
                    Write(Model);

#line default
#line hidden
#nullable disable
            WriteLiteral("</p>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<string> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591

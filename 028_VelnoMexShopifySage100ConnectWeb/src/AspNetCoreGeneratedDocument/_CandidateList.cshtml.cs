/*
 * Renders one page of the articles that belong to no group. It writes a total line, a list with
 * one checkbox row per article, and a pager with previous and next buttons. Each row carries the
 * article number in data-article and in the checkbox value, and adds an informational badge when
 * the article already stands in the shop as its own product. The pager buttons carry their target
 * page in data-page and are disabled at either end. The class names are the ones styled in the
 * group index page.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.TagHelpers;
#nullable restore
#line 1 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/_ViewImports.cshtml"
using VelnoMex.Shopify.Sage100Connect.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/_ViewImports.cshtml"
using VelnoMex.Shopify.Sage100Connect.Web.Models;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Bound to CandidateListViewModel. Only Total, Items, Page and TotalPages are read.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/ProductGroup/_CandidateList.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_ProductGroup__CandidateList : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<VelnoMex.Shopify.Sage100Connect.Web.Models.ProductGroups.CandidateListViewModel>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div class=\"group-panel__meta\">");
#nullable restore
#line 5 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
                        // Total is the count across all pages, not Items.Count. On a later page
                        // the line can say 120 while the list shows only one page of rows.
                        Write(Model.Total);

#line default
#line hidden
#nullable disable
            WriteLiteral(" Artikel ohne Gruppe</div>\r\n\r\n<ul class=\"group-list\">\r\n");
#nullable restore
#line 8 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
     // An empty Items list yields a single "Keine Artikel." entry; the foreach below then writes
     // nothing, so the list is never left without an item.
     if (Model.Items.Count == 0)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <li class=\"group-list__empty\">Keine Artikel.</li>\r\n");
#nullable restore
#line 11 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
     foreach (var row in Model.Items)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <li class=\"group-list__item\" data-article=\"");
#nullable restore
#line 14 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
                                               // The article number goes into three places:
                                               // data-article, the checkbox value and the visible
                                               // SKU span. Each is encoded separately, so a change
                                               // to the number's format affects all three.
                                               Write(row.Artikelnummer);

#line default
#line hidden
#nullable disable
            WriteLiteral(@""">
            <label class=""group-list__label"">
                <input type=""checkbox"" class=""group-list__check""");
            BeginWriteAttribute("value", " value=\"", 517, "\"", 543, 1);
#nullable restore
#line 16 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
WriteAttributeValue("", 525, row.Artikelnummer, 525, 18, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@" />
                <span class=""group-list__title"">
                    ");
#nullable restore
#line 18 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
               // A null, empty or whitespace-only name shows an em dash, so the title span never
               // renders blank.
               Write(string.IsNullOrWhiteSpace(row.Bezeichnung) ? "—" : row.Bezeichnung);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </span>\r\n                <span class=\"group-list__sku\">");
#nullable restore
#line 20 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
                                          Write(row.Artikelnummer);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n            </label>\r\n\r\n");
#nullable restore
#line 23 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
             // Only rows with HasOwnProduct get the badge. The full explanation sits in its title
             // attribute, encoded by WriteAttributeValue, while the visible text stays short.
             if (row.HasOwnProduct)
            {
                var notice = "Dieser Artikel steht im Shop bereits als eigenes Produkt. Nimmt man ihn auf, liegt er nach der Übertragung doppelt - einmal als Variante der Gruppe, einmal unter seinem bisherigen Produkt. Letzteres in Shopify archivieren.";

#line default
#line hidden
#nullable disable
            WriteLiteral("                <span class=\"group-list__superseded\"");
            BeginWriteAttribute("title", " title=\"", 1654, "\"", 1667, 1);
#nullable restore
#line 25 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
WriteAttributeValue("", 1662, notice, 1662, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">Steht im Shop als eigenes Produkt</span>\r\n");
#nullable restore
#line 26 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </li>\r\n");
#nullable restore
#line 28 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</ul>

<div class=""group-pager"">
    <button type=""button"" class=""btn btn--ghost btn--sm"" data-page=""");
#nullable restore
#line 33 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
                 // The target is always Page - 1, even on the first page. There the button is
                 // disabled: Page=1 gives data-page="0" together with disabled.
                 Write(Model.Page - 1);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"\r\n            ");
#nullable restore
#line 34 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
       // Writes a bare disabled attribute or nothing at all; the same rule with Page >= TotalPages
       // governs the next button.
       Write(Model.Page <= 1 ? "disabled" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(">‹ Zurück</button>\r\n    <span class=\"group-pager__label\">Seite ");
#nullable restore
#line 35 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
                                    Write(Model.Page);

#line default
#line hidden
#nullable disable
            WriteLiteral(" / ");
#nullable restore
#line 35 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
                                                  // TotalPages is printed as given. With Page=1 and
                                                  // TotalPages=0 the label reads "Seite 1 / 0", and
                                                  // both buttons are disabled because 1 <= 1 and 1 >=
                                                  // 0.
                                                  Write(Model.TotalPages);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n    <button type=\"button\" class=\"btn btn--ghost btn--sm\" data-page=\"");
#nullable restore
#line 36 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
                 // Always Page + 1. Page=3 of TotalPages=3 gives data-page="4", and the next
                 // button is disabled because 3 >= 3.
                 Write(Model.Page + 1);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"\r\n            ");
#nullable restore
#line 37 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/_CandidateList.cshtml"
       Write(Model.Page >= Model.TotalPages ? "disabled" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(">Weiter ›</button>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected after construction and before ExecuteAsync, hence the default! initializers.
        /// This partial uses none of them directly.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IHtmlHelper<VelnoMex.Shopify.Sage100Connect.Web.Models.ProductGroups.CandidateListViewModel> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591

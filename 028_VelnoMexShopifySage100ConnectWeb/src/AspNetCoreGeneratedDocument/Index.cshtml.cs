/*
 * Renders the product-group editor page. After the title and help box it takes one of three
 * branches: a danger alert when the database is unreachable, a warning when no shop exists, or the
 * full editor. The editor markup is a fixed frame: shop and group selectors, a hidden head with
 * the lead-article combobox and three axis fields, a hidden two-panel grid, and the deferred
 * product-group.js script. Nothing in this method fills the group list, the suggestion list or the
 * article panels, or removes the hidden attributes. The script reaches this markup through element
 * ids and data- attributes, so those hooks must keep their names.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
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
    /// The page is bound to ProductGroupIndexViewModel. ExecuteAsync reads only DatabaseReachable,
    /// ErrorMessage, Shops and PageSize from it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/ProductGroup/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_ProductGroup_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<VelnoMex.Shopify.Sage100Connect.Web.Models.ProductGroups.ProductGroupIndexViewModel>
    {
        /// <summary>
        /// One immutable value="" attribute, shared by all page instances. It is used only for the
        /// placeholder option of the group selector, so choosing that option gives the selector an
        /// empty value.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("value", "", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the tag helper element being rendered. Begin replaces it and End restores the
        /// outer one, so every Begin below must be paired with an End before the next element
        /// starts.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Receives the attribute text written between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute, so it can be handed to the option helper and the output.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use rather than in a field initializer, because the scope manager must
        /// be bound to this instance's StartTagHelperWritingScope and EndTagHelperWritingScope
        /// methods.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Reused slot. A new OptionTagHelper is created for every option element and stored here
        /// just long enough to set its Value and run it.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        #line hidden
        /// <summary>
        /// Output order equals call order: everything is written as one linear sequence, and the
        /// branches only decide which parts are written.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Stored in ViewData before any output is written, and never written by this method
            // itself.
            ViewData["Title"] = "Artikel-Gruppen";
            WriteLiteral("\r\n");
            WriteLiteral("<h1>Artikel-Gruppen</h1>\r\n\r\n");
#nullable restore
#line 9 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
// The help text is passed as the partial's model. The call is awaited so the box's HTML lands
// before the following literals; without the await the output order would not be guaranteed.
Write(await Html.PartialAsync("_HelpBox", "Hier fassen Sie mehrere Sage-Artikel zu einem Produkt im Shop zusammen – jeder Artikel wird dort eine Variante. Wählen Sie oben den Shop und die Gruppe. Der Leitartikel ist ein eigener Sage-Artikel; er liefert dem Produkt Titel, Beschreibung und Bilder und wird selbst keine Variante. Die Achsen sind das, wonach der Kunde im Shop auswählt (etwa Farbe oder Menge) – bis zu drei. Links stehen die Artikel ohne Gruppe, rechts die Mitglieder; zu jedem Mitglied tragen Sie je Achse den Wert ein, unter dem es im Shop erscheint. Handelsstücklisten und Variantenartikel stehen nicht zur Auswahl: sie bringen eigene Varianten mit. Änderungen werden sofort gespeichert – ein Speichern-Knopf ist nicht nötig."));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 17 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
 // Reachability is checked first, so Shops.Count is read only for a reachable database. When it
 // fails, nothing further is written: no selectors, no antiforgery token and no script.
 if (!Model.DatabaseReachable)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"alert alert--danger\" role=\"alert\">");
#nullable restore
#line 19 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
                                             // Write HTML-encodes the message, so markup inside
                                             // ErrorMessage shows as text inside the alert.
                                             Write(Model.ErrorMessage);

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line 20 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
}
else if (Model.Shops.Count == 0)
{

#line default
#line hidden
#nullable disable
            // With zero shops the page shows this warning and omits the editor and the script,
            // since the shop selector would have no option to pick.
            WriteLiteral("    <div class=\"alert alert--warn\" role=\"alert\">\r\n        Es ist noch kein Shop konfiguriert.\r\n    </div>\r\n");
#nullable restore
#line 25 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
}
else
{

#line default
#line hidden
#nullable disable
            // This stylesheet is written only in the editor branch. It arrives in consecutive
            // chunks that split words, so no other output may come between them. Each [hidden]
            // rule restores display: none where an explicit display value would otherwise override
            // the browser's own hidden rule.
            WriteLiteral(@"    <style>
        .group-selectors { display: flex; flex-wrap: wrap; gap: var(--space-4); margin-bottom: var(--space-4); }
        .group-selectors .form-field { flex: 1 1 16rem; }
        .group-selectors__actions { display: flex; align-items: flex-end; gap: var(--space-2); }
        .group-head { border: 1px solid var(--c-border); border-radius: var(--radius);
            background: var(--c-surface-2); padding: var(--space-4); margin-bottom: var(--space-4); }
        .group-head[hidden] { display: none; }
        .group-head__fields { display: flex; flex-wrap: wrap; gap: var(--space-4); }
        .group-head__lead { flex: 2 1 22rem; position: relative; }
        /* Über dem Rest des Kopfbereichs, sonst verschwände die Liste hinter den Achsenfeldern. Absolut im
           Feld und nicht fixiert: der Kopfbereich schneidet nichts ab, und unter dem Feld ist Platz. */
        .lead-suggest { position: absolute; z-index: 20; left: 0; right: 0; top: 100%; margin: 2px 0 0;
            padding: 0; list-sty");
            WriteLiteral(@"le: none; max-height: 16rem; overflow-y: auto;
            border: 1px solid var(--c-border); border-radius: var(--radius); background: var(--c-surface);
            box-shadow: 0 6px 16px rgba(0, 0, 0, 0.12); }
        .lead-suggest[hidden] { display: none; }
        .lead-suggest__item { padding: var(--space-2) var(--space-3); cursor: pointer;
            display: flex; gap: var(--space-2); align-items: baseline; }
        .lead-suggest__item + .lead-suggest__item { border-top: 1px solid var(--c-border); }
        .lead-suggest__item.is-active, .lead-suggest__item:hover { background: var(--c-surface-2); }
        .lead-suggest__number { font-variant-numeric: tabular-nums; color: var(--c-text-muted);
            font-size: 0.85em; white-space: nowrap; }
        .lead-suggest__title { flex: 1 1 auto; }
        /* Wie das Abzeichen an der Kandidatenzeile: ein Hinweis, kein Hindernis - deshalb nicht in der
           Warnfarbe. */
        .lead-suggest__own { flex: 0 0 auto; padding: 0.1rem 0.");
            WriteLiteral(@"4rem; border-radius: var(--radius-sm);
            background: var(--c-info-bg); color: var(--c-info); font-size: 0.8em; white-space: nowrap; }
        .lead-suggest__empty { padding: var(--space-2) var(--space-3); color: var(--c-text-muted);
            font-size: 0.85em; }
        .group-head__axis { flex: 1 1 10rem; }
        .group-head__hint { margin-top: var(--space-2); color: var(--c-text-muted); font-size: 0.85em; }
        .group-status { margin-top: var(--space-3); }
        .group-grid { display: grid; grid-template-columns: 1fr auto 1fr; gap: var(--space-3); align-items: stretch; }
        /* Schlägt sonst die eingebaute [hidden]-Regel des Browsers, und die Listen sähen benutzbar aus,
           bevor eine Gruppe gewählt ist. */
        .group-grid[hidden] { display: none; }
        .group-panel { display: flex; flex-direction: column; border: 1px solid var(--c-border);
            border-radius: var(--radius); background: var(--c-surface-2); min-height: 24rem; overflow: hidden; }
     ");
            WriteLiteral(@"   .group-panel__head { padding: var(--space-3) var(--space-4); border-bottom: 1px solid var(--c-border);
            font-weight: 500; display: flex; align-items: center; justify-content: space-between; gap: var(--space-2); }
        .group-panel__title { display: flex; align-items: center; gap: var(--space-2); cursor: pointer; }
        .group-panel__selection { display: flex; align-items: center; gap: var(--space-2);
            color: var(--c-text-muted); font-size: 0.85em; font-weight: 400; }
        .group-panel__selection[hidden] { display: none; }
        .group-panel__meta { padding: var(--space-2) var(--space-4); color: var(--c-text-muted); font-size: 0.85em; }
        .group-panel__search { margin: var(--space-3) var(--space-4) 0; }
        .group-list { list-style: none; margin: var(--space-2) 0; padding: 0; flex: 1 1 auto;
            overflow-y: auto; max-height: 26rem; }
        .group-list__item { border-top: 1px solid var(--c-border); }
        /* Die Farbe sagt, was die Auswahl ");
            WriteLiteral(@"gleich tut: links kommt der Artikel dazu, rechts fällt er heraus. */
        [data-kind=""candidates""] .group-list__item.is-selected {
            background: var(--c-ok-bg); box-shadow: inset 3px 0 0 var(--c-ok);
        }
        [data-kind=""members""] .group-list__item.is-selected {
            background: var(--c-danger-bg); box-shadow: inset 3px 0 0 var(--c-danger);
        }
        .group-list__empty { padding: var(--space-4); color: var(--c-text-muted); }
        .group-list__label { display: flex; align-items: center; gap: var(--space-2);
            padding: var(--space-2) var(--space-4); cursor: pointer; }
        .group-list__title { flex: 1 1 auto; }
        .group-list__sku { color: var(--c-text-muted); font-size: 0.85em; }
        /* Kein Mangel an der Gruppe, sondern eine Aufräumarbeit im Shop: der Artikel liegt dort noch unter
           seinem alten Einzelprodukt. Deshalb zurückhaltend und nicht in der Warnfarbe. */
        .group-list__superseded { display: inline-block; text-de");
            WriteLiteral(@"coration: none; margin: 0 var(--space-4) var(--space-2)
            calc(var(--space-4) + 1.5rem); padding: 0.1rem 0.4rem; border-radius: var(--radius-sm);
            background: var(--c-info-bg); color: var(--c-info); font-size: 0.8em; }
        a.group-list__superseded:hover { text-decoration: underline; }
        .group-list__options { display: flex; flex-wrap: wrap; gap: var(--space-2);
            padding: 0 var(--space-4) var(--space-3) calc(var(--space-4) + 1.5rem); }
        .group-option { display: flex; align-items: center; gap: var(--space-2); flex: 1 1 12rem; }
        .group-option__label { color: var(--c-text-muted); font-size: 0.85em; white-space: nowrap; }
        .group-option__input { flex: 1 1 auto; }
        /* Ein fehlender Optionswert ist der Grund, aus dem eine Gruppe nicht übertragen wird - er soll in der
           Liste auffallen und nicht erst in der Kopfzeile gezählt werden. */
        .group-option__input.is-missing { border-color: var(--c-warn); }
        .group-page");
            // Below 60rem the three-column grid (candidates, actions, members) collapses into a
            // single column, and the action buttons switch from a column to a row.
            WriteLiteral(@"r { display: flex; align-items: center; justify-content: space-between; gap: var(--space-2);
            padding: var(--space-2) var(--space-4); border-top: 1px solid var(--c-border); }
        .group-pager__label { color: var(--c-text-muted); font-size: 0.85em; }
        .group-actions { display: flex; flex-direction: column; justify-content: center; gap: var(--space-3); }
        .group-hint { margin-top: var(--space-3); color: var(--c-text-muted); font-size: 0.85em; }
        .group-empty[hidden] { display: none; }
        @media (max-width: 60rem) {
            .group-grid { grid-template-columns: 1fr; }
            .group-actions { flex-direction: row; justify-content: center; }
        }
    </style>
");
            // The page size is the only paging value given to the client here. It sits on the root
            // element that encloses every other hook of the editor.
            WriteLiteral("    <div id=\"group-root\" data-page-size=\"");
#nullable restore
#line 131 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
                                    // Written HTML-encoded as the attribute value. For example,
                                    // PageSize 50 gives data-page-size="50".
                                    Write(Model.PageSize);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n        ");
#nullable restore
#line 132 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
   // The token is written inside the root element. No form element surrounds it, so no form post
   // ever submits it.
   Write(Html.AntiForgeryToken());

#line default
#line hidden
#nullable disable
            WriteLiteral(@"

        <div class=""group-selectors"">
            <div class=""form-field"">
                <label class=""label"" for=""group-shop"">Shop</label>
                <select class=""select"" id=""group-shop"">
");
#nullable restore
#line 137 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
                     // One option per shop, in the order of Model.Shops. With no selected
                     // attribute, a single-select shows the first shop by default.
                     foreach (var shop in Model.Shops)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        ");
            // Opens the option element's scope. The lambda is the element body and writes the shop
            // label encoded; it runs only when the output content is requested further down.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "6143f0921e41af60829ad93f086eb7d05124cb7d3755c0ee70a4e1ae278bc62e15719", async() => {
#nullable restore
#line 138 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
                     Write(shop.Label);

#line default
#line hidden
#nullable disable
            }
            );
            // A fresh helper instance per shop, so no Value from the previous iteration can carry
            // over.
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 138 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
// The shop id is written into the attribute buffer, then used both as the helper's Value and as
// the rendered value attribute.
WriteLiteral(shop.ShopId);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 138 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
         // Write encodes Mandant into the buffer. Html.Raw then passes the buffered text through
         // unchanged, so it is not encoded a second time.
         Write(shop.Mandant);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("data-mandant", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // The helpers run before the body. If none of them replaced the content,
            // SetOutputContentAsync runs the body lambda to produce the shop label, and only then
            // is the finished element written and the scope closed.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 139 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // The group selector starts with only the placeholder. The shop selector's options and
            // this single option are the only options written.
            WriteLiteral("                </select>\r\n            </div>\r\n            <div class=\"form-field\">\r\n                <label class=\"label\" for=\"group-select\">Gruppe</label>\r\n                <select class=\"select\" id=\"group-select\">\r\n                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "6143f0921e41af60829ad93f086eb7d05124cb7d3755c0ee70a4e1ae278bc62e18829", async() => {
                WriteLiteral("Bitte Gruppe wählen");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            // Value and attribute both come from the shared empty-value attribute, so the
            // placeholder submits an empty string.
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The head starts hidden. Both buttons are type="button", so pressing them never
            // submits anything.
            WriteLiteral(@"
                </select>
            </div>
            <div class=""group-selectors__actions"">
                <button type=""button"" class=""btn btn--primary"" id=""group-create"">+ Neue Gruppe</button>
                <button type=""button"" class=""btn btn--ghost"" id=""group-delete"">Gruppe entfernen</button>
            </div>
        </div>

        <div class=""group-head"" id=""group-head"" hidden>
            <div class=""group-head__fields"">
");
            // The combobox's aria-controls must equal the suggestion list's id. The list is
            // written empty and hidden, and the hint div empty.
            WriteLiteral(@"                <div class=""form-field group-head__lead"">
                    <label class=""label"" for=""group-lead"">Leitartikel</label>
                    <input type=""text"" class=""input"" id=""group-lead"" autocomplete=""off""
                           role=""combobox"" aria-expanded=""false"" aria-autocomplete=""list""
                           aria-controls=""group-lead-suggestions""
                           placeholder=""Artikelnummer oder Bezeichnung des Leitartikels"" />
                    <ul class=""lead-suggest"" id=""group-lead-suggestions"" role=""listbox""
                        aria-label=""Vorschläge für den Leitartikel"" hidden></ul>
                    <div class=""group-head__hint"" id=""group-lead-hint""></div>
                </div>
");
#nullable restore
#line 172 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
                 // Writes exactly three axis fields, the same limit the hint below states. For
                 // by=2 the output is a label for="group-axis-2" reading "Achse 2" and an input
                 // with id="group-axis-2" and data-axis="2".
                 for (int by = 1; by <= 3; by++)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"form-field group-head__axis\">\r\n                        <label class=\"label\"");
            // The for attribute is built from the literal "group-axis-" followed by the loop
            // value, so label and input ids match for each axis.
            BeginWriteAttribute("for", " for=\"", 10755, "\"", 10781, 2);
            WriteAttributeValue("", 10761, "group-axis-", 10761, 11, true);
#nullable restore
#line 174 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
WriteAttributeValue("", 10772, by, 10772, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">Achse ");
#nullable restore
#line 174 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
                                         Write(by);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n                        <input type=\"text\" class=\"input\"");
            // The id uses the same prefix and value as the label's for attribute; the two must be
            // changed together.
            BeginWriteAttribute("id", " id=\"", 10864, "\"", 10889, 2);
            WriteAttributeValue("", 10869, "group-axis-", 10869, 11, true);
#nullable restore
#line 175 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
WriteAttributeValue("", 10880, by, 10880, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-axis=\"");
#nullable restore
#line 175 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
                                                                                Write(by);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"""
                               autocomplete=""off"" placeholder=""z. B. Farbe"" />
                    </div>
");
#nullable restore
#line 177 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
                }

#line default
#line hidden
#nullable disable
            // The status div starts empty. The "choose a group" notice is the only part that
            // starts visible, while the grid starts hidden. Both panels share one structure
            // (data-select-page, data-selection, data-search, data-list) and differ only in
            // data-kind, which the CSS also uses to colour selections.
            WriteLiteral(@"            </div>
            <div class=""group-head__hint"">Eine leere Achse wird nicht verwendet. Shopify führt höchstens drei.</div>
            <div class=""alert alert--info group-status"" id=""group-status"" role=""status""></div>
        </div>

        <div class=""alert alert--info group-empty"" id=""group-empty"" role=""status"">
            Bitte oben eine Gruppe wählen oder eine neue anlegen – danach erscheinen die Artikellisten.
        </div>

        <div class=""group-grid"" hidden>
            <section class=""group-panel"" data-kind=""candidates"">
                <div class=""group-panel__head"">
                    <label class=""group-panel__title"">
                        <input type=""checkbox"" data-select-page
                               aria-label=""Alle Artikel dieser Seite markieren"" />
                        <span>Nicht zugeordnet</span>
                    </label>
                    <span class=""group-panel__selection"" data-selection hidden>
                        <span data-sel");
            WriteLiteral(@"ection-count></span>
                        <button type=""button"" class=""btn btn--ghost btn--sm"" data-clear-selection>
                            Auswahl leeren
                        </button>
                    </span>
                </div>
                <input type=""search"" class=""input group-panel__search"" data-search autocomplete=""off""
                       placeholder=""Suche in Bezeichnung, Artikelnummer"" aria-label=""Artikel ohne Gruppe suchen"" />
                <div data-list>
                    <div class=""group-panel__meta"">Bitte eine Gruppe wählen.</div>
                </div>
            </section>

            <div class=""group-actions"">
                <button type=""button"" class=""btn btn--primary"" data-action=""add"" title=""Auswahl aufnehmen"">
                    Aufnehmen ›
                </button>
                <button type=""button"" class=""btn btn--ghost"" data-action=""remove"" title=""Auswahl entfernen"">
                    ‹ Entfernen
                ");
            WriteLiteral(@"</button>
            </div>

            <section class=""group-panel"" data-kind=""members"">
                <div class=""group-panel__head"">
                    <label class=""group-panel__title"">
                        <input type=""checkbox"" data-select-page
                               aria-label=""Alle Mitglieder dieser Seite markieren"" />
                        <span>Mitglieder</span>
                    </label>
                    <span class=""group-panel__selection"" data-selection hidden>
                        <span data-selection-count></span>
                        <button type=""button"" class=""btn btn--ghost btn--sm"" data-clear-selection>
                            Auswahl leeren
                        </button>
                    </span>
                </div>
                <input type=""search"" class=""input group-panel__search"" data-search autocomplete=""off""
                       placeholder=""Suche in Bezeichnung, Artikelnummer"" aria-label=""Mitglieder suchen"" />
                <div d");
            WriteLiteral(@"ata-list>
                    <div class=""group-panel__meta"">Bitte eine Gruppe wählen.</div>
                </div>
            </section>
        </div>

        <p class=""group-hint"">Änderungen werden sofort gespeichert.</p>
    </div>
");
            // Written only in the editor branch. defer makes it run after the document has been
            // parsed, so every element above exists by then.
            WriteLiteral("    <script src=\"/adminui/assets/js/product-group.js\" defer></script>\r\n");
#nullable restore
#line 250 "/home/builder/sage100connect/src/VelnoMex.Shopify.Sage100Connect.Web/Views/ProductGroup/Index.cshtml"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// These injected properties are assigned after construction and before ExecuteAsync runs,
        /// hence the default! initializers.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to the page's model, so Html.PartialAsync and AntiForgeryToken above go through
        /// this instance.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        public IHtmlHelper<VelnoMex.Shopify.Sage100Connect.Web.Models.ProductGroups.ProductGroupIndexViewModel> Html { get; private set; } = default!;
        #nullable disable
        /// <summary>
        /// One runner per page instance, shared by every option element rendered above.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning restore 1591
    }
}
#pragma warning restore 1591

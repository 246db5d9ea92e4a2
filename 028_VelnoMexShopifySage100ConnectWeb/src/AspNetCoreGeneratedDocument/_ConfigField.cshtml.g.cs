#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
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
#nullable restore
#line 4 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
using VelnoMex.Shopify.Sage100Connect.Web.Models.ConfigTable;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_ConfigField.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared__ConfigField : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<ConfigFieldViewModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 9 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
   
    ConfigColumnDescriptor column = Model.Column;
    string inputName = Model.InputName;

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div class=\"form-field\">\r\n    <label class=\"label\"");
            BeginWriteAttribute("for", " for=\"", 282, "\"", 293, 1);
#nullable restore
#line 16 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 288, inputName, 288, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 16 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                                                                                                                             Write(column.Caption);

#line default
#line hidden
#nullable disable
            WriteLiteral("</label>\r\n\r\n");
#nullable restore
#line 18 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
     if (!Model.CanEdit)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <input class=\"input\"");
            BeginWriteAttribute("id", " id=\"", 805, "\"", 815, 1);
#nullable restore
#line 20 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 810, inputName, 810, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 828, "\"", 872, 1);
#nullable restore
#line 20 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 836, Model.DisplayValue ?? Model.Value, 836, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" readonly\r\n               autocomplete=\"off\" />\r\n");
#nullable restore
#line 22 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
    }
    else if (column.Kind == ConfigColumnKind.Boolean)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <label class=\"checkbox\">\r\n            <input");
            BeginWriteAttribute("id", " id=\"", 1033, "\"", 1043, 1);
#nullable restore
#line 26 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 1038, inputName, 1038, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 1044, "\"", 1056, 1);
#nullable restore
#line 26 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 1051, inputName, 1051, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" type=\"checkbox\" value=\"true\"");
            BeginWriteAttribute("checked", "\r\n                   checked=\"", 1086, "\"", 1189, 1);
#nullable restore
#line 27 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 1116, string.Equals(Model.Value, "true", System.StringComparison.OrdinalIgnoreCase), 1116, 73, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n            <span>Aktiv</span>\r\n        </label>\r\n");
#nullable restore
#line 30 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
    }
    else if (Model.LookupItems != null)
    {
        if (Model.LookupFailed)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <input class=\"input\"");
            BeginWriteAttribute("id", " id=\"", 1362, "\"", 1372, 1);
#nullable restore
#line 33 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 1367, inputName, 1367, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 1373, "\"", 1385, 1);
#nullable restore
#line 33 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 1380, inputName, 1380, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 1398, "\"", 1418, 1);
#nullable restore
#line 33 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 1406, Model.Value, 1406, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("maxlength", "\r\n                   maxlength=\"", 1419, "\"", 1468, 1);
#nullable restore
#line 34 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 1451, column.MaxLength > 0 ? column.MaxLength : 4000, 1451, 17, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" autocomplete=\"off\" />\r\n            <span class=\"form-help\">Auswahlliste konnte nicht geladen werden — bitte Wert manuell eingeben.</span>\r\n");
#nullable restore
#line 36 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
        }
        else if (Model.LookupEmpty)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"alert alert--danger\" role=\"alert\">\r\n");
#nullable restore
#line 38 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                 if (Model.LookupSourceCaption != null)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <strong>Keine Auswahl möglich:</strong>\r\n                    <span>\r\n                        Unter „");
#nullable restore
#line 41 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                         Write(Model.LookupSourceCaption);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" ist noch kein Eintrag angelegt. Legen Sie dort\r\n                        zuerst einen an — danach können Sie ihn hier auswählen.\r\n                    </span>\r\n");
#nullable restore
#line 44 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                     if (column.LookupSourceTableKey != null)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <a");
            BeginWriteAttribute("href", " href=\"", 2501, "\"", 2544, 2);
            WriteAttributeValue("", 2508, "/tables/", 2508, 8, true);
#nullable restore
#line 45 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 2516, column.LookupSourceTableKey, 2516, 28, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">Jetzt ");
#nullable restore
#line 45 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                                                                       Write(Model.LookupSourceCaption);

#line default
#line hidden
#nullable disable
            WriteLiteral(" pflegen</a>\r\n");
#nullable restore
#line 46 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                    }
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <strong>Keine Auswahl möglich:</strong>\r\n                    <span>\r\n                        Für dieses Feld gibt es derzeit keine Auswahlwerte. Bitte prüfen Sie die zugehörigen\r\n                        Stammdaten in Sage.\r\n                    </span>\r\n");
#nullable restore
#line 54 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line 56 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
            if (!string.IsNullOrEmpty(Model.Value))
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <input class=\"input\"");
            BeginWriteAttribute("id", " id=\"", 3045, "\"", 3055, 1);
#nullable restore
#line 58 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 3050, inputName, 3050, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 3068, "\"", 3112, 1);
#nullable restore
#line 58 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 3076, Model.DisplayValue ?? Model.Value, 3076, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" readonly\r\n                       autocomplete=\"off\" />\r\n                <input");
            BeginWriteAttribute("name", " name=\"", 3192, "\"", 3204, 1);
#nullable restore
#line 60 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 3199, inputName, 3199, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" type=\"hidden\"");
            BeginWriteAttribute("value", " value=\"", 3219, "\"", 3239, 1);
#nullable restore
#line 60 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 3227, Model.Value, 3227, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" />\r\n");
#nullable restore
#line 61 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
            }
        }
        else
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <select class=\"select\"");
            BeginWriteAttribute("id", " id=\"", 3615, "\"", 3625, 1);
#nullable restore
#line 65 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 3620, inputName, 3620, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 3626, "\"", 3638, 1);
#nullable restore
#line 65 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 3633, inputName, 3633, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-searchable autocomplete=\"off\"\r\n                    data-depends-on=\"");
#nullable restore
#line 66 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                               Write(Model.DependsOnInputName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" data-lookup-url=\"");
#nullable restore
#line 66 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                                                                                    Write(Model.LookupUrl);

#line default
#line hidden
#nullable disable
            WriteLiteral("\"\r\n                    data-empty-label=\"Bitte zuerst „");
#nullable restore
#line 67 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                                 Write(Model.DependsOnCaption);

#line default
#line hidden
#nullable disable
            WriteLiteral("&quot; wählen\">\r\n");
#nullable restore
#line 68 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                if (Model.IsWaitingForParent)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <option value=\"\">Bitte zuerst „");
#nullable restore
#line 70 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                                        Write(Model.DependsOnCaption);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" wählen</option>\r\n");
#nullable restore
#line 71 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                }
                else if (Model.ShowsNullOption)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <option value=\"\">");
#nullable restore
#line 73 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                                Write(column.NullOptionCaption ?? "(kein Wert)");

#line default
#line hidden
#nullable disable
            WriteLiteral("</option>\r\n");
#nullable restore
#line 74 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 76 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                  
                    string selectedOptionValue = Model.SelectedOptionValue;
                

#line default
#line hidden
#nullable disable
#nullable restore
#line 78 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                    foreach (LookupItem item in Model.LookupItems)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <option");
#nullable restore
#line 80 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
Write(string.Equals(item.Value, selectedOptionValue, System.StringComparison.Ordinal) ? " selected" : null);

#line default
#line hidden
#nullable disable
            WriteLiteral(" value=\"");
#nullable restore
#line 80 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                                                                                                                                                                       Write(item.Value);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n                        ");
#nullable restore
#line 81 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                        Write(item.Label);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    </option>\r\n");
#nullable restore
#line 83 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                    }
                

#line default
#line hidden
#nullable disable
            WriteLiteral("            </select>\r\n");
#nullable restore
#line 85 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
        }
    }
    else
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <input class=\"input\"");
            BeginWriteAttribute("id", " id=\"", 5183, "\"", 5193, 1);
#nullable restore
#line 89 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 5188, inputName, 5188, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 5194, "\"", 5206, 1);
#nullable restore
#line 89 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 5201, inputName, 5201, 5, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" type=\"text\"");
            BeginWriteAttribute("value", " value=\"", 5219, "\"", 5239, 1);
#nullable restore
#line 89 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 5227, Model.Value, 5227, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("maxlength", "\r\n               maxlength=\"", 5240, "\"", 5317, 1);
#nullable restore
#line 90 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
WriteAttributeValue("", 5268, column.MaxLength > 0 ? column.MaxLength : 4000, 5268, 49, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" autocomplete=\"off\" />\r\n");
#nullable restore
#line 91 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 93 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
     if (!string.IsNullOrEmpty(column.Hint))
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <span class=\"form-help\">");
#nullable restore
#line 95 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                          Write(column.Hint);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 96 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
    }
    if (!string.IsNullOrEmpty(Model.Error))
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <span class=\"field-error\">");
#nullable restore
#line 98 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
                             Write(Model.Error);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 99 "/src/VelnoMex.Shopify.Sage100Connect.Web/Views/Shared/_ConfigField.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<ConfigFieldViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591

// Registers the four views that ship compiled (this folder) with MVC, which finds compiled
// views through these assembly-level attributes.
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_ProductGroup_Index), "mvc.1.0.view", "/Views/ProductGroup/Index.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_ProductGroup__CandidateList), "mvc.1.0.view", "/Views/ProductGroup/_CandidateList.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Shared__HelpBox), "mvc.1.0.view", "/Views/Shared/_HelpBox.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Shared__ConfigField), "mvc.1.0.view", "/Views/Shared/_ConfigField.cshtml")]

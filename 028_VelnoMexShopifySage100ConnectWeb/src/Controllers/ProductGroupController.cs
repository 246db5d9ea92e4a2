using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;
using VelnoMex.Shopify.Sage100Connect.Web.Models.ProductGroups;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace VelnoMex.Shopify.Sage100Connect.Web.Controllers;

/// <summary>
/// Admin pages for Shopify product groups: which sets of articles travel to
/// Shopify as one product with option variants, where they belong, and which
/// leading article stands for each set.
///
/// The reads and mutations live behind <see cref="IProductGroupMaintenanceContext"/>.
///
/// The grid's lists are partial views: the controller answers with the markup
/// for its own section. The group details, lead candidates and the writes
/// answer with JSON.
/// </summary>
[Authorize(Policy = "MarketManagement")]
public sealed class ProductGroupController : Controller
{
    /// <summary>Rows per page; both lists count and page on the database.</summary>
    private const int PageSize = 50;

    /// <summary>Which list a request for a page of the grid talks about.</summary>
    public const string KindCandidates = "candidates";
    public const string KindMembers = "members";

    private readonly Lazy<IProductGroupMaintenanceContext> _productGroupContext;
    private readonly ILogger<ProductGroupController> _logger;

    public ProductGroupController(Lazy<IProductGroupMaintenanceContext> productGroupContext,
        ILogger<ProductGroupController> logger)
    {
        _productGroupContext = productGroupContext;
        _logger = logger;
    }

    /// <summary>
    /// The page itself. A failed database read degrades to an empty state with
    /// a readable message instead of an error page.
    /// </summary>
    [HttpGet("/product-groups")]
    public async Task<IActionResult> Index(CancellationToken cancellationToken)
    {
        try
        {
            var shops = await _productGroupContext.Value.GetShopsAsync(cancellationToken);

            return View(new ProductGroupIndexViewModel { Shops = shops, PageSize = PageSize });
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "The product-group page could not be loaded.");

            return View(new ProductGroupIndexViewModel
            {
                Shops = [],
                PageSize = PageSize,
                DatabaseReachable = false,
                ErrorMessage = "Die Datenbank ist derzeit nicht erreichbar."
            });
        }
    }

    /// <summary>
    /// All groups of one shop.
    /// </summary>
    [HttpGet("/product-groups/groups")]
    public async Task<IActionResult> Groups(short shopId, int mandant, CancellationToken cancellationToken)
    {
        var groups = await _productGroupContext.Value.GetGroupsAsync(mandant, shopId, cancellationToken);

        return Json(groups.Select(group => new
        {
            group = group.GroupUId,
            label = group.Label,
            members = group.MemberCount,
            managed = group.IsManagedInErp
        }));
    }

    /// <summary>
    /// One group's header: the leading article, the option axes and derived
    /// status facts.
    /// </summary>
    [HttpGet("/product-groups/group")]
    public async Task<IActionResult> Group(Guid groupUId, CancellationToken cancellationToken)
    {
        var group = await _productGroupContext.Value.GetGroupAsync(groupUId, cancellationToken);

        if (group == null)
        {
            return NotFound();
        }

        return Json(new
        {
            group = group.GroupUId,
            shopId = group.ShopId,
            shopifyProductId = group.ShopifyProductId,
            lead = group.Artikelnummer,
            leadDescription = group.LeadDescription,
            managed = group.IsManagedInErp,
            members = group.MemberCount,
            optionNames = group.OptionNames,
            incompleteMembers = group.IncompleteMemberCount,
            ownProductMembers = group.OwnProductMemberCount,
            pushed = group.IsInShop,
            complete = group.IsComplete,
            status = DescribeStatus(group)
        });
    }

    /// <summary>
    /// Articles that may be chosen as the group's leading article.
    /// </summary>
    [HttpGet("/product-groups/lead-candidates")]
    public async Task<IActionResult> LeadCandidates(Guid groupUId, string? q, CancellationToken cancellationToken)
    {
        var candidates = await _productGroupContext.Value.GetLeadCandidatesAsync(groupUId, q, cancellationToken);

        return Json(candidates.Select(candidate => new
        {
            article = candidate.Artikelnummer,
            name = candidate.Bezeichnung,
            ownProduct = candidate.HasOwnProduct
        }));
    }

    /// <summary>
    /// One page of candidates (<see cref="ProductGroupController.KindCandidates"/>)
    /// or of a group's members - the two lists on the page. Both come back as
    /// a partial view. A page past the end comes back clamped to the last one.
    /// </summary>
    [HttpGet("/product-groups/list")]
    public async Task<IActionResult> List(string kind, Guid groupUId, short shopId, int mandant, int page, string? q,
        CancellationToken cancellationToken)
    {
        var requestedPage = page < 1 ? 1 : page;

        if (kind == KindMembers)
        {
            return await MemberListAsync(groupUId, requestedPage, q, cancellationToken);
        }

        return await CandidateListAsync(mandant, shopId, requestedPage, q, cancellationToken);
    }

    /// <summary>
    /// Creates an empty group for one shop.
    /// </summary>
    [HttpPost("/product-groups/create")]
    public async Task<IActionResult> Create([FromForm] short shopId, [FromForm] int mandant, CancellationToken cancellationToken)
    {
        var groupUId = await _productGroupContext.Value.CreateGroupAsync(mandant, shopId, cancellationToken);

        if (groupUId == null)
        {
            return Json(new { success = false, error = $"Shop {shopId} ist für Mandant {mandant} nicht konfiguriert." });
        }

        _logger.LogInformation("Created product group {GroupUId} for shop {ShopId} of tenant {Mandant}.", groupUId, shopId, mandant);

        return Json(new { success = true, group = groupUId });
    }

    /// <summary>
    /// Deletes a group.
    /// </summary>
    [HttpPost("/product-groups/delete")]
    public async Task<IActionResult> Delete([FromForm] Guid groupUId, CancellationToken cancellationToken)
    {
        var result = await _productGroupContext.Value.DeleteGroupAsync(groupUId, cancellationToken);

        return Respond(result);
    }

    /// <summary>
    /// Sets the leading article of a group.
    /// </summary>
    [HttpPost("/product-groups/lead")]
    public async Task<IActionResult> Lead([FromForm] Guid groupUId, [FromForm] string? articleNumber,
        CancellationToken cancellationToken)
    {
        var result = await _productGroupContext.Value.SetLeadArticleAsync(groupUId, articleNumber, cancellationToken);

        return Respond(result);
    }

    /// <summary>
    /// Saves one option-axis name.
    /// </summary>
    [HttpPost("/product-groups/option-name")]
    public async Task<IActionResult> OptionName([FromForm] Guid groupUId, [FromForm] int position,
        [FromForm] string? optionName, CancellationToken cancellationToken)
    {
        var result = await _productGroupContext.Value.SetOptionNameAsync(groupUId, position, optionName, cancellationToken);

        return Respond(result);
    }

    /// <summary>
    /// Saves one member's value on one option axis.
    /// </summary>
    [HttpPost("/product-groups/option-value")]
    public async Task<IActionResult> OptionValue([FromForm] Guid groupUId, [FromForm] string? articleNumber,
        [FromForm] int variationId, [FromForm] int position, [FromForm] string? optionValue,
        CancellationToken cancellationToken)
    {
        var result = await _productGroupContext.Value.SetOptionValueAsync(groupUId, articleNumber, variationId, position, optionValue,
            cancellationToken);

        return Respond(result);
    }

    /// <summary>
    /// Moves articles into a group.
    /// </summary>
    [HttpPost("/product-groups/add")]
    public async Task<IActionResult> Add([FromForm] Guid groupUId, [FromForm] List<string> articleNumbers,
        CancellationToken cancellationToken)
    {
        var result = await _productGroupContext.Value.AddMembersAsync(groupUId, articleNumbers ?? [], cancellationToken);

        if (result.IsSuccess)
        {
            _logger.LogInformation("Added {Count} article(s) to product group {GroupUId}.", result.Affected, groupUId);
        }

        return Respond(result);
    }

    /// <summary>
    /// Moves articles out of a group.
    /// </summary>
    [HttpPost("/product-groups/remove")]
    public async Task<IActionResult> Remove([FromForm] Guid groupUId, [FromForm] List<string> articleNumbers,
        CancellationToken cancellationToken)
    {
        var result = await _productGroupContext.Value.RemoveMembersAsync(groupUId, articleNumbers ?? [], cancellationToken);

        if (result.IsSuccess)
        {
            _logger.LogInformation("Removed {Count} article(s) from product group {GroupUId}.", result.Affected, groupUId);
        }

        return Respond(result);
    }

    /// <summary>
    /// A page of a group's members with the header facts the grid needs
    /// alongside it: which axes are named, whether the group is in the shop,
    /// and the shop's admin address.
    /// </summary>
    private async Task<IActionResult> MemberListAsync(Guid groupUId, int page, string? search,
        CancellationToken cancellationToken)
    {
        var group = await _productGroupContext.Value.GetGroupAsync(groupUId, cancellationToken);

        if (group == null)
        {
            return NotFound();
        }

        var members = await _productGroupContext.Value.GetMembersAsync(groupUId, search, page, PageSize, cancellationToken);

        // The requested page may lie past the end; the header states the page that was read.
        var effectivePage = ClampPage(page, members.Total);

        if (effectivePage != page)
        {
            members = await _productGroupContext.Value.GetMembersAsync(groupUId, search, effectivePage, PageSize, cancellationToken);
        }

        var model = new MemberListViewModel
        {
            Items = members.Items,
            OptionNames = group.OptionNames,
            IsGroupInShop = group.IsInShop,
            ShopAdminUrl = await ResolveShopAdminUrlAsync(group.ShopId, cancellationToken),
            Total = members.Total,
            Page = effectivePage,
            PageSize = PageSize
        };

        return PartialView("_MemberList", model);
    }

    /// <summary>
    /// A page of the candidate articles for one shop of one tenant.
    /// </summary>
    private async Task<IActionResult> CandidateListAsync(int mandant, short shopId, int page, string? search,
        CancellationToken cancellationToken)
    {
        var candidates = await _productGroupContext.Value.GetCandidatesAsync(mandant, shopId, search, page, PageSize, cancellationToken);
        var effectivePage = ClampPage(page, candidates.Total);

        if (effectivePage != page)
        {
            candidates = await _productGroupContext.Value.GetCandidatesAsync(mandant, shopId, search, effectivePage, PageSize, cancellationToken);
        }

        var model = new CandidateListViewModel
        {
            Items = candidates.Items,
            Total = candidates.Total,
            Page = effectivePage,
            PageSize = PageSize
        };

        return PartialView("_CandidateList", model);
    }

    /// <summary>
    /// The last page there is, for a list of <paramref name="total"/> rows. A
    /// search that matches less than the previous page held has to be answered
    /// with its own last page - not with an empty list.
    /// </summary>
    private static int ClampPage(int page, int total)
    {
        var lastPage = total <= 0 ? 1 : (int)Math.Ceiling(total / (double)PageSize);

        return page <= lastPage ? page : lastPage;
    }

    /// <summary>
    /// Answers a mutation with the connector's JSON envelope: success plus the
    /// affected-row count, or the error text.
    /// </summary>
    private IActionResult Respond(ProductGroupWriteResult result)
    {
        return Json(new { success = result.IsSuccess, affected = result.Affected, error = result.Error });
    }

    /// <summary>
    /// The shop's admin base address, resolved from its API address.
    /// </summary>
    private async Task<string> ResolveShopAdminUrlAsync(short shopId, CancellationToken cancellationToken)
    {
        var shops = await _productGroupContext.Value.GetShopsAsync(cancellationToken);
        var shop = shops.FirstOrDefault(candidate => candidate.ShopId == shopId);

        return MemberListViewModel.ResolveAdminBaseUrl(shop?.ApiUrl);
    }

    /// <summary>
    /// The status line under the lead chooser: how the group is maintained and
    /// which members still stand in the shop as their own products.
    /// </summary>
    private static string DescribeStatus(Data.Context.Sdk.Model.ProductGroups.ProductGroupDetail group)
    {
        return DescribeManagement(group) + DescribeOwnProducts(group);
    }

    /// <summary>
    /// Members that still stand in the shop as their own products. Empty when
    /// there are none.
    /// </summary>
    private static string DescribeOwnProducts(Data.Context.Sdk.Model.ProductGroups.ProductGroupDetail group)
    {
        if (group.OwnProductMemberCount <= 0)
        {
            return string.Empty;
        }

        if (!group.IsInShop)
        {
            return $" {group.OwnProductMemberCount} Mitglied(er) stehen im Shop als eigenes Produkt. Sobald "
                + "die Gruppe übertragen ist, liegen diese Artikel doppelt im Shop - einmal als Variante hier und "
                + "einmal unter ihrem bisherigen Produkt. Die alten Produkte gehören dann archiviert.";
        }

        return $" {group.OwnProductMemberCount} Mitglied(er) stehen im Shop noch unter ihrem alten "
            + "Einzelprodukt - dieselbe SKU wie die Variante hier. Diese Produkte in Shopify über \"Produkt "
            + "archivieren\" auf der Produktseite stilllegen (nicht löschen, und nicht über die Statusliste - "
            + "dort steht Archiviert nicht). Sonst liegt der Artikel doppelt im Shop.";
    }

    /// <summary>
    /// Where the group is maintained and what still keeps it from being
    /// transferred.
    /// </summary>
    private static string DescribeManagement(Data.Context.Sdk.Model.ProductGroups.ProductGroupDetail group)
    {
        if (!group.IsManagedInErp)
        {
            if (!string.IsNullOrWhiteSpace(group.Artikelnummer))
            {
                return "Diese Gruppe kommt aus dem Shop-Abzug: der Leitartikel ist noch nicht freigegeben. Solange das so ist, überschreibt der Schlüsselimport ihre Mitglieder weiterhin mit dem Stand aus dem Shop.";
            }

            return "Diese Gruppe kommt aus dem Shop-Abzug. Sie wird übertragen, sobald ein Leitartikel zugeordnet und dieser für den Shop freigegeben ist.";
        }

        if (group.IsComplete)
        {
            return "Diese Gruppe wird in Sage gepflegt und ist vollständig.";
        }

        if (group.UsedOptionCount == 0)
        {
            return "Diese Gruppe wird in Sage gepflegt. Sie wird noch nicht übertragen: es ist keine Optionsachse benannt.";
        }

        if (group.MemberCount == 0)
        {
            return "Diese Gruppe wird in Sage gepflegt. Sie wird noch nicht übertragen: sie hat keine Mitglieder.";
        }

        return "Diese Gruppe wird in Sage gepflegt. Sie wird noch nicht übertragen: "
            + $"{group.IncompleteMemberCount} Mitglied(er) tragen nicht zu jeder Achse einen Optionswert.";
    }
}

using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ProductGroups;

/// <summary>
/// Turns the rows of <c>VW_Shopify_ProductGroups</c> into one
/// <see cref="ProductGroupContainer"/> per group.
/// </summary>
/// <remarks>
/// A group comes down as one row per member of the list. Everything the group is comes along
/// identically on each of those rows, so it is taken once, from the first of them. The option
/// names are read off that first row as well.
///
/// A member with no article data, one that is a variant article and one that is a trading
/// bill of materials are not taken into the group. Each of them is reported as a defect.
/// </remarks>
internal static class ProductGroupAssembler
{
    /// <summary>
    /// The most article numbers named in one defect message before the rest is only counted.
    /// </summary>
    private const int MaxNamedArticles = 5;

    /// <summary>
    /// Assembles one product group from the rows of <c>VW_Shopify_ProductGroups</c>.
    /// </summary>
    /// <param name="rows">
    /// The rows of the view, all belonging to the single group being assembled.
    /// </param>
    /// <param name="variantsByMember">
    /// The article data of every member, keyed by the member's Artikelnummer. A member
    /// without an entry is reported as having no article data.
    /// </param>
    /// <returns>
    /// The assembled group together with its defects.
    /// </returns>
    internal static ProductGroupContainer Assemble(ProductGroup[] rows, IReadOnlyDictionary<string, ProductVariant[]> variantsByMember)
    {
        var head = rows[0];
        var optionNames = ReadOptionNames(head);
        var defects = new List<string>();
        var members = BuildMembers(rows, variantsByMember, defects);

        AddStructuralDefects(head, optionNames, members, rows, defects);

        return new ProductGroupContainer
        {
            Artikelnummer = head.Artikelnummer,
            GroupUId = head.GroupUId,
            Mandant = head.Mandant,
            ShopId = ((ShopifyBaseModel)head).ShopId,
            ShopifyProductId = ((ShopifyBaseModel)head).Id,
            Title = head.Title ?? string.Empty,
            DescriptionHtml = head.DescriptionHtml,
            Vendor = head.Vendor,
            SeoTitle = head.SeoTitle,
            SeoDescription = head.SeoDescription,
            Status = head.Status,
            OptionNames = optionNames,
            Members = members,
            Defects = defects.ToArray()
        };
    }

    /// <summary>
    /// The option axes the head row carries, in order of number, without the empty ones.
    /// </summary>
    private static string[] ReadOptionNames(ProductGroup head)
    {
        var names = new[] { head.Option1Name, head.Option2Name, head.Option3Name };
        return names.Where(name => !string.IsNullOrWhiteSpace(name)).Select(name => name!).ToArray();
    }

    private static ProductGroupMember[] BuildMembers(ProductGroup[] rows, IReadOnlyDictionary<string, ProductVariant[]> variantsByMember, List<string> defects)
    {
        var members = new List<ProductGroupMember>();

        foreach (var row in rows.Where(row => !string.IsNullOrWhiteSpace(row.MemberArtikelnummer)).OrderBy(row => row.MemberSortOrder ?? int.MaxValue).ThenBy(row => row.MemberArtikelnummer, StringComparer.OrdinalIgnoreCase))
        {
            var sku = row.MemberArtikelnummer!;
            if (!variantsByMember.TryGetValue(sku, out var variants) || variants.Length == 0)
            {
                defects.Add($"Für das Mitglied '{sku}' liegen keine Artikeldaten vor. Ohne sie ginge die Variante ohne Preis und Bestand raus.");
                continue;
            }

            if (variants.Any(variant => variant.VariationId != 0))
            {
                defects.Add($"Das Mitglied '{sku}' ist ein Variantenartikel. Ein Artikel mit eigenen Ausprägungen darf nicht Mitglied einer Gruppe sein.");
                continue;
            }

            var columns = variants.First(variant => variant.VariationId == 0);
            if (columns.Stuecklistentyp == 2)
            {
                defects.Add($"Das Mitglied '{sku}' ist eine Handelsstückliste. Sie gehört in die Stücklisten-Strecke und nicht in eine Gruppe.");
                continue;
            }

            members.Add(new ProductGroupMember { GroupRow = row, Variant = columns });
        }

        return members.ToArray();
    }

    private static void AddStructuralDefects(ProductGroup head, string[] optionNames, ProductGroupMember[] members, ProductGroup[] rows, List<string> defects)
    {
        if (optionNames.Length == 0)
        {
            defects.Add("Es ist keine Optionsachse benannt.");
        }

        if (members.Length == 0)
        {
            // Two different things, and they need different repairs. A group whose list holds
            // rows with no members at all is an empty group; one whose list holds members that
            // all failed the article check above is not empty, it is not applicable, and
            // calling it "empty" would point a merchant at the wrong fix.
            var anyMembers = rows.Any(row => !string.IsNullOrWhiteSpace(row.MemberArtikelnummer));
            defects.Add(anyMembers ? $"Kein Mitglied der Gruppe ist übertragbar." : "Sie hat keine Mitglieder.");
            return;
        }

        AddMissingOptionValueDefects(optionNames, members, defects);
        AddDuplicateCombinationDefects(optionNames, members, defects);

        if (members.Where(member => member.Artikelnummer.Equals(head.Artikelnummer, StringComparison.OrdinalIgnoreCase)).ToArray().Length > 0)
        {
            defects.Add($"Der Leitartikel '{head.Artikelnummer}' ist zugleich Mitglied. Er trägt die Produktebene und darf keine eigene Variante werden.");
        }
    }

    private static void AddMissingOptionValueDefects(string[] optionNames, ProductGroupMember[] members, List<string> defects)
    {
        for (var axis = 0; axis < optionNames.Length; axis++)
        {
            var index = axis;
            var incomplete = members.Where(member => string.IsNullOrWhiteSpace(member.OptionValues[index])).Select(member => member.Artikelnummer).ToArray();
            if (incomplete.Length > 0)
            {
                defects.Add($"{incomplete.Length} Mitglied(er) tragen auf der Achse '{optionNames[axis]}' keinen " + $"Optionswert: {Enumerate(incomplete)}.");
            }
        }
    }

    private static void AddDuplicateCombinationDefects(string[] optionNames, ProductGroupMember[] members, List<string> defects)
    {
        foreach (var group in members.GroupBy(member => string.Join(" / ", member.OptionValues.Take(optionNames.Length).Select(value => value ?? string.Empty)), StringComparer.OrdinalIgnoreCase).Where(group => group.Count() > 1).ToArray())
        {
            var duplicates = group.Select(member => member.Artikelnummer).ToArray();
            defects.Add($"Die Optionswert-Kombination '{group.Key}' kommt mehrfach vor: " + $"{Enumerate(duplicates)}. Für Shopify wäre das eine einzige Variante.");
        }
    }

    private static string Enumerate(string[] articleNumbers)
    {
        var shown = string.Join(", ", articleNumbers.Take(MaxNamedArticles));
        return articleNumbers.Length > MaxNamedArticles ? $"{shown} und {articleNumbers.Length - MaxNamedArticles} weitere" : shown;
    }
}

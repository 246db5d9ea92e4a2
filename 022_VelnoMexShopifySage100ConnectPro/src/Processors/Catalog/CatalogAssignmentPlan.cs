/*
 * Builds an immutable plan from an article's catalog assignments. Create keeps the assignments
 * that pass IsPushable and removes duplicates. It then compares them with the already-pushed
 * references to get the withdrawals and the first-time pushes. Callers can read the three
 * collections as properties or unpack them with Deconstruct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog
{
    /// <summary>
    /// Snapshot of what an article's catalog assignments should turn into:
    /// the assignments to push, the previously pushed ones to withdraw, and
    /// the pushed ones that were not pushed before (<see cref="ToRecord"/>).
    /// </summary>
    internal sealed record CatalogAssignmentPlan
    {
        public CatalogAssignmentPlan(
            IReadOnlyList<CatalogArticleRef> ToPush,
            IReadOnlyList<CatalogArticleRef> ToWithdraw,
            IReadOnlySet<CatalogArticleRef> ToRecord)
        {
            this.ToPush = ToPush;
            this.ToWithdraw = ToWithdraw;
            this.ToRecord = ToRecord;
        }
        public IReadOnlyList<CatalogArticleRef> ToPush { get; init; }
        public IReadOnlyList<CatalogArticleRef> ToWithdraw { get; init; }

        /// <summary>
        /// The subset of <see cref="ToPush"/> that has not been pushed yet.
        /// </summary>
        public IReadOnlySet<CatalogArticleRef> ToRecord { get; init; }
        /// <summary>
        /// ToRecord is a subset of ToPush, so leaving it out of this check cannot hide pending
        /// work.
        /// </summary>
        public bool IsEmpty => ToPush.Count == 0 && ToWithdraw.Count == 0;

        /// <summary>
        /// Computes the push/withdraw delta against what this install has
        /// already pushed. Only assignments of catalogs that exist locally,
        /// are enabled, and carry a Shopify target are wanted.
        /// </summary>
        public static CatalogAssignmentPlan Create(
            IReadOnlyCollection<IArticleCatalogAssignment> assignments,
            IReadOnlyDictionary<int, ICatalog> catalogsById,
            IReadOnlyCollection<CatalogArticleRef> alreadyPushed)
        {
            // Distinct uses CatalogArticleRef equality and keeps each reference at its first
            // position, so an article assigned twice to one catalog is pushed once.
            var wanted = assignments
                .Where(assignment => IsPushable(
                    assignment.CatalogId,
                    catalogsById))
                .Select(assignment => new CatalogArticleRef(
                    assignment.CatalogId,
                    assignment.Artikelnummer))
                .Distinct()
                .ToArray();

            var wantedSet = new HashSet<CatalogArticleRef>(wanted);
            // The set also removes duplicates from alreadyPushed, so withdraw never lists a
            // reference twice.
            var pushed = new HashSet<CatalogArticleRef>(alreadyPushed);

            // With already pushed {A,B} and wanted {B,C}: withdraw is {A}, toRecord is {C}, and
            // ToPush is {B,C}. ToPush still contains B, which was pushed before.
            var withdraw = pushed
                .Where(reference => !wantedSet.Contains(reference))
                .ToArray();

            var toRecord = new HashSet<CatalogArticleRef>(
                wanted.Where(reference => !pushed.Contains(reference)));

            return new CatalogAssignmentPlan(wanted, withdraw, toRecord);
        }

        /// <summary>
        /// Exists locally, is enabled and is mapped to a Shopify catalog.
        /// </summary>
        private static bool IsPushable(
            int catalogId,
            IReadOnlyDictionary<int, ICatalog> catalogsById)
        {
            // A catalog missing from the dictionary, disabled, or with a blank or whitespace-only
            // ShopifyCatalogId fails this check. Any references to it that were pushed earlier
            // therefore land in the withdraw list.
            return catalogsById.TryGetValue(catalogId, out var catalog)
                && catalog.Enabled
                && !string.IsNullOrWhiteSpace(catalog.ShopifyCatalogId);
        }

        /// <summary>
        /// The parameters take the property names, so positional unpacking yields push, withdraw,
        /// record in that order.
        /// </summary>
        public void Deconstruct(
            out IReadOnlyList<CatalogArticleRef> ToPush,
            out IReadOnlyList<CatalogArticleRef> ToWithdraw,
            out IReadOnlySet<CatalogArticleRef> ToRecord)
        {
            ToPush = this.ToPush;
            ToWithdraw = this.ToWithdraw;
            ToRecord = this.ToRecord;
        }
    }
}

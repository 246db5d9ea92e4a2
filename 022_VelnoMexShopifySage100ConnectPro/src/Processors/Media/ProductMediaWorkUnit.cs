/*
 * Positional records describe one media update plan as three arrays of entries, and every
 * replacement and problem entry carries an integer TransferKey.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Media;

internal record ProductMediaReplacement(
    int TransferKey,
    string ProductId,
    string FileId,
    string OldMediaId,
    string AltText);

internal record ProductMediaUpdateProblem(
    int TransferKey,
    string Description);

internal record ProductMediaUpdatePlan(
    ProductMediaReplacement[] Replacements,
    ProductMediaAltTextUpdate[] AltTextUpdates,
    ProductMediaUpdateProblem[] Unusable);

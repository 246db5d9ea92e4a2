/*
 * Schema-qualified names of the SC_ stored procedures, grouped by feature into nested static
 * classes for article images, price and discount update queues, and image files.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const
{
    public static class ProcedureNames
    {
        public static class ArticleImages
        {
            /// <summary>
            /// The member name differs from the procedure's name, which lacks the sp prefix the
            /// others use; trace calls by the string value.
            /// </summary>
            public const string ProcessImageUpdateQueue = "[dbo].[SC_updateArticleImageUpdateQueue]";
            public const string PrepareArticleImages = "[dbo].[SC_spPrepareArticleImages]";
        }

        public static class PriceCalculation
        {
            public const string ProcessPriceUpdates = "[dbo].[SC_spProcessArticlePriceUpdateQueue]";
        }

        public static class DiscountCalculation
        {
            public const string ProcessDiscountUpdates = "[dbo].[SC_spProcessArticleDiscountUpdateQueue]";
        }

        public static class ImageFiles
        {
            public const string ProcessImageFiles = "[dbo].[SC_spProcessImageFiles]";
        }
    }
}

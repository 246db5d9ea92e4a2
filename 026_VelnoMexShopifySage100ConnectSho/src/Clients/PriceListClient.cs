/*
 * Sends three price-list mutations over GraphQL: creating a price list for a catalog, adding fixed
 * variant prices to a price list, and deleting fixed prices by variant ID. Each method pairs a
 * constant mutation text with an anonymous variables object whose property names match the
 * mutation's variable names, then returns the typed DTO from the inherited SendMutationAsync. The
 * class keeps no fields of its own, so its methods are tied together only by IDs the caller passes
 * in, such as a price list ID taken from the CreateAsync result.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.PriceList;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;
using System.Threading;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients
{
    public class PriceListClient : BaseClient, IPriceListClient
    {
        public PriceListClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator) : base(client, graphQlResponseValidator)
        {
        }

        /// <summary>
        /// Each input becomes one PriceListPriceInput. The price and the compare-at price both use
        /// the input's single currency code, and compare-at is sent as null when the input has
        /// none.
        /// </summary>
        public async Task<PriceListFixedPricesAddDto> AddFixedPricesAsync(string priceListId, IReadOnlyCollection<PriceListFixedPriceInput> prices, CancellationToken cancellationToken)
        {
            const string query = @"mutation PriceListFixedPricesAdd($priceListId: ID!, $prices: [PriceListPriceInput!]!) {
  priceListFixedPricesAdd(priceListId: $priceListId, prices: $prices) {
    prices {
      variant {
        id
      }
    }
    userErrors {
      field
      message
    }
  }
}";

            var variables = new
            {
                priceListId,
                prices = prices.Select(p => new PriceListPriceInput(
                    p.VariantId,
                    new MoneyInput(p.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture), p.CurrencyCode),
                    p.CompareAtAmount == null ? null : new MoneyInput(p.CompareAtAmount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture), p.CurrencyCode)))
                .ToArray()
            };

            return await SendMutationAsync<PriceListFixedPricesAddDto>(query, variables, cancellationToken);
        }

        public async Task<PriceListFixedPricesDeleteDto> RemoveFixedPricesAsync(string priceListId, IReadOnlyCollection<string> variantIds, CancellationToken cancellationToken)
        {
            // Unlike the add and create mutations, this one also asks for the userErrors code. It
            // returns the variant IDs whose fixed prices were actually deleted.
            const string query = @"mutation PriceListFixedPricesDelete($priceListId: ID!, $variantIds: [ID!]!) {
  priceListFixedPricesDelete(priceListId: $priceListId, variantIds: $variantIds) {
    deletedFixedPriceVariantIds
    userErrors {
      field
      message
      code
    }
  }
}";

            var variables = new
            {
                priceListId,
                variantIds = variantIds.ToArray()
            };

            return await SendMutationAsync<PriceListFixedPricesDeleteDto>(query, variables, cancellationToken);
        }

        public async Task<PriceListCreateDto> CreateAsync(string name, string currency, string catalogId, CancellationToken cancellationToken)
        {

            const string query =
                        @"mutation PriceListCreate($input: PriceListCreateInput!) {
  priceListCreate(input: $input) {
    priceList {
      id
    }
    userErrors {
      field
      message
    }
  }
}";

            // The parent adjustment is a percentage increase of 0, so a price taken from the
            // parent stays unchanged: 100.00 becomes 100.00 × (1 + 0/100) = 100.00.
            var variables = new
            {
                input = new
                {
                    name = name,
                    currency = currency,
                    catalogId = catalogId,
                    parent = new
                    {
                        adjustment = new
                        {
                            type = "PERCENTAGE_INCREASE",
                            value = 0.0
                        }
                    }
                }
            };

            return await SendMutationAsync<PriceListCreateDto>(query, variables, cancellationToken);
        }
    }
}

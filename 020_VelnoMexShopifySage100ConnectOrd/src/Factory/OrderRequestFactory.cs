using VelnoMex.Sage100Connect.OrderService.Model.Sdk.Helpers.Order;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Extension;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Const;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;
using VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Validation;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Factory
{
    internal class OrderRequestFactory
    {
        private const string PickupMethodType = "PICK_UP";
        private const string RetailMethodType = "RETAIL";
        private const int SageNameLength = 50;

        private static readonly HashSet<string> NonDeliveringMethodTypes = new(StringComparer.OrdinalIgnoreCase)
        {
            // A fulfillment order of this method type neither ships nor is collected.
            "NONE",
        };

        private static readonly HashSet<string> TransactionTypes = new(StringComparer.OrdinalIgnoreCase)
        {
            "SALE",
            "CAPTURE",
        };

        private static readonly string[] TranslatedTextKeys =
        [
            "POSITION_DISCOUNT_NOTE",
            "Gutscheine",
            "Rabatt-Summe"
        ];

        private readonly Lazy<PaymentReferenceResolver> _paymentReferenceResolver;
        private readonly Lazy<OrderTotalValidator> _orderTotalValidator;
        private readonly PaymentMethodResolver _paymentMethods;

        public OrderRequestFactory(
          Lazy<PaymentReferenceResolver> paymentReferenceResolver,
          Lazy<OrderTotalValidator> orderTotalValidator,
          IEnumerable<Model.Sdk.Contracts.IPaymentMethodRefiner>? paymentMethodRefiners = null)
        {
            _paymentReferenceResolver = paymentReferenceResolver;
            _orderTotalValidator = orderTotalValidator;
            _paymentMethods = new PaymentMethodResolver(paymentMethodRefiners);
        }

        public OrderRequest CreateOrderRequest(
          short shopId,
          OrderNode orderNode,
          OrderTranslationResolver orderTranslations,
          MediumOfPaymentGatewayResolver? paymentMediums = null)
        {
            var mediums = paymentMediums ?? MediumOfPaymentGatewayResolver.Default;
            var billingAddress = orderNode.BillingAddress ?? orderNode.ShippingAddress;
            if (billingAddress is null)
            {
                // No customer address to derive one from
                throw new InvalidOperationException(
                    $"Order '{orderNode.Name}' ({orderNode.Id}) carries neither a billing nor a shipping " +
                    "address, so no address can be put on the document. Shopify omits the shipping address " +
                    "for an order that ships nothing; omitting both leaves nothing to fall back on.");
            }

            var customerRequest = CreateCustomerRequest(shopId, orderNode, billingAddress);
            var isPickup = IsPickupOrder(orderNode);
            var shippingAddress = ResolveShippingAddress(shopId, orderNode, billingAddress, isPickup);
            var dispatchTypeLabels = orderNode.ShippingLines?.Nodes?.Select(x => x.Title).ToArray() ?? [];
            _paymentReferenceResolver.Value.TryResolve(orderNode.Transactions, out var paymentReference);
            var positions = MapOrderPositions(shopId, orderNode);
            if (positions.IsNullOrEmpty())
            {
                throw new InvalidOperationException($"No positions found for '{orderNode.Name}'");
            }

            var paymentCondition = ResolvePaymentCondition(orderNode, mediums);
            var orderRequest = new OrderRequest
            {
                Customer = customerRequest,
                CurrencyCode = orderNode.CurrencyCode,
                OrderDate = orderNode.CreatedAt ?? DateTime.Today,
                OrderNumber = orderNode.Name,
                ShippingCosts = CreateShippingCosts(orderNode),
                BillingAddress = MapAddress(shopId, billingAddress),
                ShippingAddress = shippingAddress,
                IsPickup = isPickup,
                ShopId = shopId,
                Comment = orderNode.Note,
                Locale = orderNode.Locale,
                OrderId = orderNode.Id,
                IsTaxFreeOrder = orderNode.TaxExempt,
                DispatchTypeLabel = string.Join(", ", dispatchTypeLabels),
                PaymentCondition = paymentCondition.Gateway,
                PaymentMethod = paymentCondition.PaymentMethod,
                ReferenceNumber = orderNode.Name,
                PaymentTransactionId = paymentReference?.TransactionId,
                IsGrossPrice = IsGrossPrice(orderNode),
                Translations = CreateTranslations(orderNode, orderTranslations),
                Vouchers = CreateMediumOfPaymentVouchers(orderNode, mediums),
                Discounts = CreateOrderDiscounts(orderNode, positions),
                Extensions = new Extensions(),
                CustomExtensions = new CustomExtensions()
            };

            (orderRequest.Positions ??= []).AddRange(positions);
            DistributeMetafields(orderNode, orderRequest);
            _orderTotalValidator.Value.Validate(orderNode, orderRequest);
            return orderRequest;
        }

        /// <summary>
        /// Shopify exposes metafields per owning resource - one for the order, one for its customer -
        /// so each set is read from that resource and stored on the document's own extensions.
        /// </summary>
        private static void DistributeMetafields(OrderNode orderNode, OrderRequest orderRequest)
        {
            var orderMetafields = ReadMetafields<OrderMetafields>(orderNode.Metafields);
            var customerMetafields = ReadMetafields<CustomerMetafields>(orderNode.Customer?.Metafields);

            foreach (var extensible in CollectExtensibles(orderRequest))
            {
                extensible.OrderMetafields = orderMetafields;
                extensible.CustomerMetafields = customerMetafields;
            }
        }

        /// <summary>
        /// Every part of the request that can carry a name/value set - the document itself, the customer,
        /// the addresses, the shipping costs, all positions and all surcharges.
        /// </summary>
        private static IEnumerable<Extensible> CollectExtensibles(OrderRequest orderRequest)
        {
            yield return orderRequest;

            if (orderRequest.Customer is not null)
            {
                yield return orderRequest.Customer;
                if (orderRequest.Customer.Address is not null)
                {
                    yield return orderRequest.Customer.Address;
                }
            }

            if (orderRequest.BillingAddress is not null)
            {
                yield return orderRequest.BillingAddress;
            }

            if (orderRequest.ShippingAddress is not null)
            {
                yield return orderRequest.ShippingAddress;
            }

            if (orderRequest.ShippingCosts is not null)
            {
                yield return orderRequest.ShippingCosts;
            }

            foreach (var position in orderRequest.Positions ?? [])
            {
                yield return position;
            }

            foreach (var surcharge in orderRequest.Surcharges ?? [])
            {
                yield return surcharge;
            }
        }

        /// <summary>
        /// Shopify reports metafields as its own nodes, so they are flattened into the name/value
        /// form the request expects - one entry per field, keyed by its qualified key. A field without
        /// a namespace or a key is skipped.
        /// </summary>
        private static T ReadMetafields<T>(MetafieldConnectionDto? connection)
            where T : IDictionary<string, string>, new()
        {
            var result = new T();

            foreach (var field in connection?.Nodes ?? [])
            {
                if (string.IsNullOrWhiteSpace(field.Namespace) || string.IsNullOrWhiteSpace(field.Key))
                {
                    continue;
                }

                result[field.QualifiedKey] = field.Value;
            }

            return result;
        }

        internal OrderPosition[] MapOrderPositions(short shopId, OrderNode orderNode)
        {
            // Shopify models a product bundle as several line items - the storefront sells it as one unit.
            // Line items outside a bundle become positions of their own; each bundle becomes one priced
            // head position built from its components.
            var lineItems = orderNode.LineItems.Nodes;
            List<OrderPosition> result =
            [
                .. lineItems
                    .Where(static li => li.LineItemGroup is null)
                    .Select(li => MapOrderPosition(shopId, orderNode, li)),
                .. lineItems
                    .Where(static li => li.LineItemGroup is not null)
                    .GroupBy(static li => li.LineItemGroup!.Id)
                    .Select(group => MapBundleHeadPosition(shopId, orderNode, group.ToArray()))
            ];

            return [.. result];
        }

        private static string RequireProductId(OrderNode orderNode, string positionId, string title, string? sku, string? productId)
        {
            if (!string.IsNullOrWhiteSpace(productId))
            {
                return productId;
            }

            // Shopify reports no product when the product behind a line item was deleted after the order
            // was placed - and for a line that never had one - so the order cannot be imported as it stands.
            throw new InvalidOperationException(
                $"Order '{orderNode.Name}' ({orderNode.Id}) has a line without a product: position '{positionId}', " +
                $"title '{title}', SKU '{sku}'. Shopify reports no product for a line whose product was deleted " +
                "after the order was placed, and for a line that never had one. Without the product id the " +
                "article cannot be resolved, so the order is not importable as it stands.");
        }

        private OrderPosition MapBundleHeadPosition(
          short shopId, OrderNode orderNode, LineItemNode[] components)
        {
            // Components share the bundle product as their parent, so the head carries it here
            var head = components[0].LineItemGroup!;
            var productId = RequireProductId(orderNode, head.Id, head.Title, head.VariantSku, head.ProductId);
            decimal taxAmount = 0;
            decimal undiscountedTotal = 0;

            foreach (var component in components)
            {
                var componentPrice = ErpPriceCalculator.ComputeLineItemPrice(orderNode, component);
                taxAmount += componentPrice.LineTax;
                undiscountedTotal += componentPrice.UndiscountedLineTotal;
            }

            var quantity = Math.Max(head.Quantity, 1);
            // The unit price is rounded to the scale the ERP uses, and the total is that unit price
            // multiplied by the quantity, so the head adds up the way the ERP computes it.
            var unitPrice = ErpDiscountCalculator.RoundUnitPrice(undiscountedTotal / quantity);

            return new OrderPosition
            {
                ShopId = shopId,
                ProductId = productId,
                Title = head.Title,
                Sku = head.VariantSku,
                PaymentData = "",
                Quantity = head.Quantity,
                TaxAmount = taxAmount,
                TotalAmount = unitPrice * head.Quantity,
                UnitPrice = unitPrice,
                PositionId = head.Id,
                IsGiftCard = components.All(static component => component.IsGiftCard)
            };
        }

        private OrderPosition MapOrderPosition(short shopId, OrderNode orderNode, LineItemNode lineItem)
        {
            var productId = RequireProductId(orderNode, lineItem.Id, lineItem.Name, lineItem.Sku, lineItem.Product?.Id);
            var price = ErpPriceCalculator.ComputeLineItemPrice(orderNode, lineItem);

            // The ERP multiplies a position's UnitPrice by its Quantity itself, so the unit price is sent
            // at the scale it uses and the total is derived from it - otherwise the lines would not add up
            // to the order.
            var unitPrice = ErpDiscountCalculator.RoundUnitPrice(price.UndiscountedUnitPrice);

            return new OrderPosition
            {
                ShopId = shopId,
                ProductId = productId,
                VariantId = lineItem.Variant?.Id,
                Title = lineItem.Name,
                Sku = lineItem.Sku,
                PaymentData = "",
                Quantity = lineItem.Quantity,
                TaxAmount = price.LineTax,
                TotalAmount = unitPrice * lineItem.Quantity,
                UnitPrice = unitPrice,
                PositionId = lineItem.Id,
                IsGiftCard = lineItem.IsGiftCard,
                CustomExtensions = MapCustomAttributes(lineItem),
                VariantUnitPrice = ParseVariantUnitPrice(lineItem)
            };
        }

        private static decimal? ParseVariantUnitPrice(LineItemNode lineItem)
        {
            var text = lineItem.Variant?.Price;
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            return decimal.TryParse(text, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out var value)
                ? value
                : null;
        }

        private static CustomExtensions? MapCustomAttributes(LineItemNode lineItem)
        {
            if (lineItem.CustomAttributes is not { Count: > 0 })
            {
                return null;
            }

            var extensions = new CustomExtensions();
            foreach (var attribute in lineItem.CustomAttributes)
            {
                if (!string.IsNullOrWhiteSpace(attribute.Key) &&
                    !extensions.ContainsKey(attribute.Key))
                {
                    extensions[attribute.Key] = attribute.Value;
                }
            }

            return extensions.Count > 0 ? extensions : null;
        }

        /// <summary>
        /// Sums the line items' discount allocations per benefit, leaving shipping discounts out, and
        /// turns each benefit into a document discount, largest first.
        /// </summary>
        internal OrderDiscounts CreateOrderDiscounts(OrderNode orderNode, OrderPosition[] positions)
        {
            // One deduction per benefit that gave something away, however many lines it touched
            Dictionary<string, decimal> discounts = new(StringComparer.OrdinalIgnoreCase);
            foreach (var lineItem in orderNode.LineItems?.Nodes ?? [])
            {
                foreach (var allocation in lineItem.DiscountAllocations ?? [])
                {
                    if (IsShippingDiscount(allocation))
                    {
                        continue;
                    }

                    var amount = allocation.AllocatedAmountSet.ShopMoney.AmountDecimal;
                    if (amount <= 0)
                    {
                        continue;
                    }

                    var label = ResolveDiscountLabel(allocation);
                    discounts[label] = discounts.GetValueOrDefault(label) + amount;
                }
            }

            // The basis is derived from the positions alone, which carry every discount of the order;
            // the shipping lives in the surcharge, which carries it in its own properties.
            var discountsSum = positions.Sum(static position => position.TotalAmount);
            // Every position is stored at the ERP's scale, so a discount in the same scale keeps the basis
            // it is read against in that scale too
            (string Label, decimal Value)[] orderedDiscounts = discounts
                .Select(static entry => (Label: entry.Key, Value: ErpDiscountCalculator.RoundDiscountAmount(entry.Value)))
                .Where(static entry => entry.Value > 0)
                .OrderByDescending(static entry => entry.Value)
                .ThenBy(static entry => entry.Label, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            var result = new OrderDiscounts();
            foreach (var (label, value) in orderedDiscounts)
            {
                result.Add(new OrderDiscount
                {
                    Value = value,
                    Label = ErpDiscountCalculator.TruncateDiscountLabel(label),
                    // Every deduction reduces the positions' running total in turn, so each basis is read
                    // off that reduced amount rather than off the undiscounted one.
                    Basis = discountsSum,
                    DiscountTypeUid = ErpDiscountCalculator.ComputeDiscountTypeUid(label)
                });
                discountsSum -= value;
            }

            return result;
        }

        /// <summary>
        /// A shipping discount is given away on the shipping lines, not on a position, so it has no
        /// place among the discounts of an ERP document.
        /// </summary>
        private static bool IsShippingDiscount(DiscountAllocationDto allocation)
        {
            return "SHIPPING_LINE".Equals(
                allocation.DiscountApplication?.TargetType,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// What the ERP shows for a benefit: the code it was given with wherever there was one, since
        /// that is what the customer recognises it by; the title otherwise, then the description.
        /// </summary>
        private static string ResolveDiscountLabel(DiscountAllocationDto allocation)
        {
            var application = allocation.DiscountApplication;
            if (application is null)
            {
                return string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(application.Code))
            {
                return application.Code;
            }

            if (!string.IsNullOrWhiteSpace(application.Title))
            {
                return application.Title;
            }

            if (!string.IsNullOrWhiteSpace(application.Description))
            {
                return application.Description;
            }

            return string.Empty;
        }

        private static OrderVouchers CreateMediumOfPaymentVouchers(OrderNode orderNode, MediumOfPaymentGatewayResolver mediums)
        {
            var vouchers = new OrderVouchers();

            // Every successful payment through a medium of payment gateway, such as a gift card, becomes
            // a voucher of its own on the document.
            foreach (var transaction in orderNode.Transactions ?? [])
            {
                if (!IsSuccessfulPayment(transaction) ||
                    !mediums.IsMediumOfPayment(transaction.Gateway))
                {
                    continue;
                }

                var amount = transaction.AmountSet?.ShopMoney.AmountDecimal ?? 0;
                if (amount <= 0)
                {
                    continue;
                }

                vouchers.Add(new OrderVoucher
                {
                    Label = transaction.FormattedGateway ?? transaction.Gateway,
                    // The last part of Shopify's global ID
                    VoucherCode = ExtractNumericId(transaction.Id),
                    Value = amount,
                    Basis = amount,
                    IsMediumOfPayment = true
                });
            }

            return vouchers;
        }

        private ResolvedPaymentCondition ResolvePaymentCondition(OrderNode orderNode, MediumOfPaymentGatewayResolver mediums)
        {
            var successful = (orderNode.Transactions ?? [])
                .Where(IsSuccessfulPayment)
                .Where(transaction => !string.IsNullOrWhiteSpace(transaction.Gateway))
                .ToArray();

            // The first successful payment that is not a medium of payment
            var charged = successful.FirstOrDefault(transaction => !mediums.IsMediumOfPayment(transaction.Gateway));
            if (charged is not null)
            {
                return FromTransaction(charged);
            }

            // Nothing but gift cards, or no attempt at all: the gateway names are all that is left. An order
            // without a single one cannot be imported - an empty payment condition would make the ERP reject
            // the document.
            var charged_name = orderNode.PaymentGatewayNames?.FirstOrDefault(candidate => !mediums.IsMediumOfPayment(candidate));
            if (!string.IsNullOrWhiteSpace(charged_name))
            {
                return new ResolvedPaymentCondition(charged_name, ResolveMethodOfGateway(orderNode, charged_name));
            }

            if (successful.Length != 0)
            {
                // A voucher and no charged payment at all still gets a paying condition, so the document
                // can say how it was paid.
                return FromTransaction(successful[0]);
            }

            var gateway = orderNode.PaymentGatewayNames?.FirstOrDefault();
            if (string.IsNullOrWhiteSpace(gateway))
            {
                throw new InvalidOperationException(
                    $"Order '{orderNode.Name}' carries no payment gateway, so no payment condition can be " +
                    "resolved and the ERP would reject the document.");
            }

            return new ResolvedPaymentCondition(gateway, ResolveMethodOfGateway(orderNode, gateway));
        }

        private ResolvedPaymentCondition FromTransaction(OrderTransaction transaction)
        {
            return new ResolvedPaymentCondition(transaction.Gateway, _paymentMethods.Resolve(transaction));
        }

        /// <summary>
        /// The payment method of a gateway name, taken from the first successful transaction through
        /// that gateway which resolves to one.
        /// </summary>
        private string? ResolveMethodOfGateway(OrderNode orderNode, string gateway)
        {
            return (orderNode.Transactions ?? [])
                .Where(transaction => "SUCCESS".Equals(transaction.Status, StringComparison.OrdinalIgnoreCase))
                .Where(transaction => string.Equals(transaction.Gateway, gateway, StringComparison.OrdinalIgnoreCase))
                .Select(_paymentMethods.Resolve)
                .FirstOrDefault(method => method is not null);
        }

        private static bool IsSuccessfulPayment(OrderTransaction transaction)
        {
            return "SUCCESS".Equals(transaction.Status, StringComparison.OrdinalIgnoreCase) &&
                TransactionTypes.Contains(transaction.Kind ?? string.Empty);
        }

        /// <summary>
        /// Shopify addresses every object in the admin API through a global ID such as
        /// gid://shopify/Order/123 - the ERP works with the plain numeric part alone.
        /// </summary>
        private static string ExtractNumericId(string? globalId)
        {
            if (string.IsNullOrWhiteSpace(globalId))
            {
                return string.Empty;
            }

            var separator = globalId.LastIndexOf('/');
            return separator >= 0 ? globalId[(separator + 1)..] : globalId;
        }

        private static bool IsGrossPrice(OrderNode orderNode)
        {
            return orderNode is not null &&
               orderNode.TaxesIncluded &&
               !orderNode.TaxExempt;
        }

        private static Translations CreateTranslations(OrderNode orderNode, OrderTranslationResolver orderTranslations)
        {
            var translations = new Translations();

            foreach (var key in TranslatedTextKeys)
            {
                var translatedText = orderTranslations.Resolve(key, orderNode.Locale);
                if (!string.IsNullOrWhiteSpace(translatedText))
                {
                    translations.Add(key, translatedText);
                }
            }

            return translations;
        }

        /// <summary>
        /// A pickup order is the collection order created through Shopify's native pickup - as opposed
        /// to a plain logistics order, which is the normal delivery import.
        ///
        /// Shopify's order.shippingAddress is null for a collection order, so a pickup is recognised
        /// from its fulfillment orders instead.
        /// </summary>
        /// <remarks>
        /// Only open fulfillment orders whose delivery method is not NONE are read. The order is a pickup
        /// when at least one of them has the PICK_UP method; it is refused when there are more fulfillment
        /// orders than were read, when collection and shipping are mixed, or when it is collected from
        /// more than one location.
        /// </remarks>
        private static bool IsPickupOrder(OrderNode orderNode)
        {
            var deliveringNodes = DeliveringFulfillmentOrders(orderNode);
            var collectionNodes = deliveringNodes.Where(IsPickupMethod).ToArray();
            if (collectionNodes.Length == 0)
            {
                return false;
            }

            if (orderNode.FulfillmentOrders?.PageInfo?.HasNextPage == true)
            {
                // Fulfillment orders beyond the page read might ship another part of the order
                throw new MissingShippingAddressException(
                    $"Order '{orderNode.Name}' is collected, but has more fulfillment orders than the import " +
                    "reads at once, so it cannot be ruled out that another part of it is shipped.");
            }

            if (collectionNodes.Length < deliveringNodes.Length)
            {
                throw new MissingShippingAddressException(
                    $"Order '{orderNode.Name}' mixes collection and shipping across its fulfillment orders, " +
                    "so it has no single delivery address. Whichever one a document carried, the other part " +
                    "would be taxed as if it had been delivered that way. Split the order in Shopify and " +
                    "import the parts separately.");
            }

            // Collection from different locations leaves the order without a single delivery address
            if (collectionNodes.Select(static node => LocationKey(node.AssignedLocation)).Distinct().Count() > 1)
            {
                throw new MissingShippingAddressException(
                    $"Order '{orderNode.Name}' is collected from more than one location, so it has no single " +
                    "delivery address. Split the order in Shopify and import the parts separately.");
            }

            return true;
        }

        /// <summary>
        /// The open fulfillment orders whose delivery method is not one that neither ships nor is collected.
        /// </summary>
        private static FulfillmentOrder[] DeliveringFulfillmentOrders(OrderNode orderNode)
        {
            return (orderNode.FulfillmentOrders?.Nodes ?? [])
                .Where(static node => node.Status is not null && FulfillmentOrderStates.Open.Contains(node.Status))
                // A fulfillment order without a method type is kept
                .Where(static node => node.DeliveryMethod?.MethodType is null ||
                    !NonDeliveringMethodTypes.Contains(node.DeliveryMethod.MethodType))
                .ToArray();
        }

        private static bool IsPickupMethod(FulfillmentOrder fulfillmentOrder)
        {
            return string.Equals(
                fulfillmentOrder.DeliveryMethod?.MethodType,
                PickupMethodType,
                StringComparison.OrdinalIgnoreCase);
        }

        private static string LocationKey(FulfillmentOrderAssignedLocation? location)
        {
            return string.Join(
                "\u0001",
                location?.Name, location?.Address1, location?.Zip, location?.City, location?.CountryCode);
        }

        private OrderAddress ResolveShippingAddress(
          short shopId, OrderNode orderNode, OrderAddressDto billingAddress, bool isPickup)
        {
            if (isPickup)
            {
                var location = DeliveringFulfillmentOrders(orderNode)
                    .Where(IsPickupMethod)
                    .Select(static node => node.AssignedLocation)
                    .FirstOrDefault(static node => node is not null);
                if (location is null)
                {
                    throw new MissingShippingAddressException(
                        $"Pickup order '{orderNode.Name}' has no assigned location to use as its delivery address.");
                }

                // A collection order is only taken if the location's address carries a country and a city
                if (string.IsNullOrWhiteSpace(location.CountryCode) || string.IsNullOrWhiteSpace(location.City))
                {
                    throw new MissingShippingAddressException(
                        $"Pickup order '{orderNode.Name}' collects from location '{location.Name}', whose address " +
                        "has no country or no city. Complete the location's address in the Shopify admin.");
                }

                return MapPickupLocation(shopId, location, billingAddress);
            }

            if (orderNode.ShippingAddress is not null)
            {
                return MapAddress(shopId, orderNode.ShippingAddress);
            }

            // An order that ships nothing is complete with the billing address alone
            if (IsShippingNothing(orderNode))
            {
                return MapAddress(shopId, billingAddress);
            }

            throw new MissingShippingAddressException(NoShippingAddressMessage(orderNode));
        }

        /// <summary>
        /// An order ships nothing when it has no shipping lines and either consists of gift cards only
        /// or has fulfillment orders of which none delivers.
        /// </summary>
        private static bool IsShippingNothing(OrderNode orderNode)
        {
            if (!orderNode.ShippingLines?.Nodes.IsNullOrEmpty() ?? false)
            {
                // A shipping line next to a null shippingAddress means something was to be shipped
                return false;
            }

            var lineItems = orderNode.LineItems?.Nodes;
            if (!lineItems.IsNullOrEmpty() && lineItems.All(static item => item.IsGiftCard))
            {
                return true;
            }

            return orderNode.FulfillmentOrders?.Nodes?.Count > 0 &&
                DeliveringFulfillmentOrders(orderNode).Length == 0;
        }

        private static string NoShippingAddressMessage(OrderNode orderNode)
        {
            if ((orderNode.FulfillmentOrders?.Nodes?.Count ?? 0) == 0)
            {
                // A store ships at least one line item, which will be a FulfillmentOrder once it is paid
                return $"Order '{orderNode.Name}' has no shipping address, and Shopify returned no fulfillment " +
                    "orders for it - so a collection cannot be told apart from a delivery. The access token " +
                    "is most likely missing 'read_merchant_managed_fulfillment_orders' (or the assigned/third-party " +
                    "equivalent); Shopify filters the list empty instead of reporting an error.";
            }

            // A point of sale order's fulfillment orders carry the RETAIL method type - the lack of an
            // address is not the issue then
            if (DeliveringFulfillmentOrders(orderNode).Any(static node =>
                    string.Equals(node.DeliveryMethod?.MethodType, RetailMethodType, StringComparison.OrdinalIgnoreCase)))
            {
                return $"Order '{orderNode.Name}' is a point of sale order, which the import does not support.";
            }

            return $"Order '{orderNode.Name}' has no shipping address and is not a pickup order.";
        }

        private OrderAddress MapPickupLocation(
          short shopId, FulfillmentOrderAssignedLocation location, OrderAddressDto customer)
        {
            return new OrderAddress
            {
                // The location's name is the company, cut to the fifty characters the ERP accepts
                Company = location.Name.Left(SageNameLength),
                FirstName = customer.FirstName,
                LastName = customer.LastName,
                City = location.City,
                CountryCode = location.CountryCode,
                PostalCode = location.Zip,
                Street = location.Address1,
                HouseNumber = location.Address2,
                ShopId = shopId
            };
        }

        private OrderAddress MapAddress(short shopId, OrderAddressDto address) =>
          new()
          {
              Company = address.Company,
              FirstName = address.FirstName,
              LastName = address.LastName,
              City = address.City,
              Phone = address.Phone,
              CountryCode = address.CountryCodeV2,
              PostalCode = address.Zip,
              Street = address.Address1,
              HouseNumber = address.Address2,
              ShopId = shopId
          };

        private CustomerRequest CreateCustomerRequest(short shopId, OrderNode orderNode, OrderAddressDto address)
        {
            var customer = orderNode.Customer;
            return new CustomerRequest
            {
                ShopId = shopId,
                CustomerId = customer?.Id,
                CustomerGroupId = 1,
                Email = customer?.DefaultEmailAddress?.EmailAddress,
                Locale = customer?.Locale,
                Address = MapAddress(shopId, address)
            };
        }

        private OrderShippingCosts? CreateShippingCosts(OrderNode orderNode)
        {
            var shippingLines = orderNode.ShippingLines?.Nodes;
            if (shippingLines.IsNullOrEmpty())
            {
                return null;
            }

            decimal taxAmount = 0;
            decimal netAmount = 0;
            decimal grossAmount = 0;
            HashSet<decimal> taxRates = [];

            foreach (var shippingLine in shippingLines)
            {
                // A shipping line survives its own removal, which Shopify models as a line marked removed
                if (shippingLine.IsRemoved)
                {
                    continue;
                }

                var linePrice = ErpPriceCalculator.ComputeShippingLinePrice(orderNode, shippingLine);
                if (linePrice.LineGross <= 0)
                {
                    continue;
                }

                grossAmount += linePrice.LineGross;
                netAmount += linePrice.LineNet;
                taxAmount += linePrice.LineTax;

                foreach (var taxLine in shippingLine.TaxLines ?? [])
                {
                    taxRates.Add(taxLine.Rate);
                }
            }

            if (grossAmount <= 0)
            {
                return null;
            }

            return new OrderShippingCosts
            {
                SurchargeName = "Shipping",
                TotalAmount = grossAmount,
                GrossAmount = grossAmount,
                NetAmount = netAmount,
                TaxAmount = taxAmount,
                TaxRate = ResolveShippingTaxRate(orderNode, taxRates)
            };
        }

        /// <summary>
        /// OrderShippingCosts carries exactly one tax rate and the ERP turns that rate into a shipping
        /// surcharge with it, so an order whose shipping lines charge different rates has no honest
        /// representation - pricing them all at one rate would mis-tax the others. An order whose
        /// shipping lines charge no tax at all is not such a case, they contribute nothing to pick a
        /// rate from.
        /// </summary>
        private static decimal ResolveShippingTaxRate(OrderNode orderNode, IReadOnlyCollection<decimal> taxRates)
        {
            var distinctRates = taxRates.Where(static rate => rate > 0).Distinct().ToArray();
            if (distinctRates.Length == 0)
            {
                return 0;
            }

            if (distinctRates.Length == 1)
            {
                return distinctRates[0];
            }

            throw new InvalidOperationException(
                $"Order '{orderNode.Name}' has charged shipping lines with different tax rates " +
                $"('{string.Join(", ", distinctRates)}'); the ERP supports exactly one shipping surcharge.");
        }
    }
}

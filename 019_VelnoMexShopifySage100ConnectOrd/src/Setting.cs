namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine
{
    /// <summary>Ids of the shop settings (SC_Config_Settings.Id) that the order service reads.</summary>
    public static class Setting
    {
        public const int UsePaymentTransactionId = 1;
        public const int UseStateName = 2;
        public const int MapDiscountsToPaymentMethodAccount = 3;
        public const int DefaultCustomerGroup = 4;
        public const int GrossBilling = 5;
        public const int ReplaceOrderNumber = 6;
        public const int UsingEmailAddressForCustomerMatching = 7;
        public const int HomeCountryCode = 8;
    }

    /// <summary>Further setting ids, under the names the processors use.</summary>
    public static class Settings
    {
        public const int POSITION_DISCOUNTS_PRINT_DISCOUNT_INFORMATION = 9;
        public const int GIFT_CARD_ARTICLE_NUMBER = 10;
        public const int SHIPING_COSTS_MAPPING_ID = 11;
        public const int USE_ORDER_ADDRESS_DATA_FOR_EU_FOREIGN_TAXATION = 12;
        public const int DOMESTIC_COUNTRY_CODE = Setting.HomeCountryCode;
    }
}

/*
 * Integer codes for the value type of a config setting (integer, text, boolean and multi-select);
 * no constant here uses the value 3.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const
{
    public static class ConfigSettingTypes
    {
        public const int Integer = 1;
        public const int Text = 2;
        public const int Boolean = 4;
        public const int MultiSelect = 5;
    }
}

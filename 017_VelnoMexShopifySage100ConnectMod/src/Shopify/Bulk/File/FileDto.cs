/*
 * Adds no members; everything it carries comes from BaseDto.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class FileDto : BaseDto
{
    
}

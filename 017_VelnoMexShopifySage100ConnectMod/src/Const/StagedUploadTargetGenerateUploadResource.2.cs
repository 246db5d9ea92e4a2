/*
 * Lists eleven upload resource kinds, each paired with an upper snake-case text in its Description
 * attribute.
 */
using System.ComponentModel;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Const;

/// <summary>
/// Members carry no explicit numbers, so they take 0 to 10 in declaration order; inserting a member
/// mid-list shifts every later value, and Model3d's text is MODEL_3D.
/// </summary>
public enum StagedUploadTargetGenerateUploadResource
{
    [Description("COLLECTION_IMAGE")]
    CollectionImage,
    
    [Description("FILE")]
    File,
    
    [Description("IMAGE")]
    Image,
    
    [Description("MODEL_3D")] 
    Model3d,
    
    [Description("PRODUCT_IMAGE")] 
    ProductImage,
    
    [Description("SHOP_IMAGE")]
    ShopImage,
    
    [Description("VIDEO")] 
    Video,
    
    [Description("BULK_MUTATION_VARIABLES")]
    BulkMutationVariables,

    [Description("RETURN_LABEL")]
    ReturnLabel,
    
    [Description("URL_REDIRECT_IMPORT")]
    UrlRedirectImport,
    
    [Description("DISPUTE_FILE_UPLOAD")]
    DisputeFileUpload,
}

/*
 * Lists the kinds of resource a staged upload can target; StagedUploadInput.Resource holds one,
 * and as members take implicit values from 0 in this order, reordering them changes their numbers.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Const;

public enum StagedUploadTargetGenerateUploadResource
{
    COLLECTION_IMAGE,
    
    DISPUTE_FILE_UPLOAD,
    
    FILE,
    
    IMAGE,
    
    METAFIELD_FILE_UPLOAD,
    
    MODEL_3D,
    
    PRODUCT_IMAGE,
    
    PRODUCT_SUBSCRIPTION_ORDER_SCHEDULING_FEEDBACK_ATTACHMENT,
    
    PRODUCT_VIDEO,
    
    REFUND_ATTACHMENT,
    
    RETURN_ATTACHMENT,
    
    SELLING_PLAN_IMAGE,
    
    SHOP_IMAGE,
    
    URL_REDIRECT_IMPORT,
    
    USER_PROFILE_PHOTO,
    
    VIDEO,

    BULK_MUTATION_VARIABLES
}

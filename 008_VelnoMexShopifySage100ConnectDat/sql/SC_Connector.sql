-- The connector's own tables (SC_*) that the data contexts (008/009), the admin UI (028), the processing (022, 025)
-- and the order service (018, 019, 020) read and write. Run once against the ERP database, after
-- 011_VelnoMexShopifySage100ConnectDat/sql/SC_ChangeDetection.sql; running it again adds only what is missing.
-- The settings rows are written for the shops in SC_Config_Shops: run it again after a shop is added.
SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
GO

IF OBJECT_ID(N'[dbo].[SC_Config_Shops]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_Shops] (
    [ShopId] int NOT NULL PRIMARY KEY,
    [Mandant] int NOT NULL,
    [Label] nvarchar(100) NULL,
    [ApiUrl] nvarchar(200) NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE()
);

IF OBJECT_ID(N'[dbo].[SC_Config_Settings]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_Settings] (
    [ShopId] smallint NOT NULL,
    [Id] int NOT NULL,
    [Group] nvarchar(100) NOT NULL,
    [GroupPosition] int NULL,
    [Category] nvarchar(100) NOT NULL DEFAULT N'',
    [Name] nvarchar(255) NOT NULL,
    [Value] nvarchar(max) NULL,
    [Type] int NOT NULL DEFAULT 2,
    [Description] nvarchar(max) NULL,
    [Source] nvarchar(max) NULL,
    PRIMARY KEY ([ShopId], [Id])
);

-- The settings the code reads, one row per configured shop (settings are per shop); Value = what the code uses when the row is missing.
-- Type: 1 integer, 2 text, 4 boolean. NCHAR(223) = sharp s, NCHAR(252) = u umlaut, so the names match whatever encoding runs the script.
INSERT INTO [dbo].[SC_Config_Settings] ([ShopId], [Id], [Group], [Name], [Value], [Type])
SELECT CAST(s.[ShopId] AS smallint), v.[Id], v.[Group], v.[Name], v.[Value], v.[Type]
FROM [dbo].[SC_Config_Shops] s
CROSS JOIN (VALUES
    (1, N'OrderService', N'UsePaymentTransactionId', N'False', 4),
    (2, N'OrderService', N'UseStateName', N'False', 4),
    (3, N'OrderService', N'MapDiscountsToPaymentMethodAccount', N'', 2),
    (4, N'OrderService', N'DefaultCustomerGroup', N'', 2),
    (5, N'OrderService', N'GrossBilling', N'False', 4),
    (6, N'OrderService', N'ReplaceOrderNumber', N'False', 4),
    (7, N'OrderService', N'UsingEmailAddressForCustomerMatching', N'False', 4),
    (8, N'OrderService', N'HomeCountryCode', N'', 2),
    (9, N'OrderService', N'POSITION_DISCOUNTS_PRINT_DISCOUNT_INFORMATION', N'False', 4),
    (10, N'OrderService', N'GIFT_CARD_ARTICLE_NUMBER', N'', 2),
    (11, N'OrderService', N'SHIPING_COSTS_MAPPING_ID', N'0', 1),
    (12, N'OrderService', N'USE_ORDER_ADDRESS_DATA_FOR_EU_FOREIGN_TAXATION', N'False', 4),
    (14, N'OrderService', N'VoucherItemNo', N'', 2),
    (17, N'OrderService', N'MediumOfPaymentVoucherItemNo', N'', 2),
    (21, N'OrderService', N'TaxExcept', N'', 2),
    (22, N'OrderService', N'TaxModeFree', N'', 2),
    (23, N'OrderService', N'TaxFree', N'False', 4),
    (101, N'Bestellimport', N'Zahlungsstatus', N'paid,authorized,pending', 2),
    (102, N'Bestellimport', N'Fulfillment-Status', N'unfulfilled', 2),
    (103, N'Bestellimport', N'Karenzzeit in Minuten', NULL, 1),
    (104, N'Bestellimport', N'Testbestellungen ausschlie' + NCHAR(223) + N'en', N'True', 4),
    (105, N'Bestellimport', N'ERP-Nummern als Metafields zur' + NCHAR(252) + N'ckschreiben', N'True', 4),
    (106, N'Bestellimport', N'Auszuschlie' + NCHAR(223) + N'ende Tags', NULL, 2),
    (107, N'Bestellimport', N'Freigabe-Tag', NULL, 2),
    (108, N'Bestellimport', N'Nur Freigabe-Tag pr' + NCHAR(252) + N'fen', N'False', 4),
    (109, N'Bestellstatus', N'Storno: R' + NCHAR(252) + N'ckerstattung in Shopify', N'True', 4),
    (110, N'Bestellstatus', N'Storno: Kundenbenachrichtigung', N'False', 4)
) AS v ([Id], [Group], [Name], [Value], [Type])
WHERE NOT EXISTS (
    SELECT 1 FROM [dbo].[SC_Config_Settings] x
    WHERE x.[ShopId] = s.[ShopId]
      AND (x.[Id] = v.[Id] OR (x.[Group] = v.[Group] AND x.[Name] = v.[Name]))
);

IF OBJECT_ID(N'[dbo].[SC_Config_WebUsers]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_WebUsers] (
    [WebUserUId] uniqueidentifier NOT NULL PRIMARY KEY,
    [UserName] nvarchar(256) NOT NULL UNIQUE,
    [LoginType] smallint NOT NULL,
    [Role] smallint NOT NULL,
    [PasswordHash] nvarchar(500) NULL,
    [DisplayName] nvarchar(256) NULL,
    [IsEnabled] bit NOT NULL,
    [FailedLoginCount] int NOT NULL DEFAULT 0,
    [LockedUntil] datetime2 NULL,
    [LastLoginAt] datetime2 NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    [ModifiedAt] datetime2 NULL
);

IF OBJECT_ID(N'[dbo].[SC_Config_ObjectOperations]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_ObjectOperations] (
    [ModelName] varchar(255) NOT NULL,
    [Description] varchar(50) NOT NULL,
    [Priority] int NULL,
    [MaximumWaitTime] int NULL,
    [RetryTime] int NULL,
    [KeyMappingTable] varchar(255) NULL,
    [IsObsolete] bit NOT NULL DEFAULT 0,
    [IsTriggered] bit NOT NULL DEFAULT 0,
    [LanguageDependent] bit NOT NULL DEFAULT 0,
    [Rowversion] rowversion NOT NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    [ModifiedAt] datetime2 NULL,
    PRIMARY KEY ([ModelName], [Description])
);

IF OBJECT_ID(N'[dbo].[SC_Config_PrimaryKeyDefinitions]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_PrimaryKeyDefinitions] (
    [ModelName] varchar(255) NOT NULL PRIMARY KEY,
    [PrimaryKeyOfficeLine] varchar(900) NULL,
    [KeyCacheSize] int NOT NULL DEFAULT 0,
    [KeyCacheTimeout] int NOT NULL DEFAULT 0,
    [SearchCacheSize] int NOT NULL DEFAULT 0,
    [SearchCacheTimeout] int NOT NULL DEFAULT 0
);

IF OBJECT_ID(N'[dbo].[SC_Config_Properties]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_Properties] (
    [ModelName] varchar(50) NOT NULL,
    [PropertyName] varchar(50) NOT NULL,
    [Path] varchar(500) NULL,
    [DataType] varchar(50) NOT NULL,
    [Size] int NOT NULL DEFAULT 0,
    [IsNullable] bit NOT NULL DEFAULT 0,
    [IsKey] bit NOT NULL DEFAULT 0,
    [IsIdentity] bit NOT NULL DEFAULT 0,
    [IsRequired] bit NOT NULL DEFAULT 0,
    [IsObsolete] bit NOT NULL DEFAULT 0,
    [Enabled] bit NOT NULL DEFAULT 1,
    [NoUpdate] bit NOT NULL DEFAULT 0,
    [ShopifyRequired] bit NOT NULL DEFAULT 0,
    [IsTruncationAllowed] bit NOT NULL DEFAULT 0,
    [TransformationProvider] varchar(255) NULL,
    [SourceProvider] varchar(255) NULL,
    [Rowversion] rowversion NOT NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    [ModifiedAt] datetime2 NULL,
    PRIMARY KEY ([ModelName], [PropertyName])
);

IF OBJECT_ID(N'[dbo].[SC_Config_ShopObjectApprovalMappings]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_ShopObjectApprovalMappings] (
    [ModelName] varchar(50) NOT NULL,
    [Mandant] smallint NOT NULL,
    [ShopId] smallint NOT NULL,
    [Table] varchar(255) NULL,
    [Column] varchar(255) NULL,
    [RelationMapping] varchar(100) NOT NULL DEFAULT 'Default',
    PRIMARY KEY ([ModelName], [Mandant], [ShopId])
);

IF OBJECT_ID(N'[dbo].[SC_Config_ShopObjectRelations]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_ShopObjectRelations] (
    [Object] varchar(100) NOT NULL,
    [RelatedTo] varchar(100) NOT NULL,
    [Mappings] varchar(100) NOT NULL DEFAULT 'Default',
    [IsPrimary] bit NOT NULL DEFAULT 0,
    [Identifier] nvarchar(100) NULL,
    [ObjectColumn] varchar(255) NULL,
    [RelatedToColumn] varchar(255) NULL,
    PRIMARY KEY ([Object], [RelatedTo], [Mappings])
);

IF OBJECT_ID(N'[dbo].[SC_Config_SingleSourceMappings]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_SingleSourceMappings] (
    [ModelName] varchar(50) NOT NULL,
    [PropertyName] varchar(50) NOT NULL,
    [TableName] varchar(255) NOT NULL,
    [ColumnName] varchar(255) NOT NULL,
    [DefaultValue] nvarchar(255) NULL,
    [AdditionalPrimaryKeyOfficeLine] varchar(255) NULL,
    PRIMARY KEY ([ModelName], [PropertyName], [TableName], [ColumnName])
);

IF OBJECT_ID(N'[dbo].[SC_Config_AdditionalMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_AdditionalMapping] (
    [Mandant] smallint NOT NULL,
    [ShopId] smallint NOT NULL,
    [ModelName] varchar(50) NOT NULL,
    [OrderField] varchar(100) NOT NULL,
    [UserField] varchar(250) NOT NULL,
    PRIMARY KEY ([Mandant], [ShopId], [ModelName], [OrderField], [UserField])
);

IF OBJECT_ID(N'[dbo].[SC_Config_MetafieldMappings]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_MetafieldMappings] (
    [ModelName] varchar(50) NOT NULL,
    [Namespace] varchar(64) NOT NULL,
    [MetafieldKey] varchar(64) NOT NULL,
    [ValueType] varchar(50) NOT NULL,
    PRIMARY KEY ([ModelName], [Namespace], [MetafieldKey])
);

IF OBJECT_ID(N'[dbo].[SC_Config_CountryOfOriginMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_CountryOfOriginMapping] (
    [SourceValue] nvarchar(50) NOT NULL PRIMARY KEY,
    [CountryCode] varchar(2) NOT NULL
);

IF OBJECT_ID(N'[dbo].[SC_Config_UnitPriceMeasurementMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_UnitPriceMeasurementMapping] (
    [SourceValue] nvarchar(50) NOT NULL PRIMARY KEY,
    [MeasuredUnit] varchar(10) NOT NULL,
    [Factor] decimal(18,4) NOT NULL DEFAULT 1
);

IF OBJECT_ID(N'[dbo].[SC_Config_PriceCalculationMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_PriceCalculationMapping] (
    [Mandant] smallint NOT NULL PRIMARY KEY,
    [PriceListeID] int NOT NULL,
    [CompareAtPriceListeID] int NULL,
    [DiscountListeID] int NULL
);


IF OBJECT_ID(N'[dbo].[SC_Config_CarrierMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_CarrierMapping] (
    [Mandant] smallint NOT NULL,
    [Frachtfuehrer] varchar(50) NOT NULL,
    [Carrier] nvarchar(50) NULL,
    PRIMARY KEY ([Mandant], [Frachtfuehrer])
);

IF OBJECT_ID(N'[dbo].[SC_Config_CountryTaxationMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_CountryTaxationMapping] (
    [ShopId] smallint NOT NULL,
    [CountryCode] varchar(2) NOT NULL,
    [Mandant] smallint NOT NULL,
    [Besteuerungsart] smallint NOT NULL,
    PRIMARY KEY ([ShopId], [CountryCode])
);

IF OBJECT_ID(N'[dbo].[SC_Config_CustomerGroupMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_CustomerGroupMapping] (
    [Mandant] smallint NOT NULL,
    [ShopId] smallint NOT NULL,
    [CustomerGroupId] int NOT NULL,
    [CustomerTemplate] varchar(30) NULL,
    [AccountType] smallint NULL,
    [SummaryAccount] bit NULL,
    [PaymentCondition] varchar(10) NULL,
    [CustomerGroup] varchar(10) NULL,
    [PartialShipment] bit NULL,
    [PriceList] int NULL,
    [FeeFlag] bit NULL,
    [CurrencyCode] varchar(30) NULL,
    PRIMARY KEY ([Mandant], [ShopId], [CustomerGroupId])
);

IF OBJECT_ID(N'[dbo].[SC_Config_DispatchTypeMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_DispatchTypeMapping] (
    [Mandant] smallint NOT NULL,
    [DispatchLabel] nvarchar(255) NULL,
    [Versand] varchar(50) NULL,
    [Lieferbedingung] varchar(50) NULL
);

IF OBJECT_ID(N'[dbo].[SC_Config_LocaleMappings]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_LocaleMappings] (
    [ShopId] smallint NOT NULL,
    [Locale] varchar(5) NOT NULL,
    [Sprache] varchar(2) NOT NULL,
    [Mandant] smallint NOT NULL,
    PRIMARY KEY ([ShopId], [Locale], [Sprache], [Mandant])
);

IF OBJECT_ID(N'[dbo].[SC_Config_OrderAdditionalFieldMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_OrderAdditionalFieldMapping] (
    [Mandant] smallint NOT NULL,
    [ShopId] smallint NOT NULL,
    [TargetModel] varchar(50) NOT NULL,
    [SourceKind] varchar(30) NOT NULL,
    [SourceField] varchar(320) NOT NULL,
    [UserField] varchar(250) NOT NULL,
    [OnError] varchar(10) NULL,
    PRIMARY KEY ([Mandant], [ShopId], [TargetModel], [SourceKind], [SourceField], [UserField])
);

IF OBJECT_ID(N'[dbo].[SC_Config_OrderTranslations]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_OrderTranslations] (
    [ShopId] smallint NOT NULL,
    [TextKey] varchar(50) NOT NULL,
    [Locale] varchar(5) NOT NULL,
    [Text] nvarchar(500) NULL,
    PRIMARY KEY ([ShopId], [TextKey], [Locale])
);

IF OBJECT_ID(N'[dbo].[SC_Config_OrderTypeMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_OrderTypeMapping] (
    [Mandant] smallint NOT NULL,
    [ShopId] smallint NOT NULL,
    [CustomerGroupId] int NULL,
    [LanguageId] smallint NULL,
    [Belegart] varchar(3) NOT NULL,
    UNIQUE ([Mandant], [ShopId], [CustomerGroupId], [LanguageId])
);

IF OBJECT_ID(N'[dbo].[SC_Config_PaymentConditionMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_PaymentConditionMapping] (
    [Mandant] smallint NOT NULL,
    [PaymentCondition] nvarchar(50) NOT NULL,
    [ShopId] smallint NULL,
    [PaymentTermId] int NULL,
    [IstStandard] bit NOT NULL,
    [Zahlungskond] varchar(10) NULL
);

IF OBJECT_ID(N'[dbo].[SC_Config_SurchargeTypeMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_SurchargeTypeMapping] (
    [Mandant] smallint NOT NULL,
    [SurchargeId] smallint NOT NULL,
    [ZuschlagID] int NULL,
    PRIMARY KEY ([Mandant], [SurchargeId])
);

IF OBJECT_ID(N'[dbo].[SC_Config_TaxClassMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_TaxClassMapping] (
    [Mandant] smallint NOT NULL,
    [TaxClassId] smallint NOT NULL,
    [Steuerklasse] smallint NULL,
    PRIMARY KEY ([Mandant], [TaxClassId])
);

IF OBJECT_ID(N'[dbo].[SC_Config_TaxationMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_TaxationMapping] (
    [TaxRate] decimal(18,6) NOT NULL,
    [CountryCode] varchar(2) NOT NULL,
    [Mandant] smallint NOT NULL,
    [Steuerklasse] smallint NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    PRIMARY KEY ([Mandant], [CountryCode], [TaxRate])
);

IF OBJECT_ID(N'[dbo].[SC_Config_VoucherTypeMappings]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_VoucherTypeMappings] (
    [Mandant] smallint NOT NULL,
    [Steuerklasse] smallint NOT NULL,
    [ZuschlagId] int NULL,
    PRIMARY KEY ([Mandant], [Steuerklasse])
);

IF OBJECT_ID(N'[dbo].[SC_Config_MediumOfPaymentGatewayMapping]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_MediumOfPaymentGatewayMapping] (
    [ShopId] smallint NOT NULL,
    [Gateway] nvarchar(100) NOT NULL,
    PRIMARY KEY ([ShopId], [Gateway])
);

IF OBJECT_ID(N'[dbo].[SC_Config_ShopifyCarrier]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_ShopifyCarrier] (
    [Name] nvarchar(50) NOT NULL PRIMARY KEY,
    [Region] nvarchar(50) NULL
);


IF OBJECT_ID(N'[dbo].[SC_Config_Market]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_Market] (
    [MarketId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Mandant] int NOT NULL,
    [ShopId] smallint NOT NULL,
    [MarketKey] varchar(100) NOT NULL,
    [Name] nvarchar(255) NULL,
    [Handle] nvarchar(255) NULL,
    [CountryCodes] varchar(512) NULL,
    [Enabled] bit NOT NULL DEFAULT 0,
    [Origin] varchar(20) NOT NULL DEFAULT 'Local',
    [ShopifyMarketId] varchar(255) NULL,
    [PushedConfigHash] varchar(64) NULL,
    [LastSyncedAt] datetime2 NULL,
    [LastPushedAt] datetime2 NULL
);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE [name] = N'UX_SC_Config_Market_ShopifyMarketId' AND [object_id] = OBJECT_ID(N'[dbo].[SC_Config_Market]'))
CREATE UNIQUE INDEX [UX_SC_Config_Market_ShopifyMarketId] ON [dbo].[SC_Config_Market] ([Mandant], [ShopId], [ShopifyMarketId])
    WHERE [ShopifyMarketId] IS NOT NULL AND [ShopifyMarketId] <> '';

IF OBJECT_ID(N'[dbo].[SC_Config_Catalog]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_Catalog] (
    [CatalogId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Mandant] int NOT NULL,
    [ShopId] smallint NOT NULL,
    [CatalogKey] varchar(100) NOT NULL,
    [MarketId] int NULL,
    [Title] nvarchar(255) NULL,
    [CurrencyCode] varchar(3) NULL,
    [Enabled] bit NOT NULL DEFAULT 0,
    [Origin] varchar(20) NOT NULL DEFAULT 'Local',
    [ShopifyCatalogId] varchar(255) NULL,
    [ShopifyPublicationId] varchar(255) NULL,
    [ShopifyPriceListId] varchar(255) NULL,
    [PushedConfigHash] varchar(64) NULL,
    [LastSyncedAt] datetime2 NULL,
    [LastPushedAt] datetime2 NULL
);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE [name] = N'UX_SC_Config_Catalog_ShopifyCatalogId' AND [object_id] = OBJECT_ID(N'[dbo].[SC_Config_Catalog]'))
CREATE UNIQUE INDEX [UX_SC_Config_Catalog_ShopifyCatalogId] ON [dbo].[SC_Config_Catalog] ([Mandant], [ShopId], [ShopifyCatalogId])
    WHERE [ShopifyCatalogId] IS NOT NULL AND [ShopifyCatalogId] <> '';

IF OBJECT_ID(N'[dbo].[SC_Config_CatalogPriceList]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_CatalogPriceList] (
    [CatalogId] int NOT NULL PRIMARY KEY,
    [ListeID] int NOT NULL
);

IF OBJECT_ID(N'[dbo].[SC_Config_CatalogDiscountList]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_CatalogDiscountList] (
    [CatalogId] int NOT NULL PRIMARY KEY,
    [ListeID] int NOT NULL
);

IF OBJECT_ID(N'[dbo].[SC_Config_ArticleCatalog]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_ArticleCatalog] (
    [Mandant] int NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [CatalogId] int NOT NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    PRIMARY KEY ([Mandant], [Artikelnummer], [AuspraegungId], [CatalogId])
);

IF OBJECT_ID(N'[dbo].[SC_ArticleCatalogPushState]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ArticleCatalogPushState] (
    [Mandant] int NOT NULL,
    [ShopId] smallint NOT NULL,
    [CatalogId] int NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    PRIMARY KEY ([Mandant], [ShopId], [CatalogId], [Artikelnummer])
);

IF OBJECT_ID(N'[dbo].[SC_Config_ProductGroup]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_ProductGroup] (
    [GroupUId] uniqueidentifier NOT NULL DEFAULT NEWID() PRIMARY KEY NONCLUSTERED,
    [Mandant] smallint NOT NULL,
    [ShopId] smallint NOT NULL,
    [Artikelnummer] varchar(255) NULL,
    [ShopifyProductId] varchar(255) NULL,
    [ModifiedAt] datetime2 NULL
);

IF OBJECT_ID(N'[dbo].[SC_Config_ProductGroupMember]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_ProductGroupMember] (
    [GroupUId] uniqueidentifier NOT NULL,
    [Mandant] smallint NOT NULL,
    [ShopId] smallint NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [SortOrder] int NOT NULL,
    PRIMARY KEY ([GroupUId], [Artikelnummer], [AuspraegungId])
);

IF OBJECT_ID(N'[dbo].[SC_Config_ProductGroupOption]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_ProductGroupOption] (
    [GroupUId] uniqueidentifier NOT NULL,
    [OptionPosition] int NOT NULL,
    [OptionName] nvarchar(255) NOT NULL,
    PRIMARY KEY ([GroupUId], [OptionPosition])
);

IF OBJECT_ID(N'[dbo].[SC_Config_ProductGroupOptionValue]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Config_ProductGroupOptionValue] (
    [GroupUId] uniqueidentifier NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [OptionPosition] int NOT NULL,
    [OptionValue] nvarchar(255) NOT NULL,
    PRIMARY KEY ([GroupUId], [Artikelnummer], [AuspraegungId], [OptionPosition])
);

IF OBJECT_ID(N'[dbo].[SC_ArticlePrices]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ArticlePrices] (
    [Mandant] int NOT NULL,
    [ListeID] int NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungID] int NOT NULL,
    [AbMenge] decimal(19,4) NOT NULL,
    [Einzelpreis] decimal(19,4) NULL,
    PRIMARY KEY ([Mandant], [ListeID], [Artikelnummer], [AuspraegungID], [AbMenge])
);

IF OBJECT_ID(N'[dbo].[SC_ArticleDiscounts]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ArticleDiscounts] (
    [Mandant] int NOT NULL,
    [ListeID] int NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungID] int NOT NULL,
    [AbMenge] decimal(19,4) NOT NULL,
    [Rabattsatz] decimal(19,4) NULL,
    PRIMARY KEY ([Mandant], [ListeID], [Artikelnummer], [AuspraegungID], [AbMenge])
);

IF OBJECT_ID(N'[dbo].[SC_ArticlePriceUpdateQueue]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ArticlePriceUpdateQueue] (
    [Mandant] int NOT NULL,
    [ListeId] int NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [AbMenge] decimal(19,4) NOT NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE()
);

IF OBJECT_ID(N'[dbo].[SC_ArticleDiscountUpdateQueue]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ArticleDiscountUpdateQueue] (
    [Mandant] int NOT NULL,
    [ListeId] int NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [AbMenge] decimal(19,4) NOT NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE()
);

-- Filled and read only by the ERP database's procedure SC_updateArticleImageUpdateQueue; columns as the other update queues.
IF OBJECT_ID(N'[dbo].[SC_ArticleImageUpdateQueue]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ArticleImageUpdateQueue] (
    [Mandant] int NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE()
);

IF OBJECT_ID(N'[dbo].[SC_PreCalc_ArticleImages]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PreCalc_ArticleImages] (
    [Mandant] int NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [Quelle] nvarchar(260) NOT NULL,
    [SortOrder] int NULL,
    [UnassignedAt] datetime2 NULL,
    [ShopId] smallint NULL,
    [ShopifyId] varchar(255) NULL,
    PRIMARY KEY ([Mandant], [Artikelnummer], [AuspraegungId], [Quelle])
);

IF OBJECT_ID(N'[dbo].[SC_PreCalc_ImageFiles]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PreCalc_ImageFiles] (
    [Mandant] int NOT NULL,
    [Quelle] nvarchar(260) NOT NULL,
    [FileLastWriteAt] datetime2 NULL,
    [FileLength] bigint NULL,
    [UnassignedAt] datetime2 NULL,
    PRIMARY KEY ([Mandant], [Quelle])
);


IF OBJECT_ID(N'[dbo].[SC_ChangeRequests_BulkMappings]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ChangeRequests_BulkMappings] (
    [ChangeRequestUId] uniqueidentifier NOT NULL,
    [ShopId] smallint NOT NULL,
    [BulkId] varchar(255) NOT NULL,
    [ProcessingState] smallint NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([BulkId], [ChangeRequestUId])
);

IF OBJECT_ID(N'[dbo].[SC_OrderImportErrors]', N'U') IS NULL
CREATE TABLE [dbo].[SC_OrderImportErrors] (
    [OrderImportErrorUId] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [ShopId] smallint NOT NULL,
    [ShopifyOrderId] nvarchar(100) NOT NULL,
    [OrderName] nvarchar(50) NULL,
    [FailedStep] nvarchar(400) NOT NULL,
    [Details] nvarchar(max) NULL,
    [AttemptCount] int NOT NULL,
    [FirstSeenAt] datetime2 NOT NULL,
    [LastSeenAt] datetime2 NOT NULL,
    PRIMARY KEY ([ShopId], [ShopifyOrderId])
);

IF OBJECT_ID(N'[dbo].[SC_ProcessingErrors]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ProcessingErrors] (
    [ProcessingErrorUId] uniqueidentifier NOT NULL PRIMARY KEY NONCLUSTERED,
    [ModelName] varchar(255) NOT NULL,
    [ShopId] smallint NULL,
    [ErpPrimaryKey] nvarchar(200) NOT NULL,
    [ShopifyId] varchar(255) NULL,
    [BulkId] varchar(255) NULL,
    [BulkOrderId] int NOT NULL,
    [ErrorType] int NOT NULL,
    [OperationType] int NOT NULL,
    [Message] nvarchar(max) NULL,
    [Retries] int NOT NULL,
    [LastRetry] datetime2 NULL,
    [CreatedAt] datetime2 NULL
);

IF OBJECT_ID(N'[dbo].[SC_Queue_ManualJobs]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Queue_ManualJobs] (
    [JobUId] uniqueidentifier NOT NULL DEFAULT NEWID() PRIMARY KEY NONCLUSTERED,
    [JobKind] varchar(100) NOT NULL,
    [ModelName] varchar(255) NULL,
    [ShopId] smallint NULL,
    [ProcessingState] smallint NOT NULL,
    [RequestedBy] nvarchar(256) NOT NULL,
    [RequestedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    [StartedAt] datetime2 NULL,
    [FinishedAt] datetime2 NULL,
    [AffectedRows] int NULL,
    [Message] nvarchar(max) NULL
);

IF OBJECT_ID(N'[dbo].[SC_Queue_OrderShipmentUpdates]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Queue_OrderShipmentUpdates] (
    [OrderShipmentUId] uniqueidentifier NOT NULL,
    [ShopId] smallint NOT NULL,
    [OrderId] varchar(255) NULL,
    [OrderPositionId] varchar(255) NULL,
    [Quantity] int NOT NULL,
    [TrackingCode] nvarchar(255) NULL,
    [ShipmentTime] datetime2 NOT NULL,
    [DispatchTypeLabel] nvarchar(255) NULL,
    [ProcessingState] smallint NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY NONCLUSTERED ([ShopId], [OrderShipmentUId])
);

IF OBJECT_ID(N'[dbo].[SC_Queue_OrderStatusUpdates]', N'U') IS NULL
CREATE TABLE [dbo].[SC_Queue_OrderStatusUpdates] (
    [OrderStatusUId] uniqueidentifier NOT NULL DEFAULT NEWID(),
    [ShopId] smallint NOT NULL,
    [OrderId] varchar(255) NOT NULL,
    [StatusType] smallint NOT NULL,
    [OrderPositionId] varchar(255) NULL,
    [Quantity] int NULL,
    [RefundAmount] decimal(19, 4) NULL,
    [DeliveryDocId] varchar(255) NULL,
    [TrackingCompany] nvarchar(255) NULL,
    [TrackingCode] nvarchar(255) NULL,
    [TrackingUrl] nvarchar(2048) NULL,
    [Reason] nvarchar(max) NULL,
    [ProcessingState] smallint NOT NULL DEFAULT 0,
    [Attempts] int NOT NULL DEFAULT 0,
    [LastAttemptAt] datetime2 NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    PRIMARY KEY NONCLUSTERED ([ShopId], [OrderStatusUId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_Product]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_Product] (
    [Mandant] smallint NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [Artikelnummer], [AuspraegungId], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_ProductVariant]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_ProductVariant] (
    [Mandant] smallint NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [Artikelnummer], [AuspraegungId], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_InventoryItem]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_InventoryItem] (
    [Mandant] smallint NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [Artikelnummer], [AuspraegungId], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_Bundle]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_Bundle] (
    [Mandant] smallint NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [Artikelnummer], [AuspraegungId], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_ProductGroup]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_ProductGroup] (
    [Mandant] smallint NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [GroupUId] uniqueidentifier NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    PRIMARY KEY ([Mandant], [Artikelnummer], [AuspraegungId], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_ProductMedia]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_ProductMedia] (
    [Mandant] smallint NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [Quelle] nvarchar(260) NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [ProductId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY NONCLUSTERED ([Mandant], [Artikelnummer], [AuspraegungId], [Quelle], [ShopId], [ShopifyId], [ProductId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_ProductMetafield]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_ProductMetafield] (
    [Mandant] smallint NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [Artikelnummer], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_ProductVariantMetafield]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_ProductVariantMetafield] (
    [Mandant] smallint NOT NULL,
    [Artikelnummer] varchar(255) NOT NULL,
    [AuspraegungId] int NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [Artikelnummer], [AuspraegungId], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_Location]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_Location] (
    [Mandant] smallint NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_SmlCategory]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_SmlCategory] (
    [Mandant] smallint NOT NULL,
    [Klasse] varchar(255) NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [Klasse], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_SmlCharacteristic]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_SmlCharacteristic] (
    [Mandant] smallint NOT NULL,
    [MerkmalID] int NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [MerkmalID], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_SmlValue]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_SmlValue] (
    [Mandant] smallint NOT NULL,
    [MerkmalID] int NOT NULL,
    [Auspraegung] varchar(255) NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [MerkmalID], [Auspraegung], [ShopId], [ShopifyId])
);

IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_SmlProductAssignment]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_SmlProductAssignment] (
    [Mandant] smallint NOT NULL,
    [Zuordnung] varchar(255) NOT NULL,
    [ShopId] smallint NOT NULL,
    [ShopifyId] varchar(255) NOT NULL,
    [CreatedAt] datetime2 NOT NULL,
    PRIMARY KEY ([Mandant], [Zuordnung], [ShopId], [ShopifyId])
);


IF OBJECT_ID(N'[dbo].[SC_PrimaryKeys_Customer]', N'U') IS NULL
CREATE TABLE [dbo].[SC_PrimaryKeys_Customer] (
    [ShopifyId] varchar(255) NOT NULL,
    [Shopid] smallint NOT NULL,
    [Kto] varchar(20) NOT NULL,
    [Mandant] smallint NOT NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    PRIMARY KEY ([ShopifyId], [Shopid], [Mandant])
);

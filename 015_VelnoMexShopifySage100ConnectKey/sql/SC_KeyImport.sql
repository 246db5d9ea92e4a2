-- Tables of the key import (015) that an extension's key import job uses. Run once against the ERP database;
-- the procedure SC_spPrepareKeyImportCandidates that fills SC_KeyImportCandidates belongs to the ERP database.

IF OBJECT_ID(N'[dbo].[SC_KeyImportStage]', N'U') IS NULL
CREATE TABLE [dbo].[SC_KeyImportStage] (
    [ShopId] smallint NOT NULL,
    [VariantId] varchar(255) NOT NULL,
    [ProductId] varchar(255) NOT NULL,
    [InventoryItemId] varchar(255) NULL,
    [Sku] nvarchar(255) NULL,
    [Option1Name] nvarchar(255) NULL,
    [Option1Value] nvarchar(255) NULL,
    [Option2Name] nvarchar(255) NULL,
    [Option2Value] nvarchar(255) NULL,
    [Option3Name] nvarchar(255) NULL,
    [Option3Value] nvarchar(255) NULL,
    [OptionCount] int NOT NULL
);

IF OBJECT_ID(N'[dbo].[SC_KeyImportCandidates]', N'U') IS NULL
CREATE TABLE [dbo].[SC_KeyImportCandidates] (
    [ShopId] smallint NOT NULL,
    [Mandant] smallint NULL,
    [VariantId] varchar(255) NOT NULL,
    [ProductId] varchar(255) NOT NULL,
    [InventoryItemId] varchar(255) NULL,
    [Sku] nvarchar(255) NULL,
    [Artikelnummer] varchar(255) NULL,
    [AuspraegungId] int NULL,
    [Option1Name] nvarchar(255) NULL,
    [Option1Value] nvarchar(255) NULL,
    [Option2Name] nvarchar(255) NULL,
    [Option2Value] nvarchar(255) NULL,
    [Option3Name] nvarchar(255) NULL,
    [Option3Value] nvarchar(255) NULL,
    [IsBundle] bit NOT NULL,
    [IsGroupMember] bit NOT NULL,
    [GroupRejectReason] varchar(100) NULL,
    [Reason] varchar(100) NULL,
    [Detail] nvarchar(max) NULL
);

IF OBJECT_ID(N'[dbo].[SC_KeyImportConflicts]', N'U') IS NULL
CREATE TABLE [dbo].[SC_KeyImportConflicts] (
    [ShopId] smallint NOT NULL,
    [Mandant] smallint NULL,
    [VariantId] varchar(255) NULL,
    [ProductId] varchar(255) NULL,
    [Sku] nvarchar(255) NULL,
    [Artikelnummer] varchar(255) NULL,
    [AuspraegungId] int NULL,
    [Reason] varchar(100) NOT NULL,
    [Detail] nvarchar(max) NULL,
    [DetectedAt] datetime2 NOT NULL
);

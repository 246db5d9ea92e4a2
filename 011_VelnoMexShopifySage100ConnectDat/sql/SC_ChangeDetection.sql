-- Tables that the SQL change detection (011) reads and writes. Run once against the ERP database.
-- Database and table change tracking is switched on by the connector itself at start.

IF OBJECT_ID(N'[dbo].[SC_ChangeTracking]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ChangeTracking] (
    [ModelName] varchar(255) NOT NULL PRIMARY KEY,
    [LastChangeTrackingVersion] bigint NOT NULL DEFAULT 0,
    [TargetChangeTrackingVersion] bigint NOT NULL DEFAULT 0,
    [ProcessingState] smallint NOT NULL DEFAULT 0,
    [ProcessingDescription] varchar(max) NULL,
    [LastChangeDetectedAt] datetime2 NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    [ModifiedAt] datetime2 NULL
);

IF OBJECT_ID(N'[dbo].[SC_ChangeTrackingDefinition]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ChangeTrackingDefinition] (
    [ModelName] varchar(255) NOT NULL PRIMARY KEY,
    [ChangeTrackingSetupState] smallint NOT NULL DEFAULT 0,
    [ChangeTrackingSetupDescription] varchar(max) NULL,
    [RootModelName] varchar(255) NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE(),
    [ModifiedAt] datetime2 NULL
);

IF OBJECT_ID(N'[dbo].[SC_ChangeRequests]', N'U') IS NULL
CREATE TABLE [dbo].[SC_ChangeRequests] (
    [Guid] uniqueidentifier NOT NULL DEFAULT NEWID() PRIMARY KEY NONCLUSTERED,
    [ModelName] varchar(255) NOT NULL,
    [ShopId] smallint NOT NULL,
    [Erp1] varchar(900) NULL, [Erp2] varchar(900) NULL, [Erp3] varchar(900) NULL, [Erp4] varchar(900) NULL, [Erp5] varchar(900) NULL,
    [Erp6] varchar(900) NULL, [Erp7] varchar(900) NULL, [Erp8] varchar(900) NULL, [Erp9] varchar(900) NULL, [Erp10] varchar(900) NULL,
    [ErpKeyColumns] varchar(900) NULL,
    [ProcessingPriority] int NOT NULL DEFAULT 0,
    [Source] int NOT NULL DEFAULT 0,
    [ProcessingState] smallint NOT NULL DEFAULT 0,
    [OperationType] int NULL,
    [BulkId] varchar(255) NULL,
    [BulkOrder] int NULL,
    [BatchUId] uniqueidentifier NULL,
    [ShopifyId] varchar(255) NULL,
    [Retries] int NULL,
    [NextAttemptAt] datetime2 NULL,
    [WaitingForParentModel] varchar(255) NULL,
    [CreatedAt] datetime2 NOT NULL DEFAULT GETDATE()
);

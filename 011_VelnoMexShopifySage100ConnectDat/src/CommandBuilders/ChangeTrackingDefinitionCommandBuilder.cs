/*
 * Builds the SqlCommands for SC_ChangeTrackingDefinition, which holds one setup record per
 * ModelName: a setup state, a description and an optional root model name. The commands cover an
 * existence check, insert, delete, reading all definitions or one, and updating either the setup
 * state or the root model. Every command except the full listing filters on ModelName. Commands
 * are returned unexecuted for the caller to run. A new definition starts as Pending; the update
 * commands later move it on and stamp ModifiedAt on the server.
 */
using System;
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.CommandBuilders;

public static class ChangeTrackingDefinitionCommandBuilder
{
    /// <summary>
    /// Only ModelName is selected, because a returned row is enough to show that the definition
    /// exists.
    /// </summary>
    private const string ChangeTrackingDefinitionExistsCommand =
        "SELECT [ModelName] " +
        "FROM [dbo].[SC_ChangeTrackingDefinition] " +
        "WHERE [ModelName] = @ModelName";

    /// <summary>
    /// ModifiedAt is not set on insert; only the two update commands write it.
    /// </summary>
    private const string InsertChangeTrackingDefinitionCommand =
        "INSERT INTO [dbo].[SC_ChangeTrackingDefinition] (ModelName, ChangeTrackingSetupState, ChangeTrackingSetupDescription, RootModelName, CreatedAt) " +
        "VALUES (@ModelName, @ChangeTrackingSetupState, @ChangeTrackingSetupDescription, @RootModelName, @CreatedAt)";

    private const string DeleteChangeTrackingDefinitionCommand =
        "DELETE FROM [dbo].[SC_ChangeTrackingDefinition] " +
        "WHERE [ModelName] = @ModelName";

    private const string ChangeTrackingDefinitionsCommand =
        "SELECT [ModelName], [ChangeTrackingSetupState], [ChangeTrackingSetupDescription], [RootModelName] " +
        "FROM [dbo].[SC_ChangeTrackingDefinition]";

    private const string ChangeTrackingDefinitionByModelNameCommand =
        "SELECT [ModelName], [ChangeTrackingSetupState], [ChangeTrackingSetupDescription], [RootModelName] " +
        "FROM [dbo].[SC_ChangeTrackingDefinition] " +
        "WHERE [ModelName] = @ModelName";

    private const string UpdateChangeTrackingDefinitionSetupStateCommand =
        "UPDATE [dbo].[SC_ChangeTrackingDefinition] " +
        "SET [ChangeTrackingSetupState] = @ChangeTrackingSetupState " +
        ",[ChangeTrackingSetupDescription] = @ChangeTrackingSetupDescription " +
        ",[ModifiedAt] = GETDATE() " +
        "WHERE [ModelName] = @ModelName";

    private const string UpdateChangeTrackingDefinitionRootModelCommand =
        "UPDATE [dbo].[SC_ChangeTrackingDefinition] " +
        "SET [RootModelName] = @RootModelName " +
        ",[ModifiedAt] = GETDATE() " +
        "WHERE [ModelName] = @ModelName";

    internal static SqlCommand ChangeTrackingDefinitionExists(string modelName)
    {
        var command = new SqlCommand(ChangeTrackingDefinitionExistsCommand);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        // A null model name is bound as an empty string rather than as SQL NULL.
        modelNameParam.Value = modelName ?? string.Empty;

        return command;
    }

    /// <summary>
    /// Every new definition is inserted with state Pending and description "Pending", whatever its
    /// later setup outcome. The state is moved on afterwards through
    /// GetUpdateChangeTrackingDefinitionSetupStateCommand.
    /// </summary>
    internal static SqlCommand InsertChangeTrackingDefinition(string modelName, string? rootModelName)
    {
        var command = new SqlCommand(InsertChangeTrackingDefinitionCommand);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = ConversionHelper.ToString(modelName);

        var changeTrackingSetupStateParam = command.Parameters.Add("@ChangeTrackingSetupState", SqlDbType.SmallInt);
        changeTrackingSetupStateParam.Value = ConversionHelper.ToInt16(ChangeTrackingSetupState.Pending);

        var changeTrackingSetupDescriptionParam = command.Parameters.Add("@ChangeTrackingSetupDescription", SqlDbType.VarChar);
        changeTrackingSetupDescriptionParam.Value = ConversionHelper.ToString("Pending");

        var rootModelNameParam = command.Parameters.Add("@RootModelName", SqlDbType.VarChar);
        // A null or empty root model name is stored as SQL NULL, so a model without a root has no
        // value rather than an empty string.
        rootModelNameParam.Value = string.IsNullOrEmpty(rootModelName) ? DBNull.Value : (object)ConversionHelper.ToString(rootModelName);

        var createdAtParam = command.Parameters.Add("@CreatedAt", SqlDbType.DateTime2);
        // CreatedAt comes from this process's local clock, not from the server.
        createdAtParam.Value = ConversionHelper.ToDateTime(DateTime.Now);

        return command;
    }

    /// <summary>
    /// Deletes only the definition row. SC_ChangeTracking rows with the same ModelName are not
    /// touched by this command.
    /// </summary>
    internal static SqlCommand GetDeleteChangeTrackingDefinitionCommand(string modelName)
    {
        var command = new SqlCommand(DeleteChangeTrackingDefinitionCommand);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = ConversionHelper.ToString(modelName);

        return command;
    }

    /// <summary>
    /// The only public builder here; it returns every definition with no filter.
    /// </summary>
    public static SqlCommand GetChangeTrackingDefinitionsCommand()
    {
        return new SqlCommand(ChangeTrackingDefinitionsCommand);
    }

    internal static SqlCommand GetChangeTrackingDefinitionCommand(string modelName)
    {
        var command = new SqlCommand(ChangeTrackingDefinitionByModelNameCommand);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = ConversionHelper.ToString(modelName);

        return command;
    }

    /// <summary>
    /// The enum is written as its 16-bit number for the SmallInt column, and the description
    /// replaces the stored one in the same statement.
    /// </summary>
    internal static SqlCommand GetUpdateChangeTrackingDefinitionSetupStateCommand(string modelName, ChangeTrackingSetupState changeTrackingSetupState, string description)
    {
        var command = new SqlCommand(UpdateChangeTrackingDefinitionSetupStateCommand);

        var changeTrackingSetupStateParam = command.Parameters.Add("@ChangeTrackingSetupState", SqlDbType.SmallInt);
        changeTrackingSetupStateParam.Value = DBConversionHelper.ToInt16(changeTrackingSetupState);

        var changeTrackingSetupDescriptionParam = command.Parameters.Add("@ChangeTrackingSetupDescription", SqlDbType.VarChar);
        changeTrackingSetupDescriptionParam.Value = DBConversionHelper.ToString(description);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = DBConversionHelper.ToString(modelName);

        return command;
    }

    /// <summary>
    /// Unlike the insert, this path does not turn an empty root model name into NULL; the value
    /// goes through DBConversionHelper.ToString as given.
    /// </summary>
    internal static SqlCommand GetUpdateChangeTrackingDefinitionRootModelCommand(string modelName, string rootModelName)
    {
        var command = new SqlCommand(UpdateChangeTrackingDefinitionRootModelCommand);

        var rootModelNameParam = command.Parameters.Add("@RootModelName", SqlDbType.VarChar);
        rootModelNameParam.Value = DBConversionHelper.ToString(rootModelName);

        var modelNameParam = command.Parameters.Add("@ModelName", SqlDbType.VarChar);
        modelNameParam.Value = DBConversionHelper.ToString(modelName);

        return command;
    }
}

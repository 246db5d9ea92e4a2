using System.Data;
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using Microsoft.Data.SqlClient;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;

/// <summary>
///     Represents the class <c>ObjectPropertyCommandBuilder</c> that implements the Command Builder pattern for SQL
///     Commands.
/// </summary>
public static class ObjectPropertyCommandBuilder
{
    /// <summary>
    ///     Defines the SQL command <c>getPropertyList</c> that instructs the Database to return a list
    ///     of <c>ModelProperty</c> that should be supported
    ///     by the Data Area.
    /// </summary>
    private const string GetPropertyCommand =
        "SELECT * FROM [dbo].[SC_Config_Properties] WITH(READUNCOMMITTED) WHERE [IsObsolete] = 0";

    /// <summary>
    ///     Defines the SQL command <c>getModelPropertyList</c> that instructs the Database to return a list
    ///     of <c>ModelProperty</c> that should be supported for a given ModelName.
    /// </summary>
    private const string GetModelPropertyCommand =
        "SELECT * FROM [dbo].[SC_Config_Properties] WITH(READUNCOMMITTED) WHERE [ModelName] = @ModelName AND [IsObsolete] = 0";

    /// <summary>
    ///     Represents the command text that can be used to update
    ///     <c>SourceProvider</c> and <c>TransformationProvider</c> on <c>ModelProperty</c>.
    /// </summary>
    private const string GetSavePropertyCommandText =
        "UPDATE [dbo].[SC_Config_Properties] SET [SourceProvider] = @SourceProvider, [TransformationProvider] = @TransformationProvider WHERE [dbo].[SC_Config_Properties].[ModelName] = @ModelName AND [dbo].[SC_Config_Properties].[PropertyName] = @PropertyName";

    /// <summary>
    ///     Returns the command text that reads the list of <c>ModelProperty</c> used to create <c>ModelProperties</c>
    /// </summary>
    public static string GetPropertyList()
    {
        return GetPropertyCommand;
    }

    /// <summary>
    ///     Returns the command text that reads the list of <c>ModelProperty</c> by Model Name used to create
    ///     <c>ModelProperties</c>
    /// </summary>
    public static string GetModelPropertyList()
    {
        return GetModelPropertyCommand;
    }

    /// <summary>
    ///     Returns an <c>SqlCommand</c> that reads the list of <c>ModelProperty</c> for a model name.
    /// </summary>
    public static SqlCommand GetModelPropertyListCommand(string modelName)
    {
        var command = new SqlCommand(GetModelPropertyCommand);
        command.Parameters.Add(new SqlParameter("@ModelName", SqlDbType.VarChar) { Value = modelName });
        return command;
    }

    ///<summary>
    ///     Returns the command text that can be used to update, and optionally insert, a given
    ///     <c>ModelProperty</c>
    ///</summary>
    private static string GetUpdatePropertiesMappingCommandString(bool insertNotExistingItems)
    {
        var returnValue = new StringBuilder();

        if (insertNotExistingItems)
        {
            returnValue.Append("IF 0 = (SELECT COUNT(0) FROM ");
            returnValue.Append("[dbo].[SC_Config_Properties]");
            returnValue.Append(" WITH(READUNCOMMITTED)");
            returnValue.Append(" WHERE ModelName = @ModelName AND PropertyName = @PropertyName)");
            returnValue.Append(" BEGIN ");
            returnValue.Append(GetInsertPropertiesMappingCommand());
            returnValue.Append(" END ");
            returnValue.Append(" ELSE ");
            returnValue.Append(" BEGIN ");
        }

        returnValue.Append(GetUpdatePropertiesMappingCommand());

        if (insertNotExistingItems)
        {
            returnValue.Append(" END ");
        }

        return returnValue.ToString();
    }

    private static string GetUpdatePropertiesMappingCommand()
    {
        return
            " UPDATE [dbo].[SC_Config_Properties] SET DataType = @DataType, Size = @Size, Path = @Path, IsNullable = @IsNullable, IsRequired = @IsRequired, IsObsolete = @IsObsolete, ModifiedAt = @ModifiedAt WHERE ModelName = @ModelName AND PropertyName = @PropertyName;";
    }

    private static string GetInsertPropertiesMappingCommand()
    {
        return
            " INSERT INTO [dbo].[SC_Config_Properties] (ModelName, PropertyName, Path, DataType, Size, IsNullable, IsRequired, IsObsolete, CreatedAt, ModifiedAt) VALUES (@ModelName, @PropertyName, @Path, @DataType, @Size, @IsNullable, @IsRequired, @IsObsolete, @CreatedAt, @ModifiedAt);";
    }

    /// <summary>
    ///     Create a new <c>SqlCommand</c> to update or insert <c>ModelProperties</c>.
    /// </summary>
    public static SqlCommand GetUpdatePropertiesMappingCommand(ModelProperty propertyDescriptionItem,
        bool insertNotExistingItems)
    {
        var sqlCommand = new SqlCommand(GetUpdatePropertiesMappingCommandString(insertNotExistingItems));
        sqlCommand.Parameters.Add("@ModelName", SqlDbType.VarChar, 50).Value = propertyDescriptionItem.ModelName;
        sqlCommand.Parameters.Add("@PropertyName", SqlDbType.VarChar, 50).Value =
            propertyDescriptionItem.PropertyName;
        sqlCommand.Parameters.Add("@Path", SqlDbType.VarChar, 500).Value = propertyDescriptionItem.PropertyName;
        sqlCommand.Parameters.Add("@DataType", SqlDbType.VarChar, 50).Value = propertyDescriptionItem.DataType.FullName;

        sqlCommand.Parameters.Add("@Size", SqlDbType.Int).Value = 0;
        sqlCommand.Parameters.Add("@IsNullable", SqlDbType.Bit).Value = propertyDescriptionItem.IsNullable;
        sqlCommand.Parameters.Add("@IsKey", SqlDbType.Bit).Value = false;
        sqlCommand.Parameters.Add("@IsIdentity", SqlDbType.Bit).Value = false;
        sqlCommand.Parameters.Add("@IsRequired", SqlDbType.Bit).Value = propertyDescriptionItem.IsRequired;
        sqlCommand.Parameters.Add("@IsObsolete", SqlDbType.Bit).Value = 0;
        sqlCommand.Parameters.Add("@CreatedAt", SqlDbType.DateTime2, 7).Value = DateTime.Now;
        sqlCommand.Parameters.Add("@ModifiedAt", SqlDbType.DateTime2, 7).Value = DateTime.Now;

        return sqlCommand;
    }
}

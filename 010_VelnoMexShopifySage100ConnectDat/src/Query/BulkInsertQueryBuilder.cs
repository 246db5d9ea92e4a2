namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Query;

/// <summary>
/// Inserts all models into the model's table; Dapper runs the statement once for each model.
/// </summary>
public class BulkInsertQueryBuilder<TModel>(TModel[] models, string beginEscapeChar, string endEscapeChar)
    : BaseQueryBuilder<TModel>(beginEscapeChar, endEscapeChar)
    where TModel : class
{
    public BulkInsertQueryBuilder<TModel> InsertAll()
    {
        AppendInsertOfAllColumns(EscapeString(TableName), typeof(TModel));

        return this;
    }

    public override object GetQueryParameter() => models;
}

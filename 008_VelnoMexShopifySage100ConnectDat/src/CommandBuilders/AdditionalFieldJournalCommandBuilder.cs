namespace VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders
{
    /// <summary>
    /// Builds the SQL command used to remove additional-field journal entries whose
    /// mapping is no longer present in the current mapping.
    /// Pure (no database access) so it can be unit-tested independently.
    /// </summary>
    public static class AdditionalFieldJournalCommandBuilder
    {
        public static string BuildRemoveEntriesWithoutMapping()
        {
            return @"DELETE e
FROM [dbo].[SC_ProcessingErrors] e
WHERE e.[ModelName] = @modelName
  AND e.[ShopId] = @shopId
  AND NOT EXISTS (
      SELECT 1
      FROM [dbo].[SC_Config_OrderAdditionalFieldMapping] m (NOLOCK)
      CROSS APPLY (
          SELECT
              m.[TargetModel] + @separator + m.[SourceKind] + @separator + m.[SourceField] + @separator + m.[UserField] AS [MappingKey],
              @arrivalPrefix + @separator + m.[SourceKind] + @separator + LTRIM(RTRIM(m.[SourceField])) AS [ArrivalKey]
      ) k
      WHERE m.[ShopId] = @shopId
        AND (   e.[ErpPrimaryKey] = k.[MappingKey]
             OR e.[ErpPrimaryKey] = k.[ArrivalKey]
             OR (LEN(k.[MappingKey]) > @maxKeyLength AND LEFT(e.[ErpPrimaryKey], @keptLength) = LEFT(k.[MappingKey], @keptLength))
             OR (LEN(k.[ArrivalKey]) > @maxKeyLength AND LEFT(e.[ErpPrimaryKey], @keptLength) = LEFT(k.[ArrivalKey], @keptLength)))
  )";
        }

        /// <summary>
        /// The set of values the removal command's parameters must be bound to:
        /// the model filter, the separator and the mapping-key / arriving-journal prefix.
        /// </summary>
        public static RemoveParameters BuildRemoveParameters(short shopId)
        {
            return new RemoveParameters(shopId, "OrderAdditionalFieldMapping", "Ankunft", "|", 200, 183);
        }

        /// <param name="maxKeyLength">
        /// Key length above which only the leading characters of a key are compared.
        /// </param>
        /// <param name="keptLength">
        /// Number of leading characters compared for keys longer than maxKeyLength.
        /// </param>
        public sealed record RemoveParameters(
            short shopId,
            string modelName,
            string arrivalPrefix,
            string separator,
            int maxKeyLength,
            int keptLength);
    }
}

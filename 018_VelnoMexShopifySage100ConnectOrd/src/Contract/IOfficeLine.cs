using System;
using System.Data.Common;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract
{
    /// <summary>Access to the tenant's database for one request.</summary>
    public interface IOfficeLine : IDisposable
    {
        short? MandantId { get; }

        DbConnection Connection { get; }

        void OpenConnection();

        void CloseConnection();
    }
}

/*
 * Gives subclasses the mandant of the current service context and a database connection cloned
 * lazily from that mandant's main device. The clone is cached until CloseConnection clears it, so
 * the next access makes a new one.
 */
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using System.Data.Common;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine
{
  public abstract class Base
  {
    protected Base()
    {
    }

    private DbConnection _connection;

    public Mandant Mandant
    {
      get { return ServiceContext.Current.Mandant; }
    }

    public DbConnection Connection
    {
      get
      {
        return this._connection ?? (this._connection = ((GenericDevice) this.Mandant.MainDevice).ConnectionAdoNet.CloneRealConnection());
      }
    }

    public void OpenConnection()
    {
      // Any cached connection is closed and dropped first, so Open works on a newly cloned
      // connection.
      if (this._connection != null)
        this.CloseConnection();
      if (this.Connection.State == System.Data.ConnectionState.Open)
        return;
      this.Connection.Open();
    }

    public void CloseConnection()
    {
      this.Connection.Close();
      this._connection = (DbConnection) null;
    }
  }
}

/*
 * Builds an Office Line client context for the current mandant, named after this assembly, and
 * creates the account and address libraries on it. Dispose releases the two libraries first and
 * then the context they share.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using logicbase.Common;
using logicbase.OfficeLine.Common;
using Sagede.OfficeLine.Engine;
using System;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine
{
  public class OfficeLineData : Base, IOfficeLine, IDisposable
  {
    public OfficeLineData()
    {
      // The context has to exist first, because both libraries below take it in their
      // constructors.
      this.ClientContext = new OfficeLineClientContext(this.Mandant, Modules.Software, this.GetType().Assembly.GetName().Name);
      this.AccountLibrary = new AccountLibrary(this.ClientContext);
      this.AddressLibrary = new AddressLibrary(this.ClientContext);
    }

    public short? MandantId
    {
      get
      {
        // Casts the mandant to MandantBase and wraps its Id as a nullable short for the interface.
        return new short?(((MandantBase) this.Mandant).Id);
      }
    }

    public IOfficeLineClientContext ClientContext { get; private set; }

    public AddressLibrary AddressLibrary { get; private set; }

    public AccountLibrary AccountLibrary { get; private set; }

    public void Dispose()
    {
      this.AddressLibrary.Dispose();
      this.AccountLibrary.Dispose();
      ((IDisposable) this.ClientContext).Dispose();
    }
  }
}

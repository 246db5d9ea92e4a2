/*
 * Runs the order processors for positions, vouchers, shipping and tax against a Beleg whose tenant
 * database is a FakeErpDatabase, so every lookup a processor makes is answered by matching its SQL
 * text. NewBeleg sets ServiceContext.Current to the new tenant before building the document.
 * NewOrder supplies one order with country code AT and a single position. Each test then checks
 * the fields the processor wrote onto the document.
 */
using System.Data;
using System.Data.Common;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.OfficeLine.Engine;
using Sagede.OfficeLine.Wawi.BelegEngine;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine;
using VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderProcessing;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Order;

/// <summary>019's processors on the Sagede stand-ins, over a tenant database that answers by SQL text.</summary>
public class OfficeLineProcessorTests
{
    private static Beleg NewBeleg(Func<string, DbParameterCollection, DataTable?> answer)
    {
        var mandant = new Mandant(1, new GenericDevice(() => new FakeErpDatabase(answer)));
        // ServiceContext.Current is a shared static, so every test that builds a document replaces
        // the context of the one before.
        ServiceContext.Current = new ServiceContext(mandant);
        var beleg = new Beleg(mandant, Erfassungsart.VKBeleg);
        beleg.Initialize("VVA", new DateTime(2026, 3, 1), 2026);
        beleg.Wkz = "EUR";
        return beleg;
    }

    private static OrderRequest NewOrder() => new()
    {
        ShopId = 1,
        OrderId = "gid://shopify/Order/1",
        Customer = new CustomerRequest { ShopId = 1, CustomerId = "c1" },
        ShippingAddress = new OrderAddress { CountryCode = "AT", PostalCode = "1010" },
        Positions = [new OrderPosition { PositionId = "p1", VariantId = "v1", Title = "Shirt", Quantity = 2, UnitPrice = 9.5m }],
        Translations = []
    };

    [Fact]
    public void Position_is_added_through_the_default_hook()
    {
        // Only the product-variant key query gets a row, giving article number A-100 and variant
        // id 3; every other query gets an empty table.
        var beleg = NewBeleg((sql, _) => sql.Contains("SC_PrimaryKeys_ProductVariant")
            ? FakeErpDatabase.Row(("Artikelnummer", "A-100"), ("AuspraegungId", 3))
            : null);

        Assert.True(new PositionProcessor(new OfficeLineData()).AddPositions(beleg, NewOrder()));

        var position = Assert.Single(beleg.Positionen);
        Assert.Equal(("A-100", 3, 2m, 9.5m, "Shirt"), (position.Artikelnummer, position.AuspraegungID, position.Menge, position.Einzelpreis, position.Bezeichnung1));
        // The Shopify position id is kept in the new position's USER_ShopifyOrderPosId user field.
        Assert.Equal("p1", position.UserProperties["USER_ShopifyOrderPosId"].Value);
    }

    [Fact]
    public void Voucher_beyond_the_positions_becomes_a_surcharge_of_the_mapped_voucher_type()
    {
        var beleg = NewBeleg((sql, _) => sql.Contains("SC_Config_VoucherTypeMappings")
            ? FakeErpDatabase.Row(("Mandant", (short)1), ("Steuerklasse", (short)1), ("ZuschlagId", 7), ("Zuschlagsart", "GS"), ("Erloescode", (short)3), ("Sachkonto", "8400"))
            : null);
        // Worked numbers: the voucher of 25 exceeds the 20 of the positions, so 20 is expected as
        // discount amount and the remaining 5 as a surcharge of -5 with handle 7 from the mapping
        // row.
        var position = new BelegPosition(beleg) { Menge = 1, Einzelpreis = 20m };
        beleg.Positionen.Add(position);
        beleg.Zuschlaege.Add(new BelegZuschlag(beleg) { Steuerklasse = 1, Zuschlagsbetrag = 10m });
        var order = NewOrder();
        order.Vouchers = [new OrderVoucher { Label = "Code", Value = 25m }];

        Assert.True(new VoucherProcessor(new OfficeLineData()).AddVouchers(beleg, order));

        Assert.Equal(20m, beleg.Rabattbetrag1);
        var voucher = beleg.Zuschlaege.Last();
        Assert.Equal((7, "GS", -5m), (voucher.Handle, voucher.Zuschlagsart, voucher.Zuschlagsbetrag));
    }

    [Fact]
    public void Shipping_costs_become_a_surcharge_whose_tax_is_gross_less_net()
    {
        // Settings queries are told apart by the id at the end of the SQL, so only the shipping
        // mapping setting returns 7, the surcharge id found in the KHKZuschlagsarten row.
        var beleg = NewBeleg((sql, _) =>
            sql.Contains("SC_Config_Settings") && sql.EndsWith("Id=" + Settings.SHIPING_COSTS_MAPPING_ID) ? FakeErpDatabase.Row(("Value", "7")) :
            sql.Contains("FROM KHKZuschlagsarten") ? FakeErpDatabase.Row(("Mandant", (short)1), ("ZuschlagID", 7), ("Zuschlagsart", "VK"), ("Erloescode", (short)3), ("Sachkonto", "8400"), ("Steuerklasse", (short)1)) :
            sql.Contains("SC_Config_TaxationMapping") ? FakeErpDatabase.Row(("Mandant", (short)1), ("TaxRate", 0.2m), ("CountryCode", "AT"), ("Steuerklasse", (short)1)) :
            null);
        var order = NewOrder();
        order.ShippingCosts = new OrderShippingCosts { TaxRate = 0.2m, GrossAmount = 12m, NetAmount = 10m, TaxAmount = 2m };

        Assert.True(new SurchargeProcessor(new OfficeLineData()).AddShipping(beleg, order));

        var shipping = Assert.Single(beleg.Zuschlaege);
        // Worked numbers: 12 gross less 10 net gives a tax of 2, and the surcharge amount is the
        // net 10.
        Assert.Equal((7, 10m, 2m), (shipping.Handle, shipping.Zuschlagsbetrag, shipping.Steuerbetrag));
    }

    [Fact]
    public void Eu_foreign_address_with_a_vat_number_of_its_country_is_taxed_as_intra_community_delivery()
    {
        // The domestic country is DE and KHKLieferschwellen returns AT, so the shipping address in
        // AT counts as foreign and listed.
        var beleg = NewBeleg((sql, _) =>
            sql.Contains("SC_Config_Settings") && sql.EndsWith("Id=" + Settings.DOMESTIC_COUNTRY_CODE) ? FakeErpDatabase.Row(("Value", "DE")) :
            sql.Contains("KHKLieferschwellen") ? FakeErpDatabase.Row(("Land", "AT")) :
            null);
        var order = NewOrder();
        order.Customer.VatNo = "atu 123-456";

        Assert.True(new TaxProcessor(new OfficeLineData()).SetTax(beleg, order, new KontokorrentItem()));

        // The VAT number "atu 123-456" is expected as ATU123456, upper-cased with the space and
        // hyphen removed; its prefix matches the address country AT, and Besteuerung becomes 2.
        Assert.Equal(((short)2, "AT", "ATU123456"), (beleg.Besteuerung, beleg.EULand, beleg.EUUmsatzsteuerId));
    }
}

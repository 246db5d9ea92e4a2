/*
 * Creates one SDataClient per shop on an HttpClient from IHttpClientFactory. It picks the named
 * "Unsecure" client unless the shop's connection is explicitly marked secure, and sets each
 * client's timeout to one minute.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Contracts;
using Sage100Connect.OrderService.SData.Sdk.Contracts;
using System;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.SData;

public class SDataClientFactory : ISDataClientFactory
{
    private readonly IOfficeLineConfiguration _officeLineConfiguration;
    private readonly ISDataHelper _sDataHelper;
    private readonly IHttpClientFactory _httpClientFactory;

    public SDataClientFactory(IHttpClientFactory httpClientFactory, IOfficeLineConfiguration officeLineConfiguration, ISDataHelper sDataHelper)
    {
        _httpClientFactory = httpClientFactory;
        _officeLineConfiguration = officeLineConfiguration;
        _sDataHelper = sDataHelper;
    }

    public ISDataClient CreateSDataClient(short shopId)
    {
        // The initializer runs after the constructor, so the one-minute timeout replaces whatever
        // timeout the HttpClient came with.
        return new SDataClient(_officeLineConfiguration, GetHttpClient(shopId), _sDataHelper, shopId) { Timeout = TimeSpan.FromMinutes(1) };
    }

    System.Net.Http.HttpClient GetHttpClient(short shopId)
    {
        // A missing connection falls through to the "Unsecure" client (null ?? true), but the
        // SDataClient constructor then throws for that shop anyway.
        if (!(_officeLineConfiguration.GetSDataConnection(shopId)?.Unsecure ?? true))
        {
            return _httpClientFactory.CreateClient();
        }

        return _httpClientFactory.CreateClient($"Unsecure");
    }
}

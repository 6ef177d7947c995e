/*
 * Wires product-table change events to the SSE channel "products-changes". The constructor
 * attaches the base class handlers to the static events of ProductTableHelper, and Dispose
 * detaches them. Program resolves this singleton at startup so the subscription exists before the
 * first request.
 */
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.SignalR;
using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Sends the changes of the product table to the SSE clients of "products-changes".
    /// </summary>
    public class ProductsHubMethods : TableChangeHubMethods, IDisposable
    {
        public const string Channel = "products-changes";

        public ProductsHubMethods(IHubContext<Hub> hubContext, IServiceScopeFactory serviceScopeFactory, ChangeEpochStore changeEpochStore)
            : base(hubContext, serviceScopeFactory, changeEpochStore, Channel)
        {
            // The subscription happens here in the constructor, so no change reaches the channel
            // until the container has created this instance.
            ProductTableHelper.ProductChanged += OnRowChanged;
            ProductTableHelper.ProductTableReset += OnReset;
        }

        public void Dispose()
        {
            ProductTableHelper.ProductChanged -= OnRowChanged;
            ProductTableHelper.ProductTableReset -= OnReset;
        }
    }
}

using System.Data;
using EslCoreWebApplication.Services;
using Microsoft.AspNetCore.SignalR;
using Mivanix.EslControl;

namespace EslCoreWebApplication
{
    /// <summary>
    /// Sends the changes of the product table to the SSE clients of "products-changes" (a row as
    /// insert, update or delete; a reset when the table was read anew) and records them in the
    /// change epoch store.
    /// </summary>
    public class ProductsHubMethods : BaseHubMethods, IDisposable
    {
        public const string Channel = "products-changes";
        private readonly ChangeEpochStore _changeEpochStore;

        public ProductsHubMethods(IHubContext<Hub> hubContext, IServiceScopeFactory serviceScopeFactory, ChangeEpochStore changeEpochStore)
            : base(hubContext, serviceScopeFactory)
        {
            _changeEpochStore = changeEpochStore;
            ProductTableHelper.ProductChanged += OnProductChanged;
            ProductTableHelper.ProductTableReset += OnProductTableReset;
        }

        private void OnProductChanged(DataRow row, string changeType)
        {
            _changeEpochStore.Touch(Channel);
            OnDataChangedEvent(row, Channel, changeType);
        }

        private void OnProductTableReset()
        {
            _changeEpochStore.Touch(Channel);
            OnTableReset(Channel);
        }

        public void Dispose()
        {
            ProductTableHelper.ProductChanged -= OnProductChanged;
            ProductTableHelper.ProductTableReset -= OnProductTableReset;
        }
    }
}
